/*
 * Checks the validation rules, mapping branches and failure paths that the jobs rely on. Most
 * theory rows start from valid options built by Host and break or omit exactly one field. Each
 * such row then asserts a single exact detailed message together with an Error status. Other tests
 * cover error bodies from the service, members whose lists are empty, failures forced by
 * overriding one setting, and ID tokens the plug-in must refuse.
 */
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using Maritz.MMS.Entities.Billing;
using Maritz.MMS.Entities.Core;
using Maritz.MMS.Entities.PointsBank;
using Xunit;

namespace RalvaLor.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Theory]
        [InlineData("800010001", "ProductSegment=0", "217-555-0101 UnassignedTelephone, 217-555-0199 CellularTelephone")]
        [InlineData("800010003", "ProductSegment=WYNGLOBAL", null)]
        public void AccountInfo_SegmentAndPhonesFollowTheMember(string member, string parms, string phones)
        {
            // Member 800010001 gets segment 0 and two numbers, the first typed unassigned and the
            // second cellular; 800010003 has no numbers.
            var result = Host.Run((p, d) => p.AccountInfo(d), Host.Member(member));

            Assert.Equal(parms, string.Join(", ", result.participant.participantIdentity.accountParms.Select(a => a.parmName + "=" + a.parmValue)));
            var numbers = result.participant.contactInformation.contactInformation.contactNumbers;
            // A null list maps to a null expected string, which is how the second row asserts that
            // no numbers come back rather than an empty list.
            Assert.Equal(phones, numbers == null ? null : string.Join(", ", numbers.Select(n => n.phoneNumber + " " + n.phoneType)));
        }

        [Theory]
        [InlineData("accountIdentifier", "RequiredFieldName accountIdentifier is missing")]
        [InlineData("currentOrderId", "RequiredFieldName currentOrderId is missing")]
        [InlineData("pointAmount", "RequiredFieldName pointAmount is 0")]
        [InlineData("invoiceId", "RequiredFieldName invoiceId is missing")]
        [InlineData("items", "There are no items in redemptionDetails")]
        [InlineData("catalogItemDescription", "At least one item does not have catalogItemDescription")]
        [InlineData("catalogItemNumber", "At least one item does not have catalogItemNumber")]
        [InlineData("quantity", "Item Travel mug has invalid float value for quantity.")]
        [InlineData("billableComponents", "Item Travel mug does not contain componentValueType POINTS.")]
        public void Redeem_RefusesAnIncompleteRequest(string field, string message)
        {
            // Starts from a valid 1250-point redemption for member 10001 and breaks one field per
            // row, so each row must fail with only its own message.
            RedeemPointsSearchOptions options = Host.Redemption("10001", Host.NewOrderId(), 1250);
            RedemptionDetails details = options.redemptionDetails;
            // The first item is the one named "Travel mug" in the quantity and billable-component
            // messages.
            Item mug = details.items[0];
            switch (field)
            {
                // Rows use both empty strings and nulls, so the checks must treat either one as
                // missing.
                case "accountIdentifier": options.participantIdentity.accountIdentifier = ""; break;
                case "currentOrderId": details.orderInformation.currentOrderId = null; break;
                case "pointAmount": details.redemptionInformation.pointAmount = 0; break;
                case "invoiceId": details.redemptionInformation.invoiceId = ""; break;
                case "items": details.items.Clear(); break;
                case "catalogItemDescription": mug.catalogInformation.catalogItemDescription = ""; break;
                case "catalogItemNumber": mug.catalogInformation.catalogItemNumber = null; break;
                // Quantity is carried as text, and a value that does not parse as a float must be
                // refused.
                case "quantity": mug.itemInformation.quantity = "two"; break;
                // Keeps only the second billable component, which the expected message shows is
                // not of the POINTS value type.
                case "billableComponents": mug.pricingInformation.billableComponents = new Collection<BillableComponent> { mug.pricingInformation.billableComponents[1] }; break;
            }

            var result = Host.Run((p, d) => p.RedeemPoints(d), options);

            Assert.Equal(message, Assert.Single(result.status.DetailedMessage));
            Assert.Equal("Error", result.status.StatusMessage);
            // A failed validation leaves the transaction information unset.
            Assert.Null(result.transactionInformation);
        }

        [Theory]
        [InlineData("accountinfo", "accountIdentifier", "RequiredFieldName accountIdentifier is missing")]
        [InlineData("pointbalance", "accountIdentifier", "RequiredFieldName accountIdentifier is missing")]
        [InlineData("demographics", "accountIdentifier", "RequiredFieldName accountIdentifier is missing")]
        [InlineData("cancel", "accountIdentifier", "RequiredFieldName accountIdentifier is missing")]
        [InlineData("cancel", "invoiceId", "RequiredFieldName InvoiceId is missing")]
        [InlineData("return", "accountIdentifier", "RequiredFieldName accountIdentifier is missing")]
        [InlineData("return", "invoiceId", "RequiredFieldName invoiceId is missing")]
        public void Jobs_RefuseAMissingField(string job, string field, string message)
        {
            // In invoiceId rows a valid member is kept, so only the invoice check can fail; in
            // accountIdentifier rows the non-empty invoice lets only the member check fail.
            string member = field == "accountIdentifier" ? null : "10001";
            string invoiceId = field == "invoiceId" ? "" : "T-unused";
            ServiceStatus status = null;
            switch (job)
            {
                case "accountinfo": status = Host.Run((p, d) => p.AccountInfo(d), Host.Member(member)).status; break;
                case "pointbalance": status = Host.Run((p, d) => p.PointBalance(d), Host.Member(member)).status; break;
                case "demographics": status = Host.Run((p, d) => p.Demographics(d), Host.Member(member)).status; break;
                case "cancel":
                    status = Host.Run((p, d) => p.CancelPoints(d), new CancelPointsSearchOptions
                    {
                        participantIdentity = Host.Member(member),
                        cancelDetails = new CancelDetails { cancelInformation = new CancelInformation { invoiceId = invoiceId } }
                    }).status;
                    break;
                case "return":
                    status = Host.Run((p, d) => p.ReturnPoints(d), new ReturnPointsSearchOptions
                    {
                        participantIdentity = Host.Member(member),
                        returnDetails = new ReturnDetails { returnInformation = new ReturnInformation { invoiceId = invoiceId } }
                    }).status;
                    break;
            }

            // Assert.Single requires exactly one detailed message for each refused request.
            Assert.Equal(message, Assert.Single(status.DetailedMessage));
            Assert.Equal("Error", status.StatusMessage);
        }

        [Fact]
        public void ServiceErrorBody_BecomesTheDisplayMessage()
        {
            // Member 99999 is unknown to the service, and member 10002's balance cannot cover
            // 999999999 points; both calls come back as 400.
            var unknown = Host.Run((p, d) => p.AccountInfo(d), Host.Member("99999"));
            var overBalance = Host.Run((p, d) => p.RedeemPoints(d), Host.Redemption("10002", Host.NewOrderId(), 999999999));

            Assert.Equal(400, unknown.status.StatusCode);
            Assert.Null(unknown.participant);
            // The display message joins the error body's code, field name and message with "| "
            // separators, with no space after "Message:".
            Assert.Equal("Code: MEMBER_NOT_FOUND| Field name: memberIdentifier| Message:Member 99999 was not found", unknown.status.DisplayMessage);
            Assert.Equal(400, overBalance.status.StatusCode);
            Assert.Null(overBalance.transactionInformation);
            // Only the prefix is checked, since the message text for an over-balance redemption
            // comes from the service.
            Assert.StartsWith("Code: INSUFFICIENT_BALANCE| Field name: providedAmount| Message:", overBalance.status.DisplayMessage);
        }

        [Fact]
        public void MemberWithEmptyLists_IsReportedWithoutThem()
        {
            // Member 800010004 has empty lists; both jobs must still succeed and leave the
            // addresses and numbers null.
            var info = Host.Run((p, d) => p.AccountInfo(d), Host.Member("800010004"));
            var demographics = Host.Run((p, d) => p.Demographics(d), Host.Member("800010004"));

            Assert.Equal(200, info.status.StatusCode);
            // The segment parameter is still sent, with an empty value.
            Assert.Equal("ProductSegment=", string.Join(", ", info.participant.participantIdentity.accountParms.Select(a => a.parmName + "=" + a.parmValue)));
            Assert.Null(info.participant.contactInformation.contactInformation.addresses);
            Assert.Null(info.participant.contactInformation.contactInformation.emailAddress);
            Assert.Equal(200, demographics.status.StatusCode);
            Assert.Equal("Haddad", demographics.participant.contactInformation.contactInformation.contactName.lastName);
            Assert.Null(demographics.participant.contactInformation.contactInformation.addresses);
            Assert.Null(demographics.participant.contactInformation.contactInformation.contactNumbers);
        }

        [Theory]
        [InlineData("TokenUser", "someone-else", "Invalid value for 'client_id' parameter.")]
        [InlineData("GetMemberEndPoint", "http://localhost:1/members/", "")]
        public void FailedCall_EndsInAFailureStatusWithItsOwnMessage(string key, string value, string message)
        {
            // Runs the point-balance job with one setting overridden. A wrong TokenUser surfaces
            // the token service's error text as the display message. An unreachable member
            // endpoint gives 400 with an empty display message.
            ServiceStatus status = Host.PointBalanceStatusWithSetting(key, value, "10003");

            Assert.Equal(400, status.StatusCode);
            Assert.Equal(message, status.DisplayMessage);
        }

        [Theory]
        [InlineData("signature")]
        [InlineData("audience")]
        public void IdTokenNotForThePlugIn_EndsInProcessFailure(string fault)
        {
            // For the audience row the token is issued with client_id=member-app; for the
            // signature row a normal token is issued and then altered.
            string token = Host.IdToken("10003", fault == "audience" ? "client_id=member-app" : null);
            // Reversing the text after the final dot keeps the header and payload but breaks the
            // signature, so a.b.xyz becomes a.b.zyx.
            string presented = fault == "audience" ? token
                : token.Substring(0, token.LastIndexOf('.') + 1) + new string(token.Substring(token.LastIndexOf('.') + 1).Reverse().ToArray());

            var result = Host.Run((p, d) => p.AccountInfo(d), Host.Member(ConfigurationManager.AppSettings["TokenTextToReplace"] + presented));

            // Both faults end as 500 with one fixed processing-error detail and no participant,
            // unlike the 400 paths above.
            Assert.Equal(500, result.status.StatusCode);
            Assert.Equal("RalvaLor call failed with error 500: ProcessingError", Assert.Single(result.status.DetailedMessage));
            Assert.Null(result.participant);
        }
    }
}
