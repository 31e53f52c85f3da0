/*
 * Persists the web service address, its API key and the chosen vessel and trip journal through the
 * cross-platform settings store. Each value is read with a fallback default and written back under
 * the same key string.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json;

namespace TripUpload.Helpers
{
  public static class AppSettings
    {
        /// <summary>
        /// Resolved on every access rather than cached, so each get or set goes straight to the
        /// platform store.
        /// </summary>
        static ISettings Settings => CrossSettings.Current;

        public static string WebServiceUrl
        {
            get => Settings.GetValueOrDefault("WebServiceUrl", "");
            set => Settings.AddOrUpdateValue("WebServiceUrl", value);
        }

        public static string WebServiceApiKey
        {
            get => Settings.GetValueOrDefault("WebServiceApiKey", "");
            set => Settings.AddOrUpdateValue("WebServiceApiKey", value);
        }

        public static int VesselID
        {
            // -1 is returned until a vessel is stored, and SettingsPageModel.ResetVessel writes -1
            // back to mean no selection.
            get => Settings.GetValueOrDefault("VesselID", -1);
            set => Settings.AddOrUpdateValue("VesselID", value);
        }

        public static Guid TripJournalID
        {
            // Guid.Empty plays the same role for the trip journal as -1 does for VesselID.
            get => Settings.GetValueOrDefault("TripJournalID", Guid.Empty);
            set => Settings.AddOrUpdateValue("TripJournalID", value);
        }
    }
}
