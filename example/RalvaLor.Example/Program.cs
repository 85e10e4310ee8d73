// The start: does the host framework's part for one job of the points-bank plug-in, the way the
// host hands it in, and prints the job's result as JSON.
using System;
using System.IO;
using Maritz.MMS.Entities.Participant;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.PointsBank;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using RalvaLor;

namespace RalvaLor.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exactly two arguments are needed: the job name, then the path of a JSON file holding
            // that job's input. Any other count prints the usage line to standard error and exits
            // with code 2.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono RalvaLor.Example.exe accountinfo|pointbalance|demographics|redeem|cancel|return <input.json>");
                return 2;
            }

            string input = File.ReadAllText(args[1]);
            // The wrapper is built before the job is known, and MethodData is filled in by the
            // switch below. New GUIDs for the event and the transaction give each run its own ids
            // in the log lines.
            var data = new ImplementationDataObject
            {
                appData = new ApplicationData(),
                iEvent = new MMSEvent { EventID = Guid.NewGuid(), TransactionID = Guid.NewGuid(), ClientName = "RalvaLor.Example" }
            };

            // The using block disposes the plug-in after the result is printed, and also when a
            // job throws or the job name is unknown.
            using (IPointsBankImpl pointsBank = new RalvaLorPointBankService())
            {
                object result;
                // Each case reads the same file into the input type its job expects, so the JSON
                // must have that shape. Account info, point balance and demographics take a
                // ParticipantIdentity, while redeem, cancel and return each take their own
                // SearchOptions type.
                switch (args[0])
                {
                    case "accountinfo":
                        data.MethodData = JsonConvert.DeserializeObject<ParticipantIdentity>(input);
                        result = pointsBank.AccountInfo(data);
                        break;
                    case "pointbalance":
                        data.MethodData = JsonConvert.DeserializeObject<ParticipantIdentity>(input);
                        result = pointsBank.PointBalance(data);
                        break;
                    case "demographics":
                        data.MethodData = JsonConvert.DeserializeObject<ParticipantIdentity>(input);
                        result = pointsBank.Demographics(data);
                        break;
                    case "redeem":
                        data.MethodData = JsonConvert.DeserializeObject<RedeemPointsSearchOptions>(input);
                        result = pointsBank.RedeemPoints(data);
                        break;
                    case "cancel":
                        data.MethodData = JsonConvert.DeserializeObject<CancelPointsSearchOptions>(input);
                        result = pointsBank.CancelPoints(data);
                        break;
                    case "return":
                        data.MethodData = JsonConvert.DeserializeObject<ReturnPointsSearchOptions>(input);
                        result = pointsBank.ReturnPoints(data);
                        break;
                    default:
                        Console.Error.WriteLine("unknown job " + args[0]);
                        return 2;
                }
                // The result is printed and 0 is returned whatever its status holds, so a failed
                // job shows only in the printed status. Only an exception ends the run any other
                // way.
                Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
            }
            return 0;
        }
    }
}
