using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Plugin.Permissions;
using TripUpload.Databases.Models;
using TripUpload.Helpers;
using TripUpload.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TripUpload.Tests
{
    // The app as the host starts it, with a data folder of the tests' own and the server stand-in on a free port.
    public static class TestApp
    {
        /// <summary>
        /// One journal ID shared by the server's data file and Seed, so catches uploaded for a
        /// seeded journal are known to the server.
        /// </summary>
        public static readonly Guid JournalID = Guid.NewGuid();
        /// <summary>
        /// Unique per run, so the database and exports of one run never mix with another's.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "TripUploadTests-" + Guid.NewGuid().ToString("N"));
        public static readonly string UpdateFolder = Path.Combine(Folder, "updates-server");
        public static readonly string ServerUrl;
        public static readonly string ConnectionUrl;
        public static readonly TripCatchServer.TripCatchServer Server;

        static TestApp()
        {
            Directory.CreateDirectory(Folder);
            // On Unix, .NET maps LocalApplicationData to XDG_DATA_HOME, so App.Database creates
            // its file inside Folder. This must happen before the database is first touched.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            // Port 0 asks the OS for any free port. The listener is stopped again so that the
            // server can take the port.
            var tlPort = new TcpListener(IPAddress.Loopback, 0);
            tlPort.Start();
            int intPort = ((IPEndPoint)tlPort.LocalEndpoint).Port;
            tlPort.Stop();
            // The server dispatches on the last path segment only, so the "/api/" prefix just
            // mirrors a real base URL. The root answers "OK" and serves as the connection check.
            ServerUrl = "http://127.0.0.1:" + intPort + "/api/";
            ConnectionUrl = "http://127.0.0.1:" + intPort + "/";
            string strDataFile = Path.Combine(Folder, "server-data.json");
            // Same vehicles and products as Seed. The one journal belongs to vehicle 1 and departs
            // today.
            File.WriteAllText(strDataFile, @"{
  ""Vehicles"": [ { ""VehicleID"": 1, ""CarPlate"": ""AB-1"" }, { ""VehicleID"": 2, ""CarPlate"": ""CD-2"" } ],
  ""Products"": [ { ""ProductDescription"": ""Squid"", ""VehicleID"": 1 }, { ""ProductDescription"": ""Bugs"", ""VehicleID"": 1 },
                  { ""ProductDescription"": ""Scallops"", ""VehicleID"": 2 } ],
  ""TripJournals"": [ { ""TripJournalID"": """ + JournalID + @""", ""VesselID"": 1, ""TripJournalDeparture"": """ + DateTime.Today.ToString("s") + @""" } ]
}");
            // Its key matches the one Reset gives the app. Updates are served from UpdateFolder.
            Server = new TripCatchServer.TripCatchServer(intPort, "test-key", strDataFile, UpdateFolder);
            Server.Start();
            // Points the app's update checks at the server's /AndroidUpdate/ route.
            Environment.SetEnvironmentVariable("TRIPUPLOAD_UPDATE_URL", ConnectionUrl + "AndroidUpdate/");
        }

        // Empties the local database and points the app at the server, online, with no vessel selected.
        public static void Reset()
        {
            // Each removal is waited on, so the tables are empty before the test starts.
            App.Database.RemoveAllProducts().Wait();
            App.Database.RemoveAllVehicles().Wait();
            App.Database.RemoveAllTripJournals().Wait();
            App.Database.RemoveAllTripCatchs().Wait();
            AppSettings.WebServiceUrl = ServerUrl;
            AppSettings.WebServiceApiKey = "test-key";
            AppSettings.VesselID = -1;
            AppSettings.TripJournalID = Guid.Empty;
            // Storage permission requests succeed unless a test denies them.
            CrossPermissions.Current.DenyRequests = false;
            Online(true);
        }

        public static void Online(bool blnOnline)
        {
            // Port 1 on loopback is used as an address where nothing answers, so the app sees
            // itself as offline.
            Environment.SetEnvironmentVariable("TRIPUPLOAD_CONNECTION_CHECK_URL", blnOnline ? ConnectionUrl : "http://127.0.0.1:1/");
        }

        // Vessels AB-1 (products Squid, Bugs) and CD-2 (Scallops); a journal for AB-1 that departed on the given day.
        public static void Seed(DateTime dtDeparture, bool blnSelected, DateTime dtUploaded = default)
        {
            App.Database.InsertVehicle(new Vehicle { VehicleID = 1, CarPlate = "AB-1" }).Wait();
            App.Database.InsertVehicle(new Vehicle { VehicleID = 2, CarPlate = "CD-2" }).Wait();
            App.Database.InsertProduct(new Product { ProductDescription = "Squid", VehicleID = 1 }).Wait();
            App.Database.InsertProduct(new Product { ProductDescription = "Bugs", VehicleID = 1 }).Wait();
            App.Database.InsertProduct(new Product { ProductDescription = "Scallops", VehicleID = 2 }).Wait();
            App.Database.InsertTripJournal(new TripJournal
            {
                TripJournalID = JournalID,
                VesselID = 1,
                TripJournalDeparture = dtDeparture,
                TripJournalUploaded = dtUploaded
            }).Wait();
            if (blnSelected)
            {
                AppSettings.VesselID = 1;
                AppSettings.TripJournalID = JournalID;
            }
        }

        // Starts the app through the host and types the script's lines; returns all that the host printed.
        public static string Run(string strScript, out Host.Host objHost)
        {
            var swOutput = new StringWriter();
            objHost = new Host.Host(new StringReader(strScript), swOutput);
            objHost.Run();
            return swOutput.ToString();
        }

        public static string Run(string strScript) => Run(strScript, out _);
    }
}
