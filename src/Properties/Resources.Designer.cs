namespace RalmeTec.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the HTML report templates.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RalmeTec.Properties.Resources", typeof(Resources).Assembly);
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

        public static string report_tmpl {
            get {
                return ResourceManager.GetString("report_tmpl", resourceCulture);
            }
        }

        public static string reportTemplate_tmpl {
            get {
                return ResourceManager.GetString("reportTemplate_tmpl", resourceCulture);
            }
        }

        public static string reportOptimizationResult_tmpl {
            get {
                return ResourceManager.GetString("reportOptimizationResult_tmpl", resourceCulture);
            }
        }
    }
}
