/*
 * Plain property types for a token exchange and a member lookup. TokenRequest and TokenResponse
 * carry the requested grant and the issued token. GetMembersResponse nests a tier, currency
 * balances, addresses, emails and phones. None of the types holds logic or initializes its
 * members, so strings, objects and lists stay null and numbers and flags stay zero or false until
 * something assigns them.
 */
using System.Collections.Generic;

namespace RalvaLor
{
    public class TokenRequest
    {
        public string grant_type { get; set; }
        public string scope { get; set; }
    }

    public class TokenResponse
    {
        public string token_type { get; set; }
        /// <summary>
        /// This expires_in is a whole number, while GetTokenUsingCodes in the redemption response
        /// file stores its own expires_in as a float.
        /// </summary>
        public int expires_in { get; set; }
        public string access_token { get; set; }
        public string scope { get; set; }
    }
    public class GetMembersResponse
    {
        public string memberIdentifier { get; set; }
        public string accountNumber { get; set; }
        public string accountTypeCode { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        /// <summary>
        /// Date and time values in this type are kept as strings, so ordering or comparing them
        /// needs parsing first, and nothing here checks their format.
        /// </summary>
        public string enrollmentDateTime { get; set; }
        public string enrollmentDeviceTypeCode { get; set; }
        public string enrollmentLocation { get; set; }
        public string enrollmentSourceCode { get; set; }
        public string accountStatusCode { get; set; }
        public bool testAccount { get; set; }
        public string updateDateTime { get; set; }
        public string asciiFirstName { get; set; }
        public string asciiLastName { get; set; }
        public string asciiLanguage { get; set; }
        public CurrentTier currentTier { get; set; }
        /// <summary>
        /// The type does not create its four lists, so code that reads them must allow for null as
        /// well as for an empty list.
        /// </summary>
        public List<Currencies> currencies { get; set; }
        public List<Addresses> addresses { get; set; }
        public List<Emails> emails { get; set; }
        public List<Phones> phones { get; set; }
    }
    public class CurrentTier
    {
        public string tierCode { get; set; }
        public string description { get; set; }
        public int rank { get; set; }
        public string typeCode { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public bool grandFathered { get; set; }
        public bool earned { get; set; }
        public bool lifetime { get; set; }
    }
    public class Addresses
    {
        /// <summary>
        /// Identifiers and order values here are floats, so whole numbers are exact only up to
        /// 16,777,216; for example, 16,777,217 is held as 16,777,216.
        /// </summary>
        public float memberAddressId { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string stateCode { get; set; }
        public string zip { get; set; }
        public string typeCode { get; set; }
        public string countryCode { get; set; }
        public string asciiAddress1 { get; set; }
        public string asciiAddress2 { get; set; }
        public string asciiCity { get; set; }
        public string asciiStateCode { get; set; }
        public string asciiZip { get; set; }
        public string asciiCountryCode { get; set; }
        public float order { get; set; }
        public bool active { get; set; }
        public bool validated { get; set; }
        public string statusCode { get; set; }
        public string updateDateTime { get; set; }
    }

    public class Currencies
    {
        public string typeCode { get; set; }
        public string categoryCode { get; set; }
        /// <summary>
        /// Balances are floats, and nothing in this type ties available to earned, redeemed and
        /// expired.
        /// </summary>
        public float available { get; set; }
        public float earned { get; set; }
        public float redeemed { get; set; }
        public float expired { get; set; }
        public string changeDate { get; set; }
        public string pointForfeitureDate { get; set; }
    }

    public class Emails
    {
        public float memberEmailId { get; set; }
        public string email { get; set; }
        public string typeCode { get; set; }
        public float order { get; set; }
        public bool validated { get; set; }
        public string statusCode { get; set; }
        public string updateDateTime { get; set; }
    }

    public class Phones
    {
        public float memberPhoneId { get; set; }
        public string phoneNumber { get; set; }
        public string rawPhoneNumber { get; set; }
        public string typeCode { get; set; }
        public bool validated { get; set; }
        public string statusCode { get; set; }
        public string updateDateTime { get; set; }
    }
}
