using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TalraRen.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Stores the chosen station's mount so the choice survives a restart.
        /// </summary>
        private const string CurrentRadioStationMountKey = "currentRadioStationMount_key";
        static readonly string CurrentRadioStationMountDefault = "PROGRAM1";
        /// <summary>
        /// The radio's show-info API and playlist socket; a run points them at another server.
        /// </summary>
        private const string RadioApiUrlKey = "radioApiUrl_key";
        static readonly string RadioApiUrlDefault = "https://radio.example/api/stream/";
        private const string RadioWebSocketUrlKey = "radioWebSocketUrl_key";
        static readonly string RadioWebSocketUrlDefault = "ws://radio.example:8080/ws/";
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Falls back to PROGRAM1 when nothing has been saved yet. Setting a value writes it
        /// straight to platform storage.
        /// </summary>
        public static string CurrentRadioStationMount
        {
            get => AppSettings.GetValueOrDefault(CurrentRadioStationMountKey, CurrentRadioStationMountDefault);
            set => AppSettings.AddOrUpdateValue(CurrentRadioStationMountKey, value);
        }

        public static string RadioApiUrl
        {
            get => AppSettings.GetValueOrDefault(RadioApiUrlKey, RadioApiUrlDefault);
            set => AppSettings.AddOrUpdateValue(RadioApiUrlKey, value);
        }

        public static string RadioWebSocketUrl
        {
            get => AppSettings.GetValueOrDefault(RadioWebSocketUrlKey, RadioWebSocketUrlDefault);
            set => AppSettings.AddOrUpdateValue(RadioWebSocketUrlKey, value);
        }
    }
}
