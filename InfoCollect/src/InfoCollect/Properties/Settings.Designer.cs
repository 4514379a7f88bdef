namespace InfoCollect.Properties {
    using System.Runtime.CompilerServices;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance;
        
        public static Settings Default {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("111111")]
        public string Password {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ((string)(this["Password"]));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this["Password"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUpload {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ((bool)(this["IsUpload"]));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this["IsUpload"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsIndividualMode {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ((bool)(this["IsIndividualMode"]));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this["IsIndividualMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("root")]
        public string Account {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ((string)(this["Account"]));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this["Account"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("22")]
        public int Port {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ((int)(this["Port"]));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this["Port"] = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Settings() {
            defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        }
    }
}
