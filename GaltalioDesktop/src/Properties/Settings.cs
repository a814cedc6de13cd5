using System.Configuration;

namespace Galtalio.Desktop.Data.Properties
{
    /// <summary>
    /// Settings of the data managers, read from the config file's connection strings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("data source=trainingsite.sqlite")]
        public string SqliteTrainingSite
        {
            get { return (string)this["SqliteTrainingSite"]; }
        }
    }
}
