/*
 * Connects the points-bank interface to a remote points service over HTTP and JSON. Each public
 * operation unwraps its request, validates it and, for lookups, turns the account identifier into
 * a membership number, which may involve a code-for-token exchange and JWT validation. It then
 * makes a token request followed by a member lookup, redemption or cancellation call, and maps the
 * reply or the error body into result objects with a ServiceStatus. All HTTP traffic goes through
 * CallRalvaLor, which picks headers and body layout from an action string and a '|'-joined
 * payload, while the fields marsEvent, providerEvent and uri carry per-request state between
 * methods. Success is decided by comparing codes that PopulateStatus and
 * GetStatusCodeFromErrorMessage parse from the same '|'-separated ErrorFields templates.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.IO;
using MarsFramework;
using MarsFramework.Interfaces;
using MarsFramework.Configuration;
using MarsFramework.Cryptography;
using MarsFramework.Helpers;
using MarsFramework.Entities;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.Performance.Interfaces;
using Maritz.MMS.Entities.PointsBank;
using Maritz.MMS.Entities.Core;
using Maritz.MMS.Entities.Participant;
using Maritz.MMS.Entities;
using System.Linq;
using Maritz.MMS.Entities.Billing;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;
using System.Web;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json.Linq;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Protocols;
using System.Threading;
using System.Threading.Tasks;


namespace RalvaLor
{
    /// <summary>
    /// Implements IPointsBankImpl and derives from MarshalByRefObject, so callers in another
    /// application domain use an instance by reference. One instance keeps per-request state in its
    /// fields, and each entry method overwrites that state when it starts.
    /// </summary>
    public class RalvaLorPointBankService : MarshalByRefObject, IPointsBankImpl
    {
        /// <summary>
        /// Event of the current incoming request, assigned by each entry method before any remote
        /// call. It is the parent of every provider event and the event the public wrappers log
        /// their errors on.
        /// </summary>
        private IEvent marsEvent;
        /// <summary>
        /// Child event for the most recent HTTP call, replaced by InitializeProviderEvent at the
        /// start of each CallRalvaLor. UpdateProviderEvent and the error handlers in the
        /// InvokeBrivalin methods close whichever call ran last.
        /// </summary>
        private IEvent providerEvent;
        /// <summary>
        /// Endpoint most recently built by an InvokeBrivalin method. It is passed to CallRalvaLor
        /// as an argument, and inside that method the parameter of the same name hides this field.
        /// </summary>
        private string uri;

        // Flag: Has Dispose already been called?
        bool disposed = false;

        // For converting Json data to/from classes
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Method to call RalvaLor web services. Method type to call can be either 
        /// GET or POST.
        /// </summary>
        /// <param name="uri">RalvaLor endpoint</param>
        /// <param name="action">Name of the action being taken (Oauth, GetMembership, Redeem, etc.)</param>
        /// <param name="method">GET or POST</param>
        /// <param name="json">Json data to sent as body</param>
        /// <returns></returns>
        private string CallRalvaLor(string uri, string action, string method, string json)
        {
            // Sends one HTTP request and returns the whole response body as text. The action picks
            // the header and body layout, and json carries a payload whose shape depends on it:
            // "scheme|token" for getmember, "body|token" for redeem and cancel, two "::"-separated
            // parts for gettokenid, and empty text for token. Error status codes and timeouts
            // surface as WebException, which is rethrown so the InvokeBrivalin callers can read
            // the error body and close the provider event themselves.
            HttpWebRequest webRequest = null;
            string result = string.Empty;
            string jsondata = string.Empty;
            // Timeout in milliseconds, 30000 unless the TimeOut app setting supplies another
            // value. A non-numeric setting makes Convert.ToInt32 throw before the try block, so no
            // provider event is opened for that call.
            int timeOut = 30000;

            if (System.Configuration.ConfigurationManager.AppSettings["TimeOut"] != null)
            {
                timeOut = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
            }

            try
            {
                // Opens a fresh child event named after the action, so each of the two calls in a
                // lookup, redemption or cancellation sequence gets its own timing record. It reads
                // marsEvent, so that field must already be set.
                InitializeProviderEvent(marsEvent, action);

                webRequest = (HttpWebRequest)WebRequest.Create(uri);
                webRequest.Method = method;
                webRequest.Timeout = timeOut;

                // Token request: the credentials go in a Basic header built as base64 of the ASCII
                // text "user:password". The password setting holds base64 cipher text, which is
                // AES-decrypted first. The empty json given by the callers makes the POST below
                // send a zero-length body.
                if (action == "token")
                {
                    string encoded = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(System.Configuration.ConfigurationManager.AppSettings["TokenUser"] 
                        + ":" + AESEncryptionDecryption.DecryptStringFromBytes_Aes(Convert.FromBase64String(System.Configuration.ConfigurationManager.AppSettings["TokenPassword"]))));
                    webRequest.Headers.Add("Authorization", "Basic " + encoded);
                    webRequest.ContentType = System.Configuration.ConfigurationManager.AppSettings["TokenMediaType"];
                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to RalvaLor: ", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, action + ": " + uri, EventCommandParameters.Modes.QBegin);
                }
                else if (action == "getmember")
                {
                    // json is "scheme|token", so "Bearer|abc" gives the header "Bearer abc". A
                    // json without '|' makes jsonParameters[1] throw IndexOutOfRangeException.
                    string[] jsonParameters = json.Split(new char[] { '|' });
                    webRequest.Headers.Add("Authorization", jsonParameters[0] + " " + jsonParameters[1]);
                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to RalvaLor: ", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, action + ": " + uri, EventCommandParameters.Modes.QBegin);
                }
                else if (action == "redeem" || action == "cancel")
                {
                    // The split is at the last '|', so the serialized body may itself contain '|':
                    // {"x":"a|b"}|tok gives the body {"x":"a|b"} and the token tok. A json with no
                    // '|' makes Substring(0, -1) throw ArgumentOutOfRangeException.
                    string[] jsonParameters = { json.Substring(0, json.LastIndexOf('|')), json.Substring(json.LastIndexOf('|') + 1) };
                    webRequest.Headers.Add("Authorization", "Bearer " + jsonParameters[1]);
                    webRequest.ContentType = System.Configuration.ConfigurationManager.AppSettings["RedeemMediaType"];
                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to RalvaLor: ", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, action + ": " + uri + " | " + jsonParameters[0], EventCommandParameters.Modes.QBegin);
                }
                else if (action == "gettokenid")
                {
                    // json holds two parts separated by "::", which become the third and fourth
                    // pieces of the form body. Fewer than two parts throws
                    // IndexOutOfRangeException.
                    string[] jsonParameters = json.Split(new string[] { "::" }, StringSplitOptions.None);

                    // The body is five pieces joined with '&' exactly as stored: grant type,
                    // client id, the two caller parts and the redirect URI. No names or URL
                    // encoding are added, so each piece is sent verbatim. ToString on a missing
                    // setting throws NullReferenceException.
                    jsondata = System.Configuration.ConfigurationManager.AppSettings["OAuthGrantType"].ToString();
                    jsondata = jsondata + "&" + System.Configuration.ConfigurationManager.AppSettings["OAuthClientId"].ToString();
                    jsondata = jsondata + "&" + jsonParameters[0];
                    jsondata = jsondata + "&" + jsonParameters[1];
                    jsondata = jsondata + "&" + System.Configuration.ConfigurationManager.AppSettings["OAuthRedirectUri"].ToString();
                    // Encoding.ASCII replaces any non-ASCII character with '?', so the stored
                    // pieces and caller parts must be plain ASCII to arrive intact.
                    var data = Encoding.ASCII.GetBytes(jsondata);
                    webRequest.ContentType = System.Configuration.ConfigurationManager.AppSettings["OAuthMediaType"];
                    // Set before GetRequestStream is called, because HttpWebRequest does not
                    // accept a new ContentLength once the request stream has been opened.
                    webRequest.ContentLength = data.Length;

                    using (var stream = webRequest.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    EventServiceHelper.MakeLogEntry("Sending " + action + " Request to RalvaLor: ", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, action + ": " + uri + jsondata, EventCommandParameters.Modes.QBegin);
                }

                // Resets the start time so the provider event measures from this point rather than
                // from its creation in InitializeProviderEvent.
                providerEvent.StartDateTime = DateTime.Now;

                if (method == "POST" && action != "gettokenid") // OAuth already seting request body above
                {
                    // Everything after the last '|' is dropped, which removes the token appended
                    // by the redeem and cancel paths. The test is > 0, so an empty json (token
                    // action, LastIndexOf -1) goes out as a zero-length body, and a '|' at index 0
                    // leaves the json unchanged.
                    var data = Encoding.UTF8.GetBytes(json.LastIndexOf('|') > 0 ? json.Substring(0, json.LastIndexOf('|')) : json);

                    webRequest.ContentLength = data.Length;
                    webRequest.Timeout = timeOut;

                    using (var stream = webRequest.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                // GetResponse throws WebException for error status codes and timeouts. That skips
                // the IEnd update and logging below, and the caller marks the provider event
                // IError instead.
                using (var webResponse = webRequest.GetResponse() as System.Net.HttpWebResponse)
                {
                    // Read data received from REST
                    result = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                }

                // The provider event is closed as IEnd only after the body has been read in full.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IEnd);
                // Token replies are logged as fixed text rather than their body, which keeps
                // access and id tokens out of the log. All other replies are logged verbatim.
                if (action == "token" || action == "gettokenid")
                {
                    EventServiceHelper.MakeLogEntry("Received " + action + " Response from RalvaLor", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, "Token received.", EventCommandParameters.Modes.QEnd);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Received " + action + " Response from RalvaLor", providerEvent,
                          AppDomain.CurrentDomain.FriendlyName, result, EventCommandParameters.Modes.QEnd);
                }
            }
            catch (WebException)
            {
                // Rethrown as is, so the caller still has webEx.Response for the error body and
                // webEx.Status for timeout detection.
                throw;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                throw;
            }
            finally
            {
                webRequest = null;
            }

            return result;
        }

        /// <summary>
        /// Converts RalvaLor Error message string into Mars ServiceStatus
        /// </summary>
        /// <param name="responseErrorMessage"></param>
        /// <returns></returns>
        private Maritz.MMS.Entities.Core.ServiceStatus GetMarsStatusFromBrivalinResponse(string responseErrorMessage)
        {
            // Turns an error body into a FAIL status. Three OAuth error codes are matched as
            // case-sensitive substrings anywhere in the text, in the order shown, and get fixed
            // display messages. Otherwise the first entry of a parsed errors list is formatted,
            // and anything else, including non-JSON text, is shown as received. Only
            // DisplayMessage differs between cases; DetailedMessage always comes from the FAIL
            // template.
            Maritz.MMS.Entities.Core.ServiceStatus toReturn = new Maritz.MMS.Entities.Core.ServiceStatus();
            BrivalinErrors brivalinErrors = null;
            try
            {
                // JavaScriptSerializer throws ArgumentException on text that is not valid JSON.
                // brivalinErrors then stays null and the raw text is used as the display message
                // below.
                brivalinErrors = serializer.Deserialize<BrivalinErrors>(responseErrorMessage);
            }
            catch (ArgumentException)
            {
                // Not JSON: the text itself becomes the display message
            }

            try
            {
                // These checks run before the parsed errors, so a body that mentions
                // invalid_client wins even if it also carries an errors array.
                if (responseErrorMessage.Contains("invalid_client"))
                {
                    toReturn = PopulateStatus(ErrorFields.FAIL, null, true);
                    toReturn.DisplayMessage = "Invalid value for 'client_id' parameter.";
                    return toReturn;
                }

                if (responseErrorMessage.Contains("unsupported_grant_type"))
                {
                    toReturn = PopulateStatus(ErrorFields.FAIL, null, true);
                    toReturn.DisplayMessage = "The authorization grant type is not supported by the authorization server. Configured grant types: [client_credentials, authorization_code].";
                    return toReturn;
                }

                if (responseErrorMessage.Contains("invalid_scope"))
                {
                    toReturn = PopulateStatus(ErrorFields.FAIL, null, true);
                    toReturn.DisplayMessage = "One or more scopes are not configured for the authorization server resource.";
                    return toReturn;
                }


                // Example: {"errors":[{"code":"E1","fieldName":"amount","message":"bad"}]} gives
                // "Code: E1| Field name: amount| Message:bad". Only errors[0] is read, so an
                // errors list, when present, must hold at least one entry.
                toReturn = PopulateStatus(ErrorFields.FAIL, null, true);
                if (brivalinErrors != null && brivalinErrors.errors != null)
                {
                    toReturn.DisplayMessage = "Code: " + brivalinErrors.errors[0].code + "| Field name: " + brivalinErrors.errors[0].fieldName + "| Message:" + brivalinErrors.errors[0].message;
                }
                else
                {
                    toReturn.DisplayMessage = responseErrorMessage;
                }

                return toReturn;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Validate token
        /// </summary>
        /// <param name="token"></param>
        /// <param name="issuer"></param>
        /// <returns></returns>
        private static async System.Threading.Tasks.Task<JwtSecurityToken> ValidateToken(string token, string issuer, IEvent localEvent,
            IConfigurationManager<OpenIdConnectConfiguration> configurationManager, CancellationToken ct = default(CancellationToken))
        {
            // Validates a JWT against the issuer's OpenID Connect metadata. Returns the validated
            // token, or null when validation fails with SecurityTokenValidationException. An empty
            // token or issuer throws ArgumentNullException before any network access.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException(nameof(token));
            }
            if (string.IsNullOrEmpty(issuer))
            {
                throw new ArgumentNullException(nameof(issuer));
            }

            // Fetches the discovery document through the configuration manager supplied by the
            // caller. ct cancels only this fetch.
            var discoveryDocument = await configurationManager.GetConfigurationAsync(ct);
            var signingKeys = discoveryDocument.SigningKeys;
            // Issuer, audience, signature and the presence of an expiration are all required.
            // ValidAudience comes from the ValidateValidAudience setting, and a missing setting
            // throws NullReferenceException here.
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = issuer,
                ValidateAudience = true,
                ValidAudience = System.Configuration.ConfigurationManager.AppSettings["ValidateValidAudience"].ToString(),
                RequireExpirationTime = true,
                RequireSignedTokens = true,
                ValidateIssuerSigningKey = true,
                IssuerSigningKeys = signingKeys
            };

            // Fallback when the metadata lists no signing keys: each AdditionalData value is
            // parsed as a JSON array of JSON Web Keys and added to signingKeys, the collection
            // assigned above to IssuerSigningKeys. A value that is not a JSON array makes
            // JArray.Parse throw, and that exception propagates because only
            // SecurityTokenValidationException is caught below.
            if (signingKeys.Count == 0)
            {
                foreach (var data in discoveryDocument.AdditionalData)
                {
                    var keys = JArray.Parse(data.Value.ToString());
                    foreach (JToken key in keys)
                    {
                        var webKey = new JsonWebKey(key.ToString());
                        signingKeys.Add(webKey);
                    }
                }
            }

            try
            {
                var handler = new JwtSecurityTokenHandler();
                // The handler throws on any failed check. The out value is the parsed token, which
                // is cast to JwtSecurityToken for the caller.
                handler.ValidateToken(token, validationParameters, out var rawValidatedToken);

                EventServiceHelper.MakeLogEntry("Token validation", localEvent,
                    AppDomain.CurrentDomain.FriendlyName, "Token validated.", EventCommandParameters.Modes.QBegin);
                return (JwtSecurityToken)rawValidatedToken;
            }
            catch (SecurityTokenValidationException stvex)
            {
                // Failures derived from SecurityTokenValidationException are logged on the event
                // passed in and turned into null. Other exception types from the handler reach the
                // caller unchanged.
                EventServiceHelper.MakeLogEntry("ValidationError", localEvent, stvex, AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);
                return null;
            }
        }

        /// <summary>
        /// Validate OAuth generated token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<bool> ValidateTokenAsync(string token)
        {
            // Returns true only when ValidateToken yields a token. A new ConfigurationManager is
            // built from the ValidateTokenEndPoint setting on every call, so the metadata is
            // fetched again for each validation. The expected issuer comes from
            // ValidateValidIssuer.
            var toReturn = false;

            var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                System.Configuration.ConfigurationManager.AppSettings["ValidateTokenEndPoint"].ToString(), new OpenIdConnectConfigurationRetriever(),
                    new HttpDocumentRetriever());

            var result = await ValidateToken(token, System.Configuration.ConfigurationManager.AppSettings["ValidateValidIssuer"].ToString(), marsEvent, configurationManager);

            if (result != null)
            {
                toReturn = true;
            }

            return toReturn;
        }

        /// <summary>
        /// Uses accountIdentifier provided, calls REST to acquire token, then uses it to call GetToken, then 
        /// returns membership number retrieved
        /// </summary>
        /// <param name="accountIdentifier"></param>
        /// <returns></returns>
        private string BuildGetMembershipNumber(string accountIdentifier)
        {
            // Turns the caller's account identifier into the number used in the member lookup URL.
            // An identifier containing the AccountSeparator setting is exchanged for an id token,
            // and an identifier containing the TokenTextToReplace setting has that text removed.
            // In both cases the resulting token must validate, and the number is read from its
            // claim named by AccountVarName. Any other identifier is used unchanged. Failures
            // throw, skip the status mapping in InvokeBrivalinGetMembers and end in the public
            // wrapper's PROCESS_FAILURE result.
            string membershipNumber = string.Empty;

            bool validateToken = false;

            try
            {
                // String.Contains throws ArgumentNullException when the AccountSeparator setting
                // is absent, so this setting is required even for plain identifiers. The same
                // holds for TokenTextToReplace below.
                if (accountIdentifier.Contains(System.Configuration.ConfigurationManager.AppSettings["AccountSeparator"]))
                {
                    var uri = System.Configuration.ConfigurationManager.AppSettings["OAuthEndpoint"].ToString();
                    // The whole identifier is passed as json, and CallRalvaLor splits it on "::"
                    // to get the two form pieces. The identifier must therefore carry its two
                    // parts separated by "::" for that split to find them.
                    var getTokenResponse = CallRalvaLor(uri, "gettokenid", "POST", accountIdentifier);
                    var tokenResponse = serializer.Deserialize<GetTokenUsingCodes>(getTokenResponse);
                    // Only id_token is kept from the reply. It replaces the identifier and is
                    // validated below.
                    accountIdentifier = tokenResponse.id_token;
                    validateToken = true;
                }

                // This check also runs on an exchanged id token, so such a token containing this
                // text is stripped as well.
                if (accountIdentifier.Contains(System.Configuration.ConfigurationManager.AppSettings["TokenTextToReplace"]))
                {
                    accountIdentifier = accountIdentifier.Replace(System.Configuration.ConfigurationManager.AppSettings["TokenTextToReplace"], "");
                    validateToken = true;
                }

                if (validateToken)
                {
                    // .Result blocks until validation has finished. An exception thrown inside the
                    // task surfaces wrapped in AggregateException.
                    if (ValidateTokenAsync(accountIdentifier).Result)
                    {
                        // The payload is read again without checks, relying on the successful
                        // validation just above. If the AccountVarName claim is missing, the
                        // payload indexer throws KeyNotFoundException.
                        var tokenResponse = new JwtSecurityTokenHandler().ReadJwtToken(accountIdentifier).Payload;
                        // There is only one unique id returned from the users page, edit ConfigurationManager string to use another one.
                        membershipNumber = tokenResponse[ConfigurationManager.AppSettings["AccountVarName"]].ToString();
                    }
                    else
                    {
                        // A token that fails validation stops the operation with this generic
                        // exception, which the public wrapper reports as PROCESS_FAILURE.
                        throw (new Exception("Invalid token"));
                    }

                }
                else
                {
                    // Assign to account identifier
                    membershipNumber = accountIdentifier;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return membershipNumber;
        }

        private GetMembersResponse InvokeBrivalinGetMembers(ParticipantIdentity participantIdentity, string accountNumber, out ServiceStatus serviceCallStatus)
        {
            // Makes the token request and then the member lookup, and returns the deserialized
            // member or null. serviceCallStatus is SUCCESS only when both calls and both
            // deserializations succeed. A timeout gives TIMEOUT, another HTTP error has its body
            // mapped by GetMarsStatusFromBrivalinResponse, and any other exception gives
            // SUBSYTEM_EXCEPTION. The action variable records which step failed, for the error
            // log.
            TokenResponse tresponse = null;
            GetMembersResponse jresponse = null;
            serviceCallStatus = new ServiceStatus();
            String json = string.Empty;
            String action = string.Empty;

            try
            {
                #region Token generation
                // 1st Request: Get Token
                action = "token";
                // Token URL: TokenEndPoint + "?" + grant type setting + "&" + scope setting,
                // concatenated as stored. The POST body is empty, so the credentials travel only
                // in the Basic header.
                uri = System.Configuration.ConfigurationManager.AppSettings["TokenEndPoint"] + "?" + System.Configuration.ConfigurationManager.AppSettings["TokenGrantTypeValue"]
                    + "&" + System.Configuration.ConfigurationManager.AppSettings["TokenScope"];
                json = CallRalvaLor(uri, action, "POST", "");
                // token_type and access_token from this reply become the "scheme|token" payload of
                // the lookup call.
                tresponse = serializer.Deserialize<TokenResponse>(json);
                #endregion

                #region GetMember Call 
                // 2nd Request: Get Members
                action = "getmember";
                // Lookup URL: GetMemberEndPoint + account number + "?" + the four include settings
                // joined with '&'. The account number is appended without URL encoding.
                uri = System.Configuration.ConfigurationManager.AppSettings["GetMemberEndPoint"] + accountNumber + "?"
                    + System.Configuration.ConfigurationManager.AppSettings["GetMemberIncludeCurrencies"] + "&"
                    + System.Configuration.ConfigurationManager.AppSettings["GetMemberIncludeAddresses"] + "&"
                    + System.Configuration.ConfigurationManager.AppSettings["GetMemberIncludeEmails"] + "&"
                    + System.Configuration.ConfigurationManager.AppSettings["GetMemberIncludePhones"];

                json = CallRalvaLor(uri, action, "GET", tresponse.token_type + "|" + tresponse.access_token);
                jresponse = serializer.Deserialize<GetMembersResponse>(json);
                #endregion

                // Reached only when both calls succeeded. With an empty parameter dictionary the
                // substitution loop in PopulateStatus does not run, so the SUCCESS template text
                // is kept unchanged, braces included.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException webEx)
            {
                // return content of the exception
                json = string.Empty;
                // The error body is read from the exception's response. When there is no response,
                // as with a timeout, json stays empty. A using block on a null response is allowed
                // in C#.
                using (WebResponse response = webEx.Response)
                {
                    if (response != null)
                    {
                        using (Stream data = response.GetResponseStream())
                        using (var sr = new StreamReader(data))
                        {
                            json = sr.ReadToEnd();
                        }
                    }
                }

                // Marks the event of the last attempted call, so a failing lookup records IError
                // on the getmember event while the token event stays at IEnd.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IError);

                // Timeouts are identified by WebExceptionStatus.Timeout and never reach the body
                // mapping.
                if (webEx != null && webEx.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                }
                else
                {
                    serviceCallStatus = GetMarsStatusFromBrivalinResponse(json);
                }

                // The raw error body, or empty text when there was none, is logged under the name
                // of the failing step.
                EventServiceHelper.MakeLogEntry("Error message from RalvaLor for " + action, providerEvent,
                           AppDomain.CurrentDomain.FriendlyName, json, EventCommandParameters.Modes.Error);
            }
            catch (Exception exception)
            {
                // Handles failures outside HTTP, such as a reply that fails to deserialize. The
                // provider event of the last call is still marked IError.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IError);

                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, exception,
                        AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);
            }

            // Null unless the lookup reply was deserialized. Callers check serviceCallStatus
            // before using it.
            return jresponse;
        }

        private RedemptionResponse InvokeBrivalinRedeem(RedemptionsRequest redeemRequest, string accountIdentifier, out ServiceStatus serviceCallStatus)
        {
            // Same two-step shape and error mapping as InvokeBrivalinGetMembers: a token request,
            // then a POST of the redemption body to the member's redemptions URL. The request is
            // serialized with Json.NET, while replies are read with JavaScriptSerializer.
            TokenResponse tresponse = null;
            RedemptionResponse jresponse = null;
            serviceCallStatus = new ServiceStatus();
            String json = string.Empty;
            String action = string.Empty;

            try
            {
                // 1st Request: Get Token
                action = "token";
                uri = System.Configuration.ConfigurationManager.AppSettings["TokenEndPoint"] + "?" + System.Configuration.ConfigurationManager.AppSettings["TokenGrantTypeValue"]
                    + "&" + System.Configuration.ConfigurationManager.AppSettings["TokenScope"];
                json = CallRalvaLor(uri, action, "POST", "");
                tresponse = serializer.Deserialize<TokenResponse>(json);

                var requestJson = JsonConvert.SerializeObject(redeemRequest);
                // The token goes after a final '|'. CallRalvaLor splits at the last '|', uses what
                // follows as the Bearer token and sends only what precedes it as the body, so the
                // token must not itself contain '|'.
                requestJson = requestJson + "|" + tresponse.access_token;

                action = "redeem";

                // Every occurrence of the RedemptionsTextToReplace placeholder in
                // RedemptionsEndPoint is replaced by the account identifier, inserted without URL
                // encoding.
                uri = System.Configuration.ConfigurationManager.AppSettings["RedemptionsEndPoint"].
                    Replace(System.Configuration.ConfigurationManager.AppSettings["RedemptionsTextToReplace"], accountIdentifier);
                json = CallRalvaLor(uri, action, "POST", requestJson);
                jresponse = serializer.Deserialize<RedemptionResponse>(json);

                // SUCCESS is set only after the redemption reply has deserialized. An exception
                // earlier leaves the status built by one of the handlers below.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException webEx)
            {
                // return content of the exception
                json = string.Empty;
                using (WebResponse response = webEx.Response)
                {
                    if (response != null)
                    {
                        using (Stream data = response.GetResponseStream())
                        using (var sr = new StreamReader(data))
                        {
                            json = sr.ReadToEnd();
                        }
                    }
                }

                // As in the lookup, the event of whichever call failed, token or redeem, is marked
                // IError before the status is chosen.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IError);

                if (webEx != null && webEx.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                }
                else
                {
                    serviceCallStatus = GetMarsStatusFromBrivalinResponse(json);
                }

                EventServiceHelper.MakeLogEntry("Error message from RalvaLor for " + action, providerEvent,
                           AppDomain.CurrentDomain.FriendlyName, json, EventCommandParameters.Modes.Error);
            }
            catch (Exception exception)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IError);

                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, exception,
                        AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);
            }

            return jresponse;
        }

        private CancelResponse InvokeBrivalinCancel(CancelRequest cancelReturnRequest, out ServiceStatus serviceCallStatus)
        {
            // Token request followed by a POST of the cancel body, with the same error mapping as
            // the redemption. The URL placeholder, the same RedemptionsTextToReplace setting used
            // for redemptions, is filled from the request's member identifier, which
            // BuildCancelReturn copies from the account identifier.
            TokenResponse tresponse = null;
            CancelResponse jresponse = null;
            serviceCallStatus = new ServiceStatus();
            String json = string.Empty;
            String action = string.Empty;

            try
            {
                // 1st Request: Get Token
                action = "token";
                uri = System.Configuration.ConfigurationManager.AppSettings["TokenEndPoint"] + "?" + System.Configuration.ConfigurationManager.AppSettings["TokenGrantTypeValue"]
                    + "&" + System.Configuration.ConfigurationManager.AppSettings["TokenScope"];
                json = CallRalvaLor(uri, action, "POST", "");
                tresponse = serializer.Deserialize<TokenResponse>(json);

                var requestJson = JsonConvert.SerializeObject(cancelReturnRequest);
                // Same "body|token" layout as in InvokeBrivalinRedeem, split again at the last '|'
                // inside CallRalvaLor.
                requestJson = requestJson + "|" + tresponse.access_token;

                action = "cancel";

                // Pass memberIdentifier instead of accountNumber (Get from request)
                uri = System.Configuration.ConfigurationManager.AppSettings["CancelReturnEndPoint"].
                    Replace(System.Configuration.ConfigurationManager.AppSettings["RedemptionsTextToReplace"], cancelReturnRequest.member.memberIdentifier);
                json = CallRalvaLor(uri, action, "POST", requestJson);
                jresponse = serializer.Deserialize<CancelResponse>(json);

                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
            }
            catch (WebException webEx)
            {
                // return content of the exception
                json = string.Empty;
                using (WebResponse response = webEx.Response)
                {
                    if (response != null)
                    {
                        using (Stream data = response.GetResponseStream())
                        using (var sr = new StreamReader(data))
                        {
                            json = sr.ReadToEnd();
                        }
                    }
                }

                // Marks the failing call's event IError, as the other two invoke methods do.
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IError);

                if (webEx != null && webEx.Status == WebExceptionStatus.Timeout)
                {
                    serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                }
                else
                {
                    serviceCallStatus = GetMarsStatusFromBrivalinResponse(json);
                }

                EventServiceHelper.MakeLogEntry("Error message from RalvaLor for " + action, providerEvent,
                           AppDomain.CurrentDomain.FriendlyName, json, EventCommandParameters.Modes.Error);
            }
            catch (Exception exception)
            {
                UpdateProviderEvent(Maritz.MMS.Entities.Performance.Mode.IError);

                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);

                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent, exception,
                        AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);
            }

            return jresponse;
        }

        /// <summary>
        /// Common function to update the provider event (RalvaLor)
        /// </summary>
        /// <param name="iEvent"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private static IEvent UpdateProviderEvent(IEvent iEvent, Mode mode)
        {
            // Stamps the end time and final mode on the event it is given, passes it to
            // EventServiceHelper.CreateEvent and returns the same object. Unlike the instance
            // overload, it works on any event passed in rather than on providerEvent. An event
            // that is not an MMSEvent reaches CreateEvent as null through the as cast.
            try
            {
                iEvent.EndDateTime = DateTime.Now;
                iEvent.Mode = mode;
                EventServiceHelper.CreateEvent(iEvent as MMSEvent);
            }
            catch
            {
                throw;
            }

            return iEvent;
        }

        /// <summary>
        /// Gets status code from Statuscode|Display Message|Status
        /// </summary>
        /// <param name="errorMessage">Statuscode|Display Message|Status</param>
        /// <returns></returns>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            // Reads the numeric code before the first '|' of an ErrorFields template, so results
            // can be compared with the StatusCode that PopulateStatus stores. Example:
            // "200|Done|OK" gives 200, while blank text or a non-numeric first part gives 0.
            // PopulateStatus parses into int, so the two agree only for codes within int range.
            long result = 0;

            try
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    string[] errorDetails = errorMessage.Split(new char[] { '|' });

                    if (errorDetails != null && errorDetails.Length > 0)
                    {
                        long.TryParse(errorDetails[0], out result);
                    }
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        #region Membership Information

        /// <summary>
        /// Entry point for account info. It unwraps the request, delegates, and turns any exception
        /// into a result whose status is PROCESS_FAILURE. A MethodData of another type arrives as
        /// null and is reported by validation as a missing accountIdentifier rather than as an
        /// exception.
        /// </summary>
        public AccountInfoSearchResult AccountInfo(ImplementationDataObject data)
        {
            AccountInfoSearchResult result = null;
            try
            {
                result = AccountInfo(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (result == null)
                {
                    result = new AccountInfoSearchResult();
                }

                // These pairs fill placeholders in the PROCESS_FAILURE template: PopulateStatus
                // replaces each key with its value and removes braces. ErrorCode is the template's
                // own leading code, as text.
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "RalvaLor");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                // Logged with the exception on the request's event rather than on a provider
                // event.
                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex,
                     AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);

                return result;
            }

            return result;
        }

        private AccountInfoSearchResult AccountInfo(ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            // Validates the identity, resolves the membership number and builds the result.
            // marsEvent is assigned first because every remote call opens its provider event under
            // it and reads its client name and transaction id. When validation fails, no remote
            // call is made: the first DetailedMessage is logged and the validation result is
            // returned.
            AccountInfoSearchResult toReturn = null;
            String accountNumber = string.Empty;

            try
            {
                // Create event data for this request
                marsEvent = iEvent;
                bool isValid = true;

                toReturn = ValidateAccountInfoRequest(participantIdentity, out isValid);
                if (isValid)
                {
                    // The resolved number, not the raw identifier, goes into the lookup URL and is
                    // returned as the result's accountIdentifier.
                    accountNumber = BuildGetMembershipNumber(participantIdentity.accountIdentifier);
                    toReturn = ProcessAccountInfoResponse(participantIdentity, appData, accountNumber);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName,
                        toReturn.status.DetailedMessage[0], EventCommandParameters.Modes.Request);
                }
            }
            catch
            {
                throw;
            }

            return toReturn;
        }

        /// <summary>
        /// Validate request  for account info
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private AccountInfoSearchResult ValidateAccountInfoRequest(ParticipantIdentity request, out bool isValid)
        {
            // Accepts any request with a non-empty accountIdentifier. Otherwise it sets isValid to
            // false and returns a status with StatusMessage "Error" and one DetailedMessage. A
            // null request is caught by the first operand before accountIdentifier is read.
            isValid = true;
            AccountInfoSearchResult result = new AccountInfoSearchResult();

            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    result.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        private AccountInfoSearchResult ProcessAccountInfoResponse(ParticipantIdentity participantIdentity, ApplicationData appData, string accountNumber)
        {
            // Maps the member reply onto a participant: identity with ProductSegment and
            // ProductSubSegment parameters, point balance, name, first email, first address and
            // phone numbers. The participant is built only when the call status equals the SUCCESS
            // code and the reply has a memberIdentifier. Without a memberIdentifier the SUCCESS
            // call status is returned with no participant, and on a failed call the mapped error
            // status is returned.
            ServiceStatus serviceCallStatus;
            GetMembersResponse response;
            AccountInfoSearchResult toReturn = new AccountInfoSearchResult();

            try
            {
                // Call Brivalin login and get members and response
                response = InvokeBrivalinGetMembers(participantIdentity, accountNumber, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (response != null)
                    {
                        if (response.memberIdentifier != null)
                        {
                            toReturn.participant = new Participant();
                            toReturn.participant.participantIdentity = new ParticipantIdentity();
                            toReturn.participant.pointBalance = new ParticipantPointBalance();
                            toReturn.participant.participantConfigurations = new ParticipantConfigurations();

                            toReturn.participant.participantIdentity.accountIdentifier = accountNumber;
                            string segment = string.Empty;

                            // ProductSegment comes from the first address's country code, compared
                            // case-sensitively: "US" gives "0", "CA" gives one fixed code and
                            // every other country a second one. With no addresses the parameter is
                            // still added, with an empty value.
                            if (response.addresses != null && response.addresses.Count > 0)
                            {
                                if (response.addresses[0].countryCode == "US")
                                {
                                    segment = "0";
                                }
                                else if (response.addresses[0].countryCode == "CA")
                                {
                                    segment = "WYNCANADA";
                                }
                                else
                                {
                                    segment = "WYNGLOBAL";
                                }
                            }

                            toReturn.participant.participantIdentity.accountParms = new System.Collections.ObjectModel.Collection<AccountParm>();
                            toReturn.participant.participantIdentity.accountParms.Add(new AccountParm() { parmGroupName = "", parmName = "ProductSegment", parmValue = segment});

                            // ProductSubSegment is added only when a tier is present, and carries
                            // its description or empty text.
                            if (response.currentTier != null)
                            {
                                toReturn.participant.participantIdentity.accountParms.Add(new AccountParm() { parmGroupName = "", 
                                    parmName = "ProductSubSegment", parmValue = string.IsNullOrEmpty(response.currentTier.description) ? "" : response.currentTier.description });
                            }

                            // The balance defaults to "0". The first currency whose typeCode
                            // equals POINTS, ignoring case, overrides it with its available
                            // amount. Every currency needs a typeCode, since Equals is called on
                            // it directly.
                            toReturn.participant.pointBalance.pointBalance = "0";

                            if (response.currencies != null)
                            {
                                if (response.currencies.Any(c => c.typeCode.Equals("POINTS", StringComparison.CurrentCultureIgnoreCase)))
                                {
                                    toReturn.participant.pointBalance.pointBalance = response.currencies.FirstOrDefault(c => c.typeCode.Equals("POINTS", StringComparison.CurrentCultureIgnoreCase)).available.ToString();
                                }
                            }

                            toReturn.participant.contactInformation = new Maritz.MMS.Entities.Participant.IndividualInformation();
                            toReturn.participant.contactInformation.contactInformation = new ParticipantDemographics();
                            toReturn.participant.contactInformation.contactInformation.contactName = new ContactName();

                            toReturn.participant.contactInformation.contactInformation.contactName.firstName = response.firstName;
                            toReturn.participant.contactInformation.contactInformation.contactName.lastName = response.lastName;

                            if (response.emails != null && response.emails.Count > 0)
                            {
                                toReturn.participant.contactInformation.contactInformation.emailAddress = response.emails[0].email;
                            }

                            // Only the first address is copied; zip maps to postalCode and
                            // stateCode to stateProvince.
                            if (response.addresses != null && response.addresses.Count > 0)
                            {
                                toReturn.participant.contactInformation.contactInformation.addresses = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Participant.Address>();
                                Maritz.MMS.Entities.Participant.Address address = new Maritz.MMS.Entities.Participant.Address();

                                address.addressLine1 = response.addresses[0].address1;
                                address.addressLine2 = response.addresses[0].address2;
                                address.city = response.addresses[0].city;
                                address.countryCode = response.addresses[0].countryCode;
                                address.postalCode = response.addresses[0].zip;
                                address.stateProvince = response.addresses[0].stateCode;

                                toReturn.participant.contactInformation.contactInformation.addresses.Add(address);
                            }

                            // Each phone's lowercased typeCode is tested for "mobile", "work" and
                            // "home". A later phone of the same kind overwrites an earlier one,
                            // and one typeCode can match more than one kind.
                            if (response.phones != null)
                            {
                                string mobileNumber = string.Empty;
                                string workNumber = string.Empty;
                                string homeNumber = string.Empty;

                                foreach (var phone in response.phones)
                                {
                                    if (phone.typeCode.ToLower().Contains("mobile"))
                                    {
                                        mobileNumber = phone.phoneNumber;
                                    }
                                    if (phone.typeCode.ToLower().Contains("work"))
                                    {
                                        workNumber = phone.phoneNumber;
                                    }
                                    if (phone.typeCode.ToLower().Contains("home"))
                                    {
                                        homeNumber = phone.phoneNumber;
                                    }
                                }

                                // The list gets the home number first, typed UnassignedTelephone,
                                // then one number chosen as mobile, else work, else home, typed
                                // CellularTelephone. Example: home 111 and mobile 222 give [111
                                // unassigned, 222 cellular], and home 111 alone gives [111
                                // unassigned, 111 cellular]. When nothing matches, including an
                                // empty phones list, one entry with no number is still added.
                                toReturn.participant.contactInformation.contactInformation.contactNumbers = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Participant.ContactNumber>();
                                if (!String.IsNullOrEmpty(homeNumber))
                                {
                                    Maritz.MMS.Entities.Participant.ContactNumber homeContactInfo = new Maritz.MMS.Entities.Participant.ContactNumber();
                                    homeContactInfo.phoneNumber = homeNumber;
                                    homeContactInfo.phoneType = PhoneType.UnassignedTelephone;
                                    toReturn.participant.contactInformation.contactInformation.contactNumbers.Add(homeContactInfo);
                                }

                                Maritz.MMS.Entities.Participant.ContactNumber contactInfo = new Maritz.MMS.Entities.Participant.ContactNumber();
                                if (!string.IsNullOrEmpty(mobileNumber))
                                {
                                    contactInfo.phoneNumber = mobileNumber;
                                    contactInfo.phoneType = PhoneType.CellularTelephone;
                                }
                                else if (!string.IsNullOrEmpty(workNumber))
                                {
                                    contactInfo.phoneNumber = workNumber;
                                    contactInfo.phoneType = PhoneType.CellularTelephone;
                                }
                                else if (!string.IsNullOrEmpty(homeNumber))
                                {
                                    contactInfo.phoneNumber = homeNumber;
                                    contactInfo.phoneType = PhoneType.CellularTelephone;
                                }
                                toReturn.participant.contactInformation.contactInformation.contactNumbers.Add(contactInfo);

                            }

                            // A new SUCCESS status is built here rather than reusing the call
                            // status.
                            toReturn.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                        {
                            toReturn.status = serviceCallStatus;
                        }
                    }
                }
                else
                {
                    toReturn.status = serviceCallStatus;
                }

                return toReturn;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Point Balance

        /// <summary>
        /// Entry point for the point balance, with the same unwrap, delegate and PROCESS_FAILURE
        /// fallback as AccountInfo.
        /// </summary>
        public PointBalanceSearchResult PointBalance(ImplementationDataObject data)
        {
            PointBalanceSearchResult result = null;
            try
            {
                result = PointBalance(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new PointBalanceSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "RalvaLor");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex,
                     AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Same flow as the account info overload: marsEvent first, then validation, membership
        /// resolution and the lookup, with no remote call when validation fails.
        /// </summary>
        private PointBalanceSearchResult PointBalance(ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            PointBalanceSearchResult toReturn = null;
            String accountNumber = string.Empty;

            try
            {
                // Create event data for this request
                marsEvent = iEvent;
                bool isValid = true;

                toReturn = ValidatePointBalanceRequest(participantIdentity, out isValid);
                if (isValid)
                {
                    accountNumber = BuildGetMembershipNumber(participantIdentity.accountIdentifier);
                    toReturn = ProcessPointBalanceResponse(participantIdentity, appData, accountNumber);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName,
                        toReturn.status.DetailedMessage[0], EventCommandParameters.Modes.Request);
                }
            }
            catch
            {
                throw;
            }

            return toReturn;
        }

        /// <summary>
        /// Validate request for point balance
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private PointBalanceSearchResult ValidatePointBalanceRequest(ParticipantIdentity request, out bool isValid)
        {
            // Same rule as ValidateAccountInfoRequest: only a non-empty accountIdentifier is
            // required.
            isValid = true;
            PointBalanceSearchResult result = new PointBalanceSearchResult();

            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    result.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Processes response for point balance
        /// </summary>
        /// <param name="accountNumber"></param>
        /// <returns></returns>
        private PointBalanceSearchResult ProcessPointBalanceResponse(ParticipantIdentity participantIdentity, ApplicationData appData, string accountNumber)
        {
            // Uses the same member lookup as account info but keeps only the resolved account
            // number and the POINTS balance, which is "0" when no currency has that type. Status
            // rules match ProcessAccountInfoResponse.
            ServiceStatus serviceCallStatus;
            GetMembersResponse response;
            PointBalanceSearchResult toReturn = new PointBalanceSearchResult();

            try
            {
                // Call Brivalin login and get members and response
                response = InvokeBrivalinGetMembers(participantIdentity, accountNumber, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (response != null)
                    {
                        if (response.memberIdentifier != null)
                        {
                            toReturn.participant = new Participant();
                            toReturn.participant.participantIdentity = new ParticipantIdentity();
                            toReturn.participant.pointBalance = new ParticipantPointBalance();
                            toReturn.participant.participantConfigurations = new ParticipantConfigurations();

                            toReturn.participant.participantIdentity.accountIdentifier = accountNumber;

                            // Any and FirstOrDefault use the same case-insensitive match, so the
                            // FirstOrDefault result below is never null when this branch runs.
                            if (response.currencies != null && response.currencies.Any(c => c.typeCode.Equals("POINTS", StringComparison.CurrentCultureIgnoreCase)))
                            {
                                toReturn.participant.pointBalance.pointBalance = response.currencies.FirstOrDefault(c => c.typeCode.Equals("POINTS", StringComparison.CurrentCultureIgnoreCase)).available.ToString();
                            }
                            else
                            {
                                toReturn.participant.pointBalance.pointBalance = "0";
                            }

                            toReturn.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                        {
                            toReturn.status = serviceCallStatus;
                        }
                    }
                }
                else
                {
                    toReturn.status = serviceCallStatus;
                }

                return toReturn;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Demographics

        /// <summary>
        /// Entry point for demographics, with the same wrapper behaviour as the other lookups.
        /// </summary>
        public DemographicsSearchResult Demographics(ImplementationDataObject data)
        {
            DemographicsSearchResult result = null;
            try
            {
                result = Demographics(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new DemographicsSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "RalvaLor");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex,
                     AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Same sequence as the other lookups: the resolved number drives a single member lookup.
        /// </summary>
        private DemographicsSearchResult Demographics(ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            DemographicsSearchResult toReturn = null;
            String accountNumber = string.Empty;

            try
            {
                // Create event data for this request
                marsEvent = iEvent;
                bool isValid = true;

                toReturn = ValidateDemographicsRequest(participantIdentity, out isValid);
                if (isValid)
                {
                    accountNumber = BuildGetMembershipNumber(participantIdentity.accountIdentifier);
                    toReturn = ProcessDemographicsResponse(participantIdentity, appData, accountNumber);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName,
                        toReturn.status.DetailedMessage[0], EventCommandParameters.Modes.Request);
                }
            }
            catch
            {
                throw;
            }

            return toReturn;
        }

        /// <summary>
        /// Validate request for demographics
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private DemographicsSearchResult ValidateDemographicsRequest(ParticipantIdentity request, out bool isValid)
        {
            // Only a non-empty accountIdentifier is required, as for the other lookups.
            isValid = true;
            DemographicsSearchResult result = new DemographicsSearchResult();

            try
            {
                if (request == null || string.IsNullOrEmpty(request.accountIdentifier))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    result.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Processes response for demographics
        /// </summary>
        /// <param name="accountNumber"></param>
        /// <returns></returns>
        private DemographicsSearchResult ProcessDemographicsResponse(ParticipantIdentity participantIdentity, ApplicationData appData, string accountNumber)
        {
            // Maps the same member reply as account info, but adds no segment parameters and uses
            // a simpler phone rule.
            ServiceStatus serviceCallStatus;
            GetMembersResponse response;
            DemographicsSearchResult toReturn = new DemographicsSearchResult();

            try
            {
                // Call Brivalin login and get members and response
                response = InvokeBrivalinGetMembers(participantIdentity, accountNumber, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (response != null)
                    {
                        if (response.memberIdentifier != null)
                        {
                            toReturn.participant = new Participant();
                            toReturn.participant.participantIdentity = new ParticipantIdentity();
                            toReturn.participant.pointBalance = new ParticipantPointBalance();
                            toReturn.participant.participantConfigurations = new ParticipantConfigurations();

                            toReturn.participant.participantIdentity.accountIdentifier = accountNumber;

                            if (response.currencies != null && response.currencies.Any(c => c.typeCode.Equals("POINTS", StringComparison.CurrentCultureIgnoreCase)))
                            {
                                toReturn.participant.pointBalance.pointBalance = response.currencies.FirstOrDefault(c => c.typeCode.Equals("POINTS", StringComparison.CurrentCultureIgnoreCase)).available.ToString();
                            }
                            else
                            {
                                toReturn.participant.pointBalance.pointBalance = "0";
                            }

                            toReturn.participant.contactInformation = new Maritz.MMS.Entities.Participant.IndividualInformation();
                            toReturn.participant.contactInformation.contactInformation = new ParticipantDemographics();
                            toReturn.participant.contactInformation.contactInformation.contactName = new ContactName();

                            toReturn.participant.contactInformation.contactInformation.contactName.firstName = response.firstName;
                            toReturn.participant.contactInformation.contactInformation.contactName.lastName = response.lastName;

                            if (response.emails != null && response.emails.Count > 0)
                            {
                                toReturn.participant.contactInformation.contactInformation.emailAddress = response.emails[0].email;
                            }

                            if (response.addresses != null && response.addresses.Count > 0)
                            {
                                toReturn.participant.contactInformation.contactInformation.addresses = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Participant.Address>();
                                Maritz.MMS.Entities.Participant.Address address = new Maritz.MMS.Entities.Participant.Address();

                                address.addressLine1 = response.addresses[0].address1;
                                address.addressLine2 = response.addresses[0].address2;
                                address.city = response.addresses[0].city;
                                address.countryCode = response.addresses[0].countryCode;
                                address.postalCode = response.addresses[0].zip;
                                address.stateProvince = response.addresses[0].stateCode;

                                toReturn.participant.contactInformation.contactInformation.addresses.Add(address);
                            }

                            // Only the first phone is used, with no phone type set, and only when
                            // the list is non-empty. This differs from the typed selection in
                            // ProcessAccountInfoResponse.
                            if (response.phones != null && response.phones.Count > 0)
                            {
                                toReturn.participant.contactInformation.contactInformation.contactNumbers = new System.Collections.ObjectModel.Collection<Maritz.MMS.Entities.Participant.ContactNumber>();
                                Maritz.MMS.Entities.Participant.ContactNumber contactInfo = new Maritz.MMS.Entities.Participant.ContactNumber();
                                contactInfo.phoneNumber = response.phones[0].phoneNumber;
                                toReturn.participant.contactInformation.contactInformation.contactNumbers.Add(contactInfo);
                            }

                            toReturn.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string, string>(), true);
                        }
                        else
                        {
                            toReturn.status = serviceCallStatus;
                        }
                    }
                }
                else
                {
                    toReturn.status = serviceCallStatus;
                }

                return toReturn;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Redeem

        /// <summary>
        /// Entry point for redemption. Any exception, including a missing nested object in the
        /// options, becomes a PROCESS_FAILURE result.
        /// </summary>
        public RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data)
        {
            RedeemPointsSearchResult result = null;
            try
            {
                result = RedeemPoints(data.MethodData as RedeemPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new RedeemPointsSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "RalvaLor");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex,
                     AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);

                return result;
            }

            return result;
        }


        /// <summary>
        /// Validates the options, builds the redemption body and posts it. The account identifier
        /// goes into the redemption URL as given, without the token or separator handling that the
        /// lookups apply through BuildGetMembershipNumber.
        /// </summary>
        public RedeemPointsSearchResult RedeemPoints(RedeemPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            RedeemPointsSearchResult toReturn = null;

            try
            {
                // Create event data for this request
                marsEvent = iEvent;
                bool isValid = true;

                toReturn = ValidateRedeemPointsRequest(searchOptions, out isValid);
                if (isValid)
                {
                    var redeemRequest = BuildRedeemRequest(searchOptions);
                    toReturn = ProcessRedeemPointsResponse(redeemRequest, searchOptions.participantIdentity.accountIdentifier);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName,
                        toReturn.status.DetailedMessage[0], EventCommandParameters.Modes.Request);
                }
            }
            catch
            {
                throw;
            }

            return toReturn;
        }

        /// <summary>
        /// Validate request for redeem points
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <returns></returns>
        private RedeemPointsSearchResult ValidateRedeemPointsRequest(RedeemPointsSearchOptions searchOptions, out bool isValid)
        {
            // Checks in a fixed order and stops at the first failure, leaving exactly one
            // DetailedMessage: accountIdentifier, currentOrderId, a non-zero pointAmount,
            // invoiceId, then a non-empty item list with each item checked in turn. Nested objects
            // such as participantIdentity, redemptionDetails or an item's pricingInformation are
            // dereferenced directly, so a missing one throws and reaches the public wrapper.
            isValid = true;

            RedeemPointsSearchResult result = new RedeemPointsSearchResult();
            result.status = new ServiceStatus();

            try
            {
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    result.status.StatusMessage = "Error";
                    return result;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.redemptionDetails.orderInformation.currentOrderId))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName currentOrderId is missing");
                    result.status.StatusMessage = "Error";
                    return result;
                }
                // Only exactly zero is rejected; a negative pointAmount passes.
                if (searchOptions != null && searchOptions.redemptionDetails.redemptionInformation.pointAmount == 0)
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName pointAmount is 0");
                    result.status.StatusMessage = "Error";
                    return result;
                }
                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.redemptionDetails.redemptionInformation.invoiceId))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName invoiceId is missing");
                    result.status.StatusMessage = "Error";
                    return result;
                }
                
                // A null items list throws here, while an empty list is reported in the else
                // branch below.
                if (searchOptions.redemptionDetails.items.Count > 0)
                {
                    float floatQuantityValue;
                    foreach (Item itm in searchOptions.redemptionDetails.items)
                    {
                        if (string.IsNullOrEmpty(itm.catalogInformation.catalogItemDescription))
                        {
                            isValid = false;
                            result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            result.status.DetailedMessage.Add("At least one item does not have catalogItemDescription");
                            result.status.StatusMessage = "Error";
                            break;
                        }
                        else if (string.IsNullOrEmpty(itm.catalogInformation.catalogItemNumber))
                        {
                            isValid = false;
                            result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            result.status.DetailedMessage.Add("At least one item does not have catalogItemNumber");
                            result.status.StatusMessage = "Error";
                            break;
                        }
                        else if (!float.TryParse(itm.itemInformation.quantity, out floatQuantityValue))
                        {
                            isValid = false;
                            result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                            result.status.DetailedMessage.Add("Item " + itm.catalogInformation.catalogItemDescription + " has invalid float value for quantity.");
                            result.status.StatusMessage = "Error";
                            break;
                        }
                        else
                        {
                            // An item needs at least one billable component whose
                            // componentValueType matches the P_componentValueType setting,
                            // ignoring case. The componentValue is not checked here, and
                            // BuildRedeemRequest skips values that do not parse.
                            bool doesItemHaveMatchingBillableComponent = false;

                            foreach (BillableComponent bc in itm.pricingInformation.billableComponents)
                            {
                                if (bc.componentValueType.ToUpper() == ConfigurationManager.AppSettings["P_componentValueType"].ToUpper())
                                {
                                    doesItemHaveMatchingBillableComponent = true;
                                    break;
                                }
                            }

                            if (!doesItemHaveMatchingBillableComponent)
                            {
                                isValid = false;
                                result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                                result.status.DetailedMessage.Add("Item " + itm.catalogInformation.catalogItemDescription + " does not contain componentValueType " + ConfigurationManager.AppSettings["P_componentValueType"] + ".");
                                result.status.StatusMessage = "Error";
                                break;
                            }
                        }
                    }
                }
                else
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("There are no items in redemptionDetails");
                    result.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Builds one line item per order item, plus order-level fields: referenceId from
        /// currentOrderId, the redemption item code and quantity from settings, and providedAmount
        /// from pointAmount. It relies on validation having passed, since quantities are read with
        /// float.Parse.
        /// </summary>
        private RedemptionsRequest BuildRedeemRequest(RedeemPointsSearchOptions searchOptions)
        {
            RedemptionsRequest req = new RedemptionsRequest();

            try
            {
                req.lineItems = new List<LineItems>();

                float billableComponentValue;
                foreach (Item itm in searchOptions.redemptionDetails.items)
                {
                    // For each item, the parseable values of all matching components are summed
                    // and multiplied by the quantity. Example: matching components "10" and "2.5",
                    // a non-matching one "99", quantity "2" give a sum of 12.5, an amount of 25
                    // and a quantity of 2.
                    billableComponentValue = 0.0f;

                    foreach (BillableComponent bc in itm.pricingInformation.billableComponents)
                    {
                        if (bc.componentValueType.ToUpper() == ConfigurationManager.AppSettings["P_componentValueType"].ToUpper() &&
                            float.TryParse(bc.componentValue, out float floatComponentValue))
                        {
                            billableComponentValue += floatComponentValue;
                        }
                    }

                    LineItems li = new LineItems();
                    li.amount = billableComponentValue * float.Parse(itm.itemInformation.quantity);
                    li.description = itm.catalogInformation.catalogItemDescription;
                    li.itemCode = itm.catalogInformation.catalogItemNumber;
                    li.quantity = float.Parse(itm.itemInformation.quantity);
                    req.lineItems.Add(li);
                }

                req.referenceId = searchOptions.redemptionDetails.orderInformation.currentOrderId;
                req.redemptionItemCode = ConfigurationManager.AppSettings["RedeemRedemptionItemCode"];
                req.providedAmount = searchOptions.redemptionDetails.redemptionInformation.pointAmount;
                // RedeemQuantity must be float text. A missing setting makes float.Parse throw
                // ArgumentNullException, which ends in the wrapper's PROCESS_FAILURE.
                req.quantity = float.Parse(ConfigurationManager.AppSettings["RedeemQuantity"]);
            }
            catch
            {
                throw;
            }

            return req;
        }

        /// <summary>
        /// When the call status is SUCCESS and there is a reply, returns memberRedemptionId as the
        /// transaction reference together with the call status. On any other call status it returns
        /// the mapped error status without transaction information.
        /// </summary>
        private RedeemPointsSearchResult ProcessRedeemPointsResponse(RedemptionsRequest redeemRequest, string accountIdentifier)
        {
            ServiceStatus serviceCallStatus;
            RedemptionResponse response;
            RedeemPointsSearchResult toReturn = new RedeemPointsSearchResult();

            try
            {
                response = InvokeBrivalinRedeem(redeemRequest, accountIdentifier, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (response != null)
                    {
                        //response correct, need to get memberRedemptionId value
                        toReturn.transactionInformation = new global::Maritz.MMS.Entities.PointsBank.TransactionInformation();
                        toReturn.transactionInformation.transactionReferenceCode = response.memberRedemptionId;

                        toReturn.status = serviceCallStatus;
                    }
                }
                else
                {
                    toReturn.status = serviceCallStatus;
                }

                return toReturn;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Cancel Points

        /// <summary>
        /// Entry point for cancellation, with the same PROCESS_FAILURE fallback as the other
        /// wrappers.
        /// </summary>
        public CancelPointsSearchResult CancelPoints(ImplementationDataObject data)
        {
            CancelPointsSearchResult result = null;
            try
            {
                result = CancelPoints(data.MethodData as CancelPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new CancelPointsSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "RalvaLor");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex,
                     AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Validates, builds the cancel body and posts it. As in redemption, the account identifier
        /// is used as given.
        /// </summary>
        public CancelPointsSearchResult CancelPoints(CancelPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            CancelPointsSearchResult toReturn = null;

            try
            {
                marsEvent = iEvent;
                bool isValid = true;

                //Setting the return member response with appropriate info
                toReturn = ValidateCancelPointsRequest(searchOptions, out isValid);
                if (isValid)
                {
                    var cancelReturnRequest = BuildCancelReturn(searchOptions);
                    toReturn = ProcessCancelPointsResponse(cancelReturnRequest);
                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName,
                        toReturn.status.DetailedMessage[0], EventCommandParameters.Modes.Request);
                }
            }
            catch
            {
                throw;
            }

            return toReturn;
        }

        /// <summary>
        /// Validate request for cancel points
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <returns></returns>
        private CancelPointsSearchResult ValidateCancelPointsRequest(CancelPointsSearchOptions searchOptions, out bool isValid)
        {
            // Requires a non-empty accountIdentifier and invoiceId and stops at the first missing
            // one. cancelDetails and cancelInformation must be present, or reading invoiceId
            // throws.
            CancelPointsSearchResult result = new CancelPointsSearchResult();
            isValid = true;

            try
            {
                result.status = new ServiceStatus();

                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    result.status.StatusMessage = "Error";
                    return result;
                }
                if (string.IsNullOrEmpty(searchOptions.cancelDetails.cancelInformation.invoiceId))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName InvoiceId is missing");
                    result.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        private CancelRequest BuildCancelReturn(CancelPointsSearchOptions searchOptions)
        {
            // Builds the cancel body: referenceId from invoiceId, memberIdentifier from the
            // account identifier, partner program code from CancelReturnPartnerProgramCode, and
            // the amount as text. InvokeBrivalinCancel also uses memberIdentifier to fill the
            // cancel URL.
            CancelRequest cnclReturn = new CancelRequest();
            cnclReturn.member = new Member();
            cnclReturn.transactionPartner = new TransactionPartnerRequest();

            try
            {
                cnclReturn.referenceId = searchOptions.cancelDetails.cancelInformation.invoiceId;

                cnclReturn.member.memberIdentifier = searchOptions.participantIdentity.accountIdentifier;
                              
                cnclReturn.transactionPartner.partnerProgramCode = ConfigurationManager.AppSettings["CancelReturnPartnerProgramCode"];

                // A missing pointAmount is sent as "0", and a present one as its ToString text, so
                // 150 becomes "150".
                cnclReturn.transactionPartner.amount = searchOptions.cancelDetails.cancelInformation.pointAmount.HasValue ? searchOptions.cancelDetails.cancelInformation.pointAmount.ToString() : "0";

            }
            catch
            {
                throw;
            }

            return cnclReturn;
        }

        /// <summary>
        /// When the call status is SUCCESS and there is a reply, returns transactionId as the
        /// transaction reference with the call status. On any other status it returns the mapped
        /// error status.
        /// </summary>
        private CancelPointsSearchResult ProcessCancelPointsResponse(CancelRequest cancelRequest)
        {
            ServiceStatus serviceCallStatus;
            CancelResponse response;
            CancelPointsSearchResult toReturn = new CancelPointsSearchResult();

            try
            {
                response = InvokeBrivalinCancel(cancelRequest, out serviceCallStatus);

                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (response != null)
                    {
                        //response correct, need to get transactionId value
                        toReturn.transactionInformation = new global::Maritz.MMS.Entities.PointsBank.TransactionInformation();
                        toReturn.transactionInformation.transactionReferenceCode = response.transactionId;
                        toReturn.status = serviceCallStatus;

                    }
                }
                else
                {
                    toReturn.status = serviceCallStatus;
                }
                return toReturn;
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region ReturnPoints
        /// <summary>
        /// Handles call of return points
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data)
        {
            // Entry point for returns, with the same PROCESS_FAILURE fallback as the other
            // wrappers.
            ReturnPointsSearchResult result = null;
            try
            {
                result = ReturnPoints(data.MethodData as ReturnPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                result = new ReturnPointsSearchResult();

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("ExternalServiceCallName", "RalvaLor");
                parameters.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                parameters.Add("ErrorDescription", "ProcessingError");
                result.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, parameters, true);

                EventServiceHelper.MakeLogEntry("ProcessingError", marsEvent, ex,
                     AppDomain.CurrentDomain.FriendlyName, EventCommandParameters.Modes.Error);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Returns point back by calling cancel service
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="appData"></param>
        /// <param name="iEvent"></param>
        /// <returns></returns>
        public ReturnPointsSearchResult ReturnPoints(ReturnPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Handles a return as a cancellation. Validated options are copied into cancel
            // options, sent through BuildCancelReturn and ProcessCancelPointsResponse, and the
            // cancel result is copied back. Returns and cancellations therefore reach the same
            // CancelReturnEndPoint with the same body layout.
            ReturnPointsSearchResult result = null;
            CancelPointsSearchOptions cancelReturnSearchOptions = null;
            CancelPointsSearchResult cancelReturnSearchResult = null;
            CancelRequest cancelRequest = null;

            try
            {
                // Create event data for this request
                marsEvent = iEvent;
                bool isValid = true;
                //Setting the return member response with appropriate info
                result = ValidateReturnPointsRequest(searchOptions, out isValid);
                if (isValid)
                {
                    cancelReturnSearchOptions = TransformReturnRequestIntoCancelRequest(searchOptions);
                    cancelRequest = BuildCancelReturn(cancelReturnSearchOptions);
                    cancelReturnSearchResult = ProcessCancelPointsResponse(cancelRequest);
                    result = TransformCancelResponseIntoReturnResponse(cancelReturnSearchResult);

                }
                else
                {
                    EventServiceHelper.MakeLogEntry("Validation Failed", marsEvent, AppDomain.CurrentDomain.FriendlyName,
                        result.status.DetailedMessage[0], EventCommandParameters.Modes.Request);
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Request validation method
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <param name="isValid"></param>
        /// <returns></returns>
        private ReturnPointsSearchResult ValidateReturnPointsRequest(ReturnPointsSearchOptions searchOptions, out bool isValid)
        {
            // Same two checks as cancellation, applied to the return's accountIdentifier and
            // invoiceId.
            ReturnPointsSearchResult result = new ReturnPointsSearchResult();
            isValid = true;

            try
            {
                result.status = new ServiceStatus();

                if (searchOptions == null || string.IsNullOrEmpty(searchOptions.participantIdentity.accountIdentifier))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName accountIdentifier is missing");
                    result.status.StatusMessage = "Error";
                    return result;
                }
                if (string.IsNullOrEmpty(searchOptions.returnDetails.returnInformation.invoiceId))
                {
                    isValid = false;
                    result.status.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                    result.status.DetailedMessage.Add("RequiredFieldName invoiceId is missing");
                    result.status.StatusMessage = "Error";
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Transforms return request into a cancel request.
        /// </summary>
        /// <param name="searchOptions"></param>
        /// <returns></returns>
        private CancelPointsSearchOptions TransformReturnRequestIntoCancelRequest(ReturnPointsSearchOptions searchOptions)
        {
            // Copies only accountIdentifier, invoiceId and pointAmount. Nothing else from the
            // return options reaches the cancel request.
            CancelPointsSearchOptions cancelPointSearchOptions = new CancelPointsSearchOptions();

            try
            {
                cancelPointSearchOptions.participantIdentity = new ParticipantIdentity();
                cancelPointSearchOptions.participantIdentity.accountIdentifier = searchOptions.participantIdentity.accountIdentifier;

                cancelPointSearchOptions.cancelDetails = new CancelDetails();
                cancelPointSearchOptions.cancelDetails.cancelInformation = new CancelInformation();
                cancelPointSearchOptions.cancelDetails.cancelInformation.invoiceId = searchOptions.returnDetails.returnInformation.invoiceId;
                cancelPointSearchOptions.cancelDetails.cancelInformation.pointAmount = searchOptions.returnDetails.returnInformation.pointAmount;
            }
            catch
            {
                throw;
            }

            return cancelPointSearchOptions;
        }

        /// <summary>
        /// Transforming the response that we receive from cancel points back into the return points story
        /// </summary>
        /// <param name="cancelPointsSearchResult"></param>
        /// <returns></returns>
        private ReturnPointsSearchResult TransformCancelResponseIntoReturnResponse(CancelPointsSearchResult cancelPointsSearchResult)
        {
            // The result always gets a TransactionInformation, which receives the reference only
            // when the cancel status code equals SUCCESS. The status object is passed through as
            // is.
            ReturnPointsSearchResult returnPointsSearchResult = new ReturnPointsSearchResult();
            returnPointsSearchResult.transactionInformation = new global::Maritz.MMS.Entities.PointsBank.TransactionInformation();
            if (cancelPointsSearchResult.status.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
            {
                returnPointsSearchResult.transactionInformation.transactionReferenceCode = cancelPointsSearchResult.transactionInformation.transactionReferenceCode;
            }
            returnPointsSearchResult.status = cancelPointsSearchResult.status;
            return returnPointsSearchResult;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Creates the child event for one HTTP call, named "RalvaLor." plus the action (for
        /// example "RalvaLor.redeem"), and records its start through CreateEvent. The client name
        /// is read from marsEvent, so marsEvent must be set before any remote call.
        /// </summary>
        private void InitializeProviderEvent(IEvent parentEvent, string operationName)
        {
            try
            {
                string serviceName = "RalvaLor";

                providerEvent = InitializeEvent(serviceName + "." + operationName, marsEvent.ClientName, parentEvent);
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds an MMSEvent in mode IStart with a new id, the parent's TransactionID so both
        /// belong to one transaction, the service id looked up from the service code, and the
        /// current time. A null parent throws when its TransactionID is read.
        /// </summary>
        private IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            IEvent result = null;

            try
            {
                result = new MMSEvent();
                result.ParentEvent = parentEvent as MMSEvent;
                result.EventID = Guid.NewGuid();
                result.TransactionID = parentEvent.TransactionID;
                result.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);
                result.ClientName = clientName;
                result.StartDateTime = DateTime.Now;
                result.Mode = Maritz.MMS.Entities.Performance.Mode.IStart;
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Closes the current provider event with an end time and the given mode and passes it to
        /// CreateEvent again. It always acts on the event of the most recent CallRalvaLor.
        /// </summary>
        private void UpdateProviderEvent(Mode mode)
        {
            try
            {
                providerEvent.EndDateTime = DateTime.Now;
                providerEvent.Mode = mode;
                EventServiceHelper.CreateEvent(providerEvent as MMSEvent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a ServiceStatus from an ErrorFields template of the form "code|message|status".
        /// The code is parsed as int (0 if it is not numeric), the message is optionally
        /// substituted and added to DetailedMessage, and the third part becomes StatusMessage. A
        /// template with fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            int statusCode = 0;
            string displayMessage;
            ServiceStatus result = null;

            try
            {
                result = new ServiceStatus();
                result.DetailedMessage = new System.Collections.ObjectModel.Collection<string>();
                string[] errorDetails = errorMessage.Split(new char[] { '|' });

                if (errorDetails != null && errorDetails.Length > 0)
                {
                    result.StatusCode = int.TryParse(errorDetails[0], out statusCode) ? statusCode : 0;

                    if (populateDetailedMessage)
                    {
                        displayMessage = errorDetails[1];

                        if (parameters != null)
                        {
                            // Each key is replaced literally and then braces are removed: "Call to
                            // {ExternalServiceCallName} failed" with
                            // ExternalServiceCallName=RalvaLor becomes "Call to RalvaLor failed".
                            // Braces are removed only inside this loop, so with null or empty
                            // parameters they stay in the text.
                            foreach (KeyValuePair<string, string> p in parameters)
                            {
                                displayMessage = displayMessage.Replace(p.Key, p.Value);
                                displayMessage = displayMessage.Replace("{", "");
                                displayMessage = displayMessage.Replace("}", "");
                            }
                        }
                        result.DetailedMessage.Add(displayMessage);
                    }
                    result.StatusMessage = errorDetails[2];
                }
            }
            catch
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Masks sensitive info in XML based on configuration information
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string MaskSensitiveInfo(string message)
        {
            // Clears configured elements in an XML message and returns the re-serialized XML.
            // Non-XML text is returned unchanged. Blank text, a missing or blank SensitiveInfo
            // setting, or any exception during masking returns empty text.
            string sensitiveInfo = string.Empty;
            string[] units = null;
            string[] unitInfo = null;
            string nameSpaceToUse = string.Empty;
            string uniqueNodeName = string.Empty;
            string xmlNameSpace = string.Empty;
            XElement xdoc;
            XmlNamespaceManager nsmgr;
            string actionType = string.Empty;
            int unitDepth = 0;

            string maskedMessage = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    try
                    {
                        xdoc = XElement.Parse(message); //Checking to see if the message is XML. If not the Masking has no effect on the string and the original string is returned.
                    }
                    catch
                    {
                        return message;
                    }

                    // The reader is created only to supply a NameTable for the namespace manager.
                    XmlReader xmlReader = XmlReader.Create(new StringReader(message));

                    if (System.Configuration.ConfigurationManager.AppSettings["SensitiveInfo"] != null)
                    {
                        sensitiveInfo = System.Configuration.ConfigurationManager.AppSettings["SensitiveInfo"];
                    }

                    if (!string.IsNullOrWhiteSpace(sensitiveInfo) && xmlReader != null)
                    {
                        nsmgr = new XmlNamespaceManager(xmlReader.NameTable);

                        // SensitiveInfo holds units separated by ';', each in the form
                        // "namespace|path|depth|action". Units with fewer than four parts or a
                        // non-integer depth are skipped.
                        units = sensitiveInfo.Split(new char[] { ';' }); // multiple Nodes are referenced as a single attributes seperated by ;

                        if (units != null && units.Length > 0)
                        {
                            foreach (string unit in units)
                            {
                                unitInfo = unit.Split(new char[] { '|' }); // Each unit contains namespace, node name, depth and action

                                if (unitInfo != null && unitInfo.Length > 3) // All 4 values must be present
                                {
                                    xmlNameSpace = unitInfo[0]; // Value for XML NameSpace. Matches attribute on XML tag
                                    uniqueNodeName = unitInfo[1]; // Value for the unique child node name for identification
                                    string depth = unitInfo[2]; // Value for how many depth levels from root, including root
                                    actionType = unitInfo[3]; // Value of CLEAR clears the node

                                    if (int.TryParse(depth, out unitDepth)) //since we use nested text for depth checking, the configuration value must be an integer
                                    {
                                        nsmgr.AddNamespace("a", xmlNameSpace);

                                        // Each step of the path gets the prefix "a", bound just
                                        // above to the unit's namespace, so "Card/Number" becomes
                                        // the query "//a:Card/a:Number".
                                        uniqueNodeName = uniqueNodeName.Replace("/", "/" + "a" + ":");

                                        IEnumerable<XElement> foundNodes = xdoc.XPathSelectElements("//a:" + uniqueNodeName, nsmgr);

                                        if (foundNodes != null)
                                        {
                                            // Depth counts the element and its ancestors, with the
                                            // root at 1, so depth 3 keeps only matches two levels
                                            // below the root. Only the action "CLEAR" changes a
                                            // node.
                                            foreach (XElement nd in foundNodes.Where(xe => xe.AncestorsAndSelf().Count().Equals(unitDepth)))
                                            {
                                                if (nd != null && actionType == "CLEAR")
                                                {
                                                    Clear(nd);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Built from xdoc, so the result contains the cleared nodes and follows
                        // XElement's formatting rather than the original text layout.
                        maskedMessage = xdoc.ToString();
                    }
                }
            }
            catch
            {
                //Exception is being eaten to preserve the original functionality
            }

            return maskedMessage;
        }

        /// <summary>
        /// Assigns empty string to node value
        /// </summary>
        /// <param name="node"></param>
        private void Clear(XElement node)
        {
            // Setting Value removes all child nodes, nested elements included, and leaves only the
            // new text.
            if (node != null)
            {
                node.Value = string.Empty;
            }
        }

        /// <summary>
        /// Serializes the object back to a string to display for call log
        /// </summary>
        /// <param name="objToSerialize"></param>
        /// <returns></returns>
        private static string SerializeObject(object objToSerialize)
        {
            // Serializes an object with XmlSerializer, using an empty namespace set so no xmlns
            // declarations are written. A null object gives empty text.
            StringWriter dataWriter = null;
            XmlSerializerNamespaces dataNamespaces = null;
            string result = string.Empty;

            try
            {
                if (objToSerialize != null)
                {
                    XmlSerializer dataSerializer = new System.Xml.Serialization.XmlSerializer(objToSerialize.GetType());
                    dataNamespaces = new XmlSerializerNamespaces();
                    dataNamespaces.Add("", "");

                    dataWriter = new StringWriter();

                    dataSerializer.Serialize(dataWriter, objToSerialize, dataNamespaces);

                    result = dataWriter.ToString();

                    result = result.Substring(41);
                }
            }
            catch
            {
                throw;
            }

            return result;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Destructor for the Account services
        /// <summary>
        ~RalvaLorPointBankService()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Calls Dispose(true) and suppresses the finalizer. Dispose(bool) releases nothing and
        /// only sets the flag, so repeated calls have no further effect.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            // Dispose/GC
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        #endregion

        #region Obselet methods

        /// <summary>
        /// Initializes an account info response
        /// </summary>
        /// <returns></returns>
        private AccountInfoSearchResult InitializeAccountInfoResponse()
        {
            AccountInfoSearchResult result = null;

            try
            {
                result = new AccountInfoSearchResult();
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Initializes a cancel points response
        /// </summary>
        /// <returns></returns>
        private CancelPointsSearchResult InitializeCancelPointsResponse()
        {
            CancelPointsSearchResult result = null;

            try
            {
                result = new CancelPointsSearchResult();
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public IssuePointsSearchResult IssuePoints(ImplementationDataObject data)
        {
            // Returns null instead of a result object, so callers must handle a null result for
            // issue requests.
            return null;
        }

        /// <summary>
        /// Initializes a point balance response
        /// </summary>
        /// <returns></returns>
        private PointBalanceSearchResult InitializePointBalanceResponse()
        {
            PointBalanceSearchResult result = null;

            try
            {
                result = new PointBalanceSearchResult();
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Validate request for redeem points
        /// </summary>
        /// <returns></returns>
        private ServiceStatus ValidateRedeemPointsRequest()
        {
            ServiceStatus result = null;

            try
            {
                // This parameterless overload always returns the SUCCESS status. It is separate
                // from the validating overload that takes redemption options.
                result = PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Initializes a redeem points response
        /// </summary>
        /// <returns></returns>
        private RedeemPointsSearchResult InitializeRedeemPointsResponse()
        {
            RedeemPointsSearchResult result = null;

            try
            {
                result = new RedeemPointsSearchResult();
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Validate request for return points
        /// </summary>
        /// <returns></returns>
        private ServiceStatus ValidateReturnPointsRequest()
        {
            ServiceStatus result = null;

            try
            {
                // Always returns the SUCCESS status, independent of the validating overload that
                // takes return options.
                result = PopulateStatus(ErrorFields.SUCCESS, null, true);
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Initializes a return points response
        /// </summary>
        /// <returns></returns>
        private ReturnPointsSearchResult InitializeReturnPointsResponse()
        {
            ReturnPointsSearchResult result = null;

            try
            {
                result = new ReturnPointsSearchResult();
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ReversePointsSearchResult ReversePoints(ImplementationDataObject data)
        {
            // Returns null, so reversal requests get no result object and no status.
            return null;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TransactionSearchResult TransactionHistory(ImplementationDataObject data)
        {
            // Returns null; no transaction history is fetched from the remote service.
            return null;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public HoldPointsSearchResult HoldPoints(ImplementationDataObject data)
        {
            // Returns null; holds are not sent to the remote service.
            return null;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data)
        {
            // Returns null; no status check is made against the remote service.
            return null;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public AccountBalancesSearchResult AccountBalances(ImplementationDataObject data)
        {
            // Returns null; for balances, callers use PointBalance, which reads the POINTS
            // currency.
            return null;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TransactionExtendedSearchResult TransactionHistoryExtended(ImplementationDataObject data)
        {
            // Returns null, as the basic transaction history does.
            return null;
        }

        /// <summary>
        /// Method does nothing and returns no data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(ImplementationDataObject data)
        {
            // Returns null; no balances by description are produced.
            return null;
        }

        /// <summary>
        /// The typed overloads of these operations also return null, matching their
        /// ImplementationDataObject counterparts.
        /// </summary>
        public ReversePointsSearchResult ReversePoints(ReversePointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public IssuePointsSearchResult IssuePoints(IssuePointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public TransactionSearchResult TransactionHistory(TransactionSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public HoldPointsSearchResult HoldPoints(HoldPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public ServiceStausSearchResult ServiceStatusCheck(ServiceStatusCheckSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public AccountBalancesSearchResult AccountBalances(ParticipantIdentity participantIdentity, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public TransactionExtendedSearchResult TransactionHistoryExtended(TransactionExtendedSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        public AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(AccountBalancesByDescriptionSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            return null;
        }

        #endregion
    }
}
