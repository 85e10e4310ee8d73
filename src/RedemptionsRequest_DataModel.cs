/*
 * Input shape for placing a redemption: an item code, a reference, a quantity, optional line items
 * and a delivery address, with no checks of its own.
 */
using System.Collections.Generic;

namespace RalvaLor
{
    public class RedemptionsRequest
    {
        public string redemptionItemCode { get; set; }
        public string referenceId { get; set; }
        public float quantity { get; set; }
        /// <summary>
        /// Nullable, so a missing amount stays distinct from an amount of zero.
        /// </summary>
        public long? providedAmount { get; set; }
        /// <summary>
        /// Left null unless the caller creates the list.
        /// </summary>
        public List<LineItems> lineItems { get; set; }
        public OrderAddress orderAddress { get; set; }
    }
    public class LineItems
    {
        public string description { get; set; }
        public string itemCode { get; set; }
        public float quantity { get; set; }
        public float amount { get; set; }
    }
    public class OrderAddress
    {
        public string name { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string city { get; set; }
        public string stateCode { get; set; }
        public string zip { get; set; }
        public string countryCode { get; set; }
        public string emailAddress { get; set; }
        public string phoneNumber { get; set; }
    }
}
