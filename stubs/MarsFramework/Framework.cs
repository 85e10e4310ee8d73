// Stand-in for the host framework that loads the points-bank plug-in. The real framework is its
// maker's and is not served; this holds only the types and members that src/ uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.Performance.Interfaces;
using Maritz.MMS.Entities.PointsBank;

namespace MarsFramework
{
    public static class EventCommandParameters
    {
        public enum Modes { QBegin, QEnd, Request, Error }
    }
}

namespace MarsFramework.Entities
{
    public class ApplicationData
    {
    }

    /// <summary>What the host hands to each job: the job's input, the application and the caller's event.</summary>
    public class ImplementationDataObject
    {
        public object MethodData { get; set; }
        public ApplicationData appData { get; set; }
        public IEvent iEvent { get; set; }
    }
}

namespace MarsFramework.Interfaces
{
    using MarsFramework.Entities;

    /// <summary>The points-bank jobs that the host calls on a loaded plug-in.</summary>
    public interface IPointsBankImpl : IDisposable
    {
        AccountInfoSearchResult AccountInfo(ImplementationDataObject data);
        PointBalanceSearchResult PointBalance(ImplementationDataObject data);
        DemographicsSearchResult Demographics(ImplementationDataObject data);
        RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data);
        CancelPointsSearchResult CancelPoints(ImplementationDataObject data);
        ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data);
    }
}

namespace MarsFramework.Configuration
{
    /// <summary>Statuses as "code|display message|status message".</summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "200|Success|Success";
        public const string FAIL = "400|The request failed|Failure";
        public const string TIMEOUT = "408|The request timed out|Timeout";
        public const string SUBSYTEM_EXCEPTION = "502|A subsystem failed|Error";
        public const string PROCESS_FAILURE = "500|{ExternalServiceCallName} call failed with error {ErrorCode}: {ErrorDescription}|Error";
    }
}

namespace MarsFramework.Cryptography
{
    /// <summary>Decrypts settings that were encrypted with this stand-in's key and IV (AES, CBC, PKCS7).</summary>
    public static class AESEncryptionDecryption
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("MarsFrameworkStandInKey-32-bytes");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("StandInIV-16byte");

        public static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            using (var reader = new StreamReader(new CryptoStream(new MemoryStream(cipherText), decryptor, CryptoStreamMode.Read)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

namespace MarsFramework.Helpers
{
    /// <summary>Writes each log entry and event as one line to standard error.</summary>
    public static class EventServiceHelper
    {
        private static readonly Dictionary<string, int> serviceIds = new Dictionary<string, int>();

        public static void MakeLogEntry(string title, IEvent iEvent, string applicationName, string message, EventCommandParameters.Modes mode)
        {
            Console.Error.WriteLine("{0:o} {1} [{2}] {3}: {4} {5}", DateTime.Now, mode, applicationName, iEvent?.TransactionID, title, message);
        }

        public static void MakeLogEntry(string title, IEvent iEvent, Exception exception, string applicationName, EventCommandParameters.Modes mode)
        {
            MakeLogEntry(title, iEvent, applicationName, exception.GetType().Name + ": " + exception.Message, mode);
        }

        public static void CreateEvent(MMSEvent mmsEvent)
        {
            Console.Error.WriteLine("{0:o} Event {1} {2} service {3} parent {4} [{5}] {6}", DateTime.Now, mmsEvent.EventID, mmsEvent.Mode,
                mmsEvent.ServiceID, mmsEvent.ParentEvent?.EventID, mmsEvent.ClientName, mmsEvent.TransactionID);
        }

        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            lock (serviceIds)
            {
                if (!serviceIds.TryGetValue(serviceCode, out int id))
                {
                    serviceIds[serviceCode] = id = serviceIds.Count + 1;
                }
                return id;
            }
        }
    }
}
