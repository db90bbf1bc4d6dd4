using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace CPMV.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string vol_mode
        {
            get { return (string)this["vol_mode"]; }
            set { this["vol_mode"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string vol_height
        {
            get { return (string)this["vol_height"]; }
            set { this["vol_height"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string vol_width
        {
            get { return (string)this["vol_width"]; }
            set { this["vol_width"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string vol_level
        {
            get { return (string)this["vol_level"]; }
            set { this["vol_level"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string vol_direction
        {
            get { return (string)this["vol_direction"]; }
            set { this["vol_direction"] = value; }
        }
    }
}
