namespace DorneRen.Properties {
    
    
    /// <summary>
    ///   The settings of the Word add-in. The application settings are the defaults of the
    ///   portal's add-in settings, which are loaded into them when a portal is chosen
    ///   (BelreLor.Utils.LoadAddInSettings); the user setting WordUpdateOccured is true until the
    ///   first start of a new version has upgraded the user settings.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   How administrations are chosen: None, Single, SingleExclusive or Multiple.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string MultiAdministration {
            get {
                return ((string)(this["MultiAdministration"]));
            }
        }
        
        /// <summary>
        ///   Whether the ribbon offers the management of meeting dossiers.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowMeetingDossierManagement {
            get {
                return ((bool)(this["AllowMeetingDossierManagement"]));
            }
        }
        
        /// <summary>
        ///   The culture of the ribbon's texts.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("nl-NL")]
        public string UsedCulture {
            get {
                return ((string)(this["UsedCulture"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WordUpdateOccured {
            get {
                return ((bool)(this["WordUpdateOccured"]));
            }
            set {
                this["WordUpdateOccured"] = value;
            }
        }
    }
}
