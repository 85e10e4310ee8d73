/*
 * Result shapes for a redemption and for a code-based token grant. The redemption result reuses
 * OrderAddress from the request model, so a change to that type alters both.
 */
namespace RalvaLor
{
    public class RedemptionResponse
    {
        public string memberRedemptionId { get; set; }
        public string redemptionItemCode { get; set; }
        public string redemptionItemDescription { get; set; }
        public string referenceId { get; set; }
        public float quantity { get; set; }
        public float currencyValue { get; set; }
        public string partnerCode { get; set; }
        public string expectedShipDate { get; set; }

        public OrderAddress orderAddress { get; set; }

    }
    public class GetTokenUsingCodes
    {
        public string accessToken { get; set; }
        public string id_token { get; set; }
        public string scope { get; set; }
        /// <summary>
        /// Unlike the int in TokenResponse, this expires_in is a float.
        /// </summary>
        public float expires_in { get; set; }
        public string token_type { get; set; }
    }

}
