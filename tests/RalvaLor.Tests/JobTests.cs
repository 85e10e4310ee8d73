/*
 * Runs each job of the plug-in end to end and checks what it returns. Each test builds request
 * options through Host, runs one job with Host.Run, and compares the returned status and entity
 * fields with the member data the service holds. The redeem, cancel and return tests read
 * Host.Balance before and after the run to check how many points moved. They also wrap the run in
 * Host.Log so that Host.Logged can pull out the JSON written under a given caption. Cancel and
 * return first redeem under a fresh order id, so each of them depends on that redemption
 * succeeding.
 */
using System.Configuration;
using System.Linq;
using Maritz.MMS.Entities;
using Maritz.MMS.Entities.Participant;
using Maritz.MMS.Entities.PointsBank;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalvaLor.Tests
{
    /// <summary>One test a job, against the running stand-in service.</summary>
    public class JobTests
    {
        [Fact]
        public void AccountInfo_ReportsTheMember()
        {
            // Member 800010002 must come back unchanged as the account identifier, with its
            // segment, balance and contact details mapped from the service record.
            var result = Host.Run((p, d) => p.AccountInfo(d), Host.Member("800010002"));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal("800010002", result.participant.participantIdentity.accountIdentifier);
            // Parameters are compared in order as name=value pairs, so the sub-segment must follow
            // the segment.
            Assert.Equal(new[] { "ProductSegment=WYNCANADA", "ProductSubSegment=Gold" },
                result.participant.participantIdentity.accountParms.Select(a => a.parmName + "=" + a.parmValue));
            Assert.Equal("12500", result.participant.pointBalance.pointBalance);
            ParticipantDemographics contact = result.participant.contactInformation.contactInformation;
            Assert.Equal("Luc Tremblay", contact.contactName.firstName + " " + contact.contactName.lastName);
            Assert.Equal("luc.tremblay@example.com", contact.emailAddress);
            Address address = Assert.Single(contact.addresses);
            Assert.Equal("400 Rue Sainte-Catherine|Montreal|QC|H3B 1A7|CA",
                string.Join("|", address.addressLine1, address.city, address.stateProvince, address.postalCode, address.countryCode));
            ContactNumber work = Assert.Single(contact.contactNumbers);
            Assert.Equal("514-555-0142", work.phoneNumber);
            // This member has one number, and it must come back typed as cellular; RuleTests
            // covers a member with two numbers.
            Assert.Equal(PhoneType.CellularTelephone, work.phoneType);
        }

        [Fact]
        public void PointBalance_ReportsThePointsCurrency()
        {
            var result = Host.Run((p, d) => p.PointBalance(d), Host.Member("800010003"));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal("800010003", result.participant.participantIdentity.accountIdentifier);
            Assert.Equal("3000", result.participant.pointBalance.pointBalance);
        }

        [Fact]
        public void Demographics_ReportsContactAndFirstPhone()
        {
            var result = Host.Run((p, d) => p.Demographics(d), Host.Member("10001"));

            Assert.Equal(200, result.status.StatusCode);
            // The expected balance is read live rather than fixed, because the redeem, cancel and
            // return tests change this member's points.
            Assert.Equal(Host.Balance("10001").ToString(), result.participant.pointBalance.pointBalance);
            ParticipantDemographics contact = result.participant.contactInformation.contactInformation;
            Assert.Equal("Dana Whitfield", contact.contactName.firstName + " " + contact.contactName.lastName);
            Assert.Equal("dana.whitfield@example.com", contact.emailAddress);
            Assert.Equal("Springfield", Assert.Single(contact.addresses).city);
            Assert.Equal("217-555-0101", Assert.Single(contact.contactNumbers).phoneNumber);
        }

        [Fact]
        public void Redeem_SendsLineItemsAndTakesThePoints()
        {
            long before = Host.Balance("10001");
            RedeemPointsSearchResult result = null;

            // Log returns the captured text, so the result is assigned inside the lambda; the
            // capture holds both the logged request and the logged response checked below.
            string log = Host.Log(() => result = Host.Run((p, d) => p.RedeemPoints(d), Host.Redemption("10001", Host.NewOrderId(), 1250)));

            Assert.Equal(200, result.status.StatusCode);
            // The transaction reference code must equal memberRedemptionId from the logged redeem
            // response.
            Assert.Equal((string)Host.Logged(log, "Received redeem Response")["memberRedemptionId"], result.transactionInformation.transactionReferenceCode);
            // The full provided amount is taken: a balance of B before becomes B - 1250 after.
            Assert.Equal(before - 1250, Host.Balance("10001"));
            JObject request = Host.Logged(log, "Sending redeem Request");
            // The line-item amounts 600 and 650 add up to the 1250 providedAmount checked next.
            Assert.Equal(new[] { "MUG-01 2 600", "BAG-07 1 650" },
                request["lineItems"].Select(li => li["itemCode"] + " " + (float)li["quantity"] + " " + (float)li["amount"]));
            Assert.Equal(1250, (long)request["providedAmount"]);
        }

        [Fact]
        public void Cancel_GivesThePointsBack()
        {
            long before = Host.Balance("10001");
            string orderId = Host.NewOrderId();
            // This redemption's result is not checked, so if it fails the test shows only a wrong
            // cancel status or a wrong final balance.
            Host.Run((p, d) => p.RedeemPoints(d), Host.Redemption("10001", orderId, 1000));
            var cancel = new CancelPointsSearchOptions
            {
                participantIdentity = Host.Member("10001"),
                cancelDetails = new CancelDetails { cancelInformation = new CancelInformation { invoiceId = orderId } }
            };

            CancelPointsSearchResult result = null;

            string log = Host.Log(() => result = Host.Run((p, d) => p.CancelPoints(d), cancel));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal((string)Host.Logged(log, "Received cancel Response")["transactionId"], result.transactionInformation.transactionReferenceCode);
            // A full cancel restores the balance read before the 1000-point redemption.
            Assert.Equal(before, Host.Balance("10001"));
        }

        [Fact]
        public void Return_GivesThePointAmountBackThroughCancel()
        {
            long before = Host.Balance("10001");
            string orderId = Host.NewOrderId();
            Host.Run((p, d) => p.RedeemPoints(d), Host.Redemption("10001", orderId, 1000));
            var returned = new ReturnPointsSearchOptions
            {
                participantIdentity = Host.Member("10001"),
                returnDetails = new ReturnDetails { returnInformation = new ReturnInformation { invoiceId = orderId, pointAmount = 400 } }
            };

            ReturnPointsSearchResult result = null;

            string log = Host.Log(() => result = Host.Run((p, d) => p.ReturnPoints(d), returned));

            Assert.Equal(200, result.status.StatusCode);
            // The return is logged under the cancel captions, so it goes out through the same call
            // as a cancellation.
            Assert.Equal((string)Host.Logged(log, "Received cancel Response")["transactionId"], result.transactionInformation.transactionReferenceCode);
            // Worked example: from B, redeeming 1000 leaves B - 1000, and returning 400 leaves B -
            // 600.
            Assert.Equal(before - 600, Host.Balance("10001"));
        }

        [Fact]
        public void SignedInMember_CodePairResolvesToTheMemberNumber()
        {
            // The identifier is a code=...::code_verifier=... pair instead of a member number; the
            // sign-in code for 10002 must resolve to account 800010002.
            var result = Host.Run((p, d) => p.AccountInfo(d), Host.Member("code=" + Host.SignInCode("10002") + "::code_verifier=verifier"));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal("800010002", result.participant.participantIdentity.accountIdentifier);
            Assert.Equal("Luc", result.participant.contactInformation.contactInformation.contactName.firstName);
        }

        [Fact]
        public void SignedInMember_MarkedIdTokenResolvesToTheMemberNumber()
        {
            // The identifier is the configured TokenTextToReplace prefix followed by an ID token
            // for 10003, and the job must report 800010003 with its 3000 balance.
            var result = Host.Run((p, d) => p.PointBalance(d), Host.Member(ConfigurationManager.AppSettings["TokenTextToReplace"] + Host.IdToken("10003")));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal("800010003", result.participant.participantIdentity.accountIdentifier);
            Assert.Equal("3000", result.participant.pointBalance.pointBalance);
        }
    }
}
