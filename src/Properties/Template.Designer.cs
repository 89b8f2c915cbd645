namespace RalmeTec.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the template management strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Template {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Template() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RalmeTec.Properties.Template", typeof(Template).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string save_template_content_p1 {
            get {
                return ResourceManager.GetString("save_template_content_p1", resourceCulture);
            }
        }

        public static string save_template_content_p2 {
            get {
                return ResourceManager.GetString("save_template_content_p2", resourceCulture);
            }
        }

        public static string save_template_title {
            get {
                return ResourceManager.GetString("save_template_title", resourceCulture);
            }
        }

        public static string step_command {
            get {
                return ResourceManager.GetString("step_command", resourceCulture);
            }
        }

        public static string step_details {
            get {
                return ResourceManager.GetString("step_details", resourceCulture);
            }
        }

        public static string step_discard {
            get {
                return ResourceManager.GetString("step_discard", resourceCulture);
            }
        }

        public static string step_expected_data {
            get {
                return ResourceManager.GetString("step_expected_data", resourceCulture);
            }
        }

        public static string step_key {
            get {
                return ResourceManager.GetString("step_key", resourceCulture);
            }
        }

        public static string step_key_name {
            get {
                return ResourceManager.GetString("step_key_name", resourceCulture);
            }
        }

        public static string step_show_message_only {
            get {
                return ResourceManager.GetString("step_show_message_only", resourceCulture);
            }
        }

        public static string step_skip_for_hku {
            get {
                return ResourceManager.GetString("step_skip_for_hku", resourceCulture);
            }
        }

        public static string step_status {
            get {
                return ResourceManager.GetString("step_status", resourceCulture);
            }
        }

        public static string step_task_name {
            get {
                return ResourceManager.GetString("step_task_name", resourceCulture);
            }
        }

        public static string step_type {
            get {
                return ResourceManager.GetString("step_type", resourceCulture);
            }
        }

        public static string step_value {
            get {
                return ResourceManager.GetString("step_value", resourceCulture);
            }
        }
    }
}
