namespace Welrero.CommunicationCentre.Foundation {
    /// <summary>
    ///   The settings of the Foundation, read from the applicationSettings section
    ///   Welrero.CommunicationCentre.Foundation.Settings of the configuration; a setting the
    ///   configuration does not name keeps its default value.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   The time in seconds a database command may run.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int CommandTimeout {
            get {
                return ((int)(this["CommandTimeout"]));
            }
        }
        
        /// <summary>
        ///   The site whose core web service the membership provider asks for users, when its configuration names none.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CoreServiceUrl {
            get {
                return ((string)(this["CoreServiceUrl"]));
            }
        }
        
        /// <summary>
        ///   The customer name written with each error report.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentCustomerName {
            get {
                return ((string)(this["CurrentCustomerName"]));
            }
        }
        
        /// <summary>
        ///   The address of the customer's logging service; empty sends no report there.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomerLoggingUrl {
            get {
                return ((string)(this["CustomerLoggingUrl"]));
            }
        }
        
        /// <summary>
        ///   Whether a session reports conflicting saves to a logging service.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ErrorLoggingEnabled {
            get {
                return ((bool)(this["ErrorLoggingEnabled"]));
            }
        }
        
        /// <summary>
        ///   Whether error reports go to WelreroLoggingUrl first.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogAtWelrero {
            get {
                return ((bool)(this["LogAtWelrero"]));
            }
        }
        
        /// <summary>
        ///   The hash algorithm that passwords are hashed with.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SHA1Managed")]
        public string MembershipCryptographer {
            get {
                return ((string)(this["MembershipCryptographer"]));
            }
        }
        
        /// <summary>
        ///   How the administration of the current user is chosen.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::Welrero.CommunicationCentre.MultiAdministrationType MultiAdministration {
            get {
                return ((global::Welrero.CommunicationCentre.MultiAdministrationType)(this["MultiAdministration"]));
            }
        }
        
        /// <summary>
        ///   Whether changes to business objects are written to the mutation log.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MutationLoggingEnabled {
            get {
                return ((bool)(this["MutationLoggingEnabled"]));
            }
        }
        
        /// <summary>
        ///   The address of the central logging service; empty sends no report there.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WelreroLoggingUrl {
            get {
                return ((string)(this["WelreroLoggingUrl"]));
            }
        }
        
        /// <summary>
        ///   The database of the role provider's tables when no connection string is named.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=(local);Initial Catalog=wccTestData_1_5;Integrated Security=True")]
        public string wccTestData_1_5ConnectionString {
            get {
                return ((string)(this["wccTestData_1_5ConnectionString"]));
            }
        }
    }
}
