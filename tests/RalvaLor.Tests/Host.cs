/*
 * Test helper that stands in for the host framework: it wraps each input in an
 * ImplementationDataObject with new event ids and runs one job on a new RalvaLorPointBankService,
 * disposing it afterwards. Builder methods make the participant and redemption inputs. The sign-in
 * helpers call the configured OAuth endpoint over HTTP: first for a one-time code, then to trade
 * that code for an id token. PointBalanceStatusWithSetting reruns a balance lookup in a separate
 * application domain whose config file has one setting changed. Log swaps Console.Error to capture
 * what was logged, and Logged pulls the JSON out of one captured line.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Maritz.MMS.Entities.Billing;
using Maritz.MMS.Entities.Core;
using Maritz.MMS.Entities.Participant;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.PointsBank;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The tests share the stand-in's members, and one captures the error writer.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalvaLor.Tests
{
    /// <summary>Joins the plug-in as the host framework does, and reaches the stand-in's sign-in step.</summary>
    internal static class Host
    {
        private static readonly NameValueCollection Settings = ConfigurationManager.AppSettings;

        /// <summary>
        /// Each call builds and disposes its own plug-in, so nothing carries from one job to the
        /// next through the instance. The job's return value passes straight through, and disposal
        /// happens even if the job throws.
        /// </summary>
        public static T Run<T>(Func<IPointsBankImpl, ImplementationDataObject, T> job, object input)
        {
            var data = new ImplementationDataObject
            {
                MethodData = input,
                appData = new ApplicationData(),
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "RalvaLor.Tests" }
            };
            using (IPointsBankImpl pointsBank = new RalvaLorPointBankService())
            {
                return job(pointsBank, data);
            }
        }

        public static ParticipantIdentity Member(string accountIdentifier) => new ParticipantIdentity { accountIdentifier = accountIdentifier };

        /// <summary>
        /// The balance goes through the plug-in's PointBalance job and is parsed from its string.
        /// If the result has no participant, or the balance is missing or not an integer, this
        /// throws instead of returning.
        /// </summary>
        public static long Balance(string member) => long.Parse(Run((p, d) => p.PointBalance(d), Member(member)).participant.pointBalance.pointBalance);

        /// <summary>
        /// Each call gives a new id, so a test's order and invoice id never repeat an earlier
        /// run's.
        /// </summary>
        public static string NewOrderId() => "T-" + Guid.NewGuid().ToString("N");

        /// <summary>Two items: 2 x (300 POINTS + 4.99 USD) and 1 x (600 POINTS + 50 points).</summary>
        public static RedeemPointsSearchOptions Redemption(string member, string orderId, long points)
        {
            // The same orderId serves as both the order id and the invoice id. The point amount is
            // whatever the caller passes and is not worked out from the items: the items come to 2
            // x 300 + 600 = 1200 POINTS, but the caller may pass any other amount.
            return new RedeemPointsSearchOptions
            {
                participantIdentity = Member(member),
                redemptionDetails = new RedemptionDetails
                {
                    orderInformation = new OrderInformation { currentOrderId = orderId },
                    redemptionInformation = new RedemptionInformation { pointAmount = points, invoiceId = orderId },
                    items = new Collection<Item> { Item("MUG-01", "Travel mug", "2", "POINTS", "300", "USD", "4.99"), Item("BAG-07", "Weekend bag", "1", "POINTS", "600", "points", "50") }
                }
            };
        }

        private static Item Item(string number, string description, string quantity, params string[] components)
        {
            var item = new Item
            {
                catalogInformation = new CatalogInformation { catalogItemNumber = number, catalogItemDescription = description },
                itemInformation = new ItemInformation { quantity = quantity },
                pricingInformation = new PricingInformation { billableComponents = new Collection<BillableComponent>() }
            };
            // Components are read as (type, value) pairs. For example, "POINTS", "300", "USD",
            // "4.99" gives two components. An odd count throws on the last components[i + 1].
            for (int i = 0; i < components.Length; i += 2)
            {
                item.pricingInformation.billableComponents.Add(new BillableComponent { componentValueType = components[i], componentValue = components[i + 1] });
            }
            return item;
        }

        /// <summary>The stand-in's sign-in step: a one-time code for the member.</summary>
        public static string SignInCode(string member)
        {
            using (var client = new WebClient())
            {
                // The relative path is resolved against OAuthEndpoint. If that endpoint does not
                // end in '/', its last segment is replaced, so ".../signin/token" becomes
                // ".../signin/authorize".
                return client.DownloadString(new Uri(new Uri(Settings["OAuthEndpoint"]), "authorize?member=" + member));
            }
        }

        public static string IdToken(string member, string clientId = null)
        {
            // The settings are joined as they stand, so each one must already be a whole
            // "name=value" pair. Only the code pair is built here, and a clientId argument must
            // likewise be given as "client_id=...".
            string form = string.Join("&", Settings["OAuthGrantType"], clientId ?? Settings["OAuthClientId"], "code=" + SignInCode(member), Settings["OAuthRedirectUri"]);
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = Settings["OAuthMediaType"];
                return (string)JObject.Parse(client.UploadString(Settings["OAuthEndpoint"], form))["id_token"];
            }
        }

        /// <summary>Point balance of the member, run in an application domain of its own whose config has one setting changed.</summary>
        public static ServiceStatus PointBalanceStatusWithSetting(string key, string value, string member)
        {
            // ConfigurationManager reads app settings once per application domain, so a changed
            // setting needs a new domain with its own copy of the config file. Single throws if
            // the key is missing or appears more than once.
            string config = Path.GetTempFileName();
            XDocument settings = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            settings.Descendants("add").Single(add => (string)add.Attribute("key") == key).SetAttributeValue("value", value);
            settings.Save(config);
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain(key, null, setup);
            try
            {
                // Both the member and the returned status cross the domain boundary only as
                // strings. The status comes back as JSON, so no plug-in type has to be passed
                // between domains.
                domain.SetData("member", member);
                // PointBalanceInThisDomain runs inside the new domain, where Run builds a plug-in
                // that reads the changed config.
                domain.DoCallBack(PointBalanceInThisDomain);
                return JsonConvert.DeserializeObject<ServiceStatus>((string)domain.GetData("status"));
            }
            finally
            {
                // The domain is unloaded before its temporary config file is deleted.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        private static void PointBalanceInThisDomain()
        {
            var result = Run((p, d) => p.PointBalance(d), Member((string)AppDomain.CurrentDomain.GetData("member")));
            AppDomain.CurrentDomain.SetData("status", JsonConvert.SerializeObject(result.status));
        }

        /// <summary>What the host framework logged while the action ran.</summary>
        public static string Log(Action action)
        {
            // The previous writer is put back even if the action throws. In that case the
            // exception goes on to the caller and the captured log is not returned.
            TextWriter old = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(old);
            }
            return log.ToString();
        }
    
        /// <summary>The JSON on the logged line that holds the text.</summary>
        public static JObject Logged(string log, string text)
        {
            // Exactly one line must contain the text, or Single throws. The JSON is taken from the
            // first '{' to the end of that line, so nothing before the JSON on that line may
            // contain a '{'.
            string line = log.Split('\n').Single(l => l.Contains(text));
            return JObject.Parse(line.Substring(line.IndexOf('{')));
        }
    }
}
