// Stand-in for the company's web service and its update server, which can't be reached here: answers the calls of
// RestApi/TripCatchApi.cs from a data file and the update checks of Updating/UpdateManager.cs from an update folder,
// on 127.0.0.1. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace TripCatchServer
{
    public class TripCatchServer : IDisposable
    {
        readonly HttpListener m_hlListener = new HttpListener();
        readonly string m_strApiKey;
        readonly string m_strUpdateFolder;
        readonly JsonObject m_objData;
        readonly JsonObject m_objCatches;

        public TripCatchServer(int intPort, string strApiKey, string strDataFile, string strUpdateFolder)
        {
            m_strApiKey = strApiKey;
            m_strUpdateFolder = strUpdateFolder;
            m_objData = JsonNode.Parse(File.ReadAllText(strDataFile)).AsObject();
            foreach (var objJournal in m_objData["TripJournals"].AsArray())
            {
                // a journal without a departure date departs today
                objJournal["TripJournalDeparture"] ??= DateTime.Today.ToString("s");
            }
            CatchFile = Path.ChangeExtension(strDataFile, ".catches.json");
            m_objCatches = File.Exists(CatchFile) ? JsonNode.Parse(File.ReadAllText(CatchFile)).AsObject() : new JsonObject();
            m_hlListener.Prefixes.Add("http://127.0.0.1:" + intPort + "/");
        }

        // The uploaded trip catches, by TripCatchID.
        public string CatchFile { get; }

        public static void Main(string[] astrArgs)
        {
            if (astrArgs.Length < 4)
            {
                Console.WriteLine("Usage: TripCatchServer PORT API_KEY DATA_FILE UPDATE_FOLDER");
                return;
            }
            new TripCatchServer(int.Parse(astrArgs[0]), astrArgs[1], astrArgs[2], astrArgs[3]).Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + astrArgs[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_hlListener.Start();
            Task.Run(async () =>
            {
                while (m_hlListener.IsListening)
                {
                    HttpListenerContext ctxContext;
                    try
                    {
                        ctxContext = await m_hlListener.GetContextAsync();
                    }
                    catch (Exception) when (!m_hlListener.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Handle(ctxContext));
                }
            });
        }

        public void Dispose() => m_hlListener.Close();

        void Handle(HttpListenerContext ctxContext)
        {
            var (intStatus, abytBody) = Answer(ctxContext.Request);
            ctxContext.Response.StatusCode = intStatus;
            ctxContext.Response.ContentLength64 = abytBody.Length;
            ctxContext.Response.OutputStream.Write(abytBody, 0, abytBody.Length);
            ctxContext.Response.Close();
        }

        (int, byte[]) Answer(HttpListenerRequest hlrRequest)
        {
            string strPath = hlrRequest.Url.AbsolutePath;
            if (strPath == "/")
            {
                return Text(200, "OK");
            }
            if (strPath.StartsWith("/AndroidUpdate/", StringComparison.OrdinalIgnoreCase))
            {
                return AnswerUpdate(strPath.Substring("/AndroidUpdate/".Length), hlrRequest.QueryString["package"], hlrRequest.QueryString["version"]);
            }
            if (hlrRequest.Headers["ApiKey"] != m_strApiKey)
            {
                return Text(401, "Invalid API key");
            }
            switch (strPath.Split('/').Last())
            {
                case "Test":
                    return Text(200, "true");
                case "GetVehicles":
                    return Text(200, m_objData["Vehicles"].ToJsonString());
                case "GetProducts":
                    return Text(200, m_objData["Products"].ToJsonString());
                case "GetTripJournals":
                    return Text(200, m_objData["TripJournals"].ToJsonString());
                case "TripCatchBulkInsert" when hlrRequest.HttpMethod == "POST":
                    string strBody = new StreamReader(hlrRequest.InputStream, Encoding.UTF8).ReadToEnd();
                    return Text(200, new JsonObject { ["Error"] = InsertTripCatches(strBody) }.ToJsonString());
                default:
                    return Text(404, "Not found");
            }
        }

        // Stores each trip catch by its TripCatchID; answers an error text, or "" when all are stored.
        string InsertTripCatches(string strBody)
        {
            try
            {
                var lstCatches = JsonNode.Parse(strBody).AsArray();
                var setJournals = m_objData["TripJournals"].AsArray().Select(j => j["TripJournalID"].ToString().ToLowerInvariant()).ToHashSet();
                string strUnknown = lstCatches.Select(c => c["TripJournalID"].ToString()).FirstOrDefault(j => !setJournals.Contains(j.ToLowerInvariant()));
                if (strUnknown != null)
                {
                    return "Trip journal " + strUnknown + " is not known.";
                }
                lock (m_objCatches)
                {
                    foreach (var objCatch in lstCatches)
                    {
                        m_objCatches[objCatch["TripCatchID"].ToString()] = objCatch.DeepClone();
                    }
                    File.WriteAllText(CatchFile, m_objCatches.ToJsonString());
                }
                return "";
            }
            catch (Exception ex)
            {
                return "Unreadable trip catches: " + ex.Message;
            }
        }

        // Update packages are files named PACKAGE_VERSION.apk in the update folder.
        (int, byte[]) AnswerUpdate(string strEndpoint, string strPackage, string strVersion)
        {
            var lstPackages = (Directory.Exists(m_strUpdateFolder) ? Directory.GetFiles(m_strUpdateFolder, strPackage + "_*.apk") : new string[0])
                .Select(f => (File: f, Version: int.TryParse(Path.GetFileNameWithoutExtension(f).Substring(strPackage.Length + 1), out int v) ? v : -1))
                .OrderByDescending(p => p.Version).ToList();
            if (strEndpoint == "UpdateCheck.ashx")
            {
                return Text(200, lstPackages.Any(p => p.Version > int.Parse(strVersion ?? "0")) ? "1" : "0");
            }
            if (strEndpoint == "UpdateDownload.ashx" && lstPackages.Count > 0)
            {
                return (200, File.ReadAllBytes(lstPackages[0].File));
            }
            return Text(404, "Not found");
        }

        static (int, byte[]) Text(int intStatus, string strText) => (intStatus, Encoding.UTF8.GetBytes(strText));
    }
}
