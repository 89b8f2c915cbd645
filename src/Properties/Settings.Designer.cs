namespace RalmeTec.Properties {
    /// <summary>
    ///   The user's settings, kept in user.config.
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
        ///   The template repository folder chosen by the user; empty means the default folder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string template_repos {
            get {
                return ((string)(this["template_repos"]));
            }
            set {
                this["template_repos"] = value;
            }
        }

        /// <summary>
        ///   The public template repository used when config.txt names none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://templates.example/repository/")]
        public string public_template_repository {
            get {
                return ((string)(this["public_template_repository"]));
            }
            set {
                this["public_template_repository"] = value;
            }
        }
        
        /// <summary>
        ///   The address whose text names the latest version of the program.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://templates.example/version")]
        public string version_url {
            get {
                return ((string)(this["version_url"]));
            }
            set {
                this["version_url"] = value;
            }
        }
    }
}
