/*
 * Shapes for cancelling a transaction. The request names a reference, the member and a partner
 * program with an amount, and the response describes the resulting transaction. Request and
 * response use separate partner types, and TransactionPartnerRequest and
 * TransactionPartnerResponse share no fields. The response groups its details into Spend, Earn,
 * ExpiredCurrency and HotelTransaction parts, and each stays null until assigned.
 */
namespace RalvaLor
{
    public class CancelRequest
    {
        public string referenceId { get; set; }
        public Member member { get; set; }
        public TransactionPartnerRequest transactionPartner { get; set; }
    }
    public class Member
    {
        public string memberIdentifier { get; set; }
    }
    public class TransactionPartnerRequest
    {
        public string partnerProgramCode { get; set; }
        /// <summary>
        /// The amount travels as a string, unlike the float amounts in the response parts, so any
        /// parsing or formatting happens outside this type.
        /// </summary>
        public string amount { get; set; }
    }
    public class CancelResponse
    { 
        public string transactionId { get; set; }
        public string transactionGroupId { get; set; }
        public string referenceId { get;set; }
        public string memberIdentifier { get; set; }
        public string accountNumber { get; set; }
        /// <summary>
        /// Dates and times are strings here, so nothing checks or parses them.
        /// </summary>
        public string transactionDateTime { get; set; }
        public string description { get; set; }
        public string typeCode { get; set; }
        public string typeDescription { get; set; }
        public string postDate { get; set; }
        public string originationDate { get; set; }
        /// <summary>
        /// Flags default to false when not set, so a false value cannot be told apart from a
        /// missing one.
        /// </summary>
        public bool retro { get; set; }
        public bool edited { get; set; }
        public string statusCode { get; set; }
        public string updateDateTime { get; set; }
        public Spend spend { get; set; }
        public Earn earn { get; set; }
        public ExpiredCurrency expiredCurrency { get; set; }
        public HotelTransaction hotelTransaction { get; set; }
        public bool cancelable { get; set; }
        public bool editable { get; set; }
        /// <summary>
        /// User ids are floats, so not every whole number above 16,777,216 is exact.
        /// </summary>
        public float createUserId { get; set; }
        public float updateUserId { get; set; }
        public TransactionPartnerResponse transactionPartner { get; set; }
    }
    public class Spend
    {
        public float perItem { get; set; }
        public float spendAmount { get; set; }
        public string currencyTypeCode { get; set; }
        public string currencyCategoryCode { get; set; }
        public string isoCurrencyCode { get; set; }
    }
    public class Earn
    {
        public float amount { get; set; }
        public string currencyTypeCode { get; set; }
        public string currencyCategoryCode { get; set; }
        public bool tierQualifying { get; set; }
    }
    public class ExpiredCurrency
    {
        public float expiredAmount { get; set; }
        public string expiredDate { get; set; }
        public string currencyTypeCode { get; set; }
        public string currencyCategoryCode { get; set; }
    }
    public class HotelTransaction
    {
        public float eligibleStays { get; set; }
        public float eligibleCappedNights { get; set; }
        public float eligibleNights { get; set; }
        public bool noShow { get; set; }
        public bool nonStayIndicator { get; set; }
    }
    public class TransactionPartnerResponse
    {
        public string partnerName { get; set; }
        public string partnerCurrencyCategoryCode { get; set; }
    }
}
