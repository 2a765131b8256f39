namespace NorriNex.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nominatim.openstreetmap.org")]
        public string NominatimBaseUrl => (string)this["NominatimBaseUrl"];

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://overpass-api.de/api/interpreter")]
        public string OverpassApiUrl => (string)this["OverpassApiUrl"];

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://tile.openstreetmap.org")]
        public string TileServerBaseUrl => (string)this["TileServerBaseUrl"];
    }
}
