namespace MelviRio.Properties {
    
    
    /// <summary>
    ///   The settings of the Outlook add-in. The portal's add-in settings are loaded into them when a
    ///   portal is chosen (BelreLor.Utils.LoadAddInSettings); OutlookUpdateOccured is true until the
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
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string MultiAdministration {
            get {
                return ((string)(this["MultiAdministration"]));
            }
            set {
                this["MultiAdministration"] = value;
            }
        }
        
        /// <summary>
        ///   Whether the ribbon shows the mail functions (save, send and save, attach).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Ribbon_ShowMailGroup {
            get {
                return ((bool)(this["Ribbon_ShowMailGroup"]));
            }
            set {
                this["Ribbon_ShowMailGroup"] = value;
            }
        }
        
        /// <summary>
        ///   Whether the ribbon shows the meeting functions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Ribbon_ShowMeetingGroup {
            get {
                return ((bool)(this["Ribbon_ShowMeetingGroup"]));
            }
            set {
                this["Ribbon_ShowMeetingGroup"] = value;
            }
        }
        
        /// <summary>
        ///   Whether the ribbon shows the invoice functions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Ribbon_ShowInvoiceGroup {
            get {
                return ((bool)(this["Ribbon_ShowInvoiceGroup"]));
            }
            set {
                this["Ribbon_ShowInvoiceGroup"] = value;
            }
        }
        
        /// <summary>
        ///   Whether the ribbon shows the distribution functions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Ribbon_ShowDistributionGroup {
            get {
                return ((bool)(this["Ribbon_ShowDistributionGroup"]));
            }
            set {
                this["Ribbon_ShowDistributionGroup"] = value;
            }
        }
        
        /// <summary>
        ///   Whether the ribbon shows the helpdesk functions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Ribbon_ShowHelpdeskGroup {
            get {
                return ((bool)(this["Ribbon_ShowHelpdeskGroup"]));
            }
            set {
                this["Ribbon_ShowHelpdeskGroup"] = value;
            }
        }
        
        /// <summary>
        ///   Whether dossier documents may be attached to a mail.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowSPDocumentsAsAttachments {
            get {
                return ((bool)(this["AllowSPDocumentsAsAttachments"]));
            }
            set {
                this["AllowSPDocumentsAsAttachments"] = value;
            }
        }
        
        /// <summary>
        ///   True until the first start of a new version has upgraded the user settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OutlookUpdateOccured {
            get {
                return ((bool)(this["OutlookUpdateOccured"]));
            }
            set {
                this["OutlookUpdateOccured"] = value;
            }
        }
    }
}
