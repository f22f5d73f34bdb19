namespace cyreVex.ServerDataAddIn.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Do you want to connect Server data to the diagram?")]
        public string MessageConnecttotheDatabase {
            get {
                return ((string)(this["MessageConnecttotheDatabase"]));
            }
            set {
                this["MessageConnecttotheDatabase"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public string DefaultNodeID {
            get {
                return ((string)(this["DefaultNodeID"]));
            }
            set {
                this["DefaultNodeID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("View")]
        public string MenuCaptionView {
            get {
                return ((string)(this["MenuCaptionView"]));
            }
            set {
                this["MenuCaptionView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoLink data")]
        public string MenuCaptionServerDataConnect {
            get {
                return ((string)(this["MenuCaptionServerDataConnect"]));
            }
            set {
                this["MenuCaptionServerDataConnect"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Select Data...")]
        public string MenuCaptionSetFilter {
            get {
                return ((string)(this["MenuCaptionSetFilter"]));
            }
            set {
                this["MenuCaptionSetFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Change ServerFilter")]
        public string MenuCaptionChangeFilter {
            get {
                return ((string)(this["MenuCaptionChangeFilter"]));
            }
            set {
                this["MenuCaptionChangeFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Refresh Data")]
        public string MenuCaptionDataRefresh {
            get {
                return ((string)(this["MenuCaptionDataRefresh"]));
            }
            set {
                this["MenuCaptionDataRefresh"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Generate Diagram")]
        public string MenuCaptionGenerateDiagram {
            get {
                return ((string)(this["MenuCaptionGenerateDiagram"]));
            }
            set {
                this["MenuCaptionGenerateDiagram"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please select the filter before connecting to servers")]
        public string SelectFilter {
            get {
                return ((string)(this["SelectFilter"]));
            }
            set {
                this["SelectFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("There are no server filters exists with this diagram")]
        public string NoFilterAvailable {
            get {
                return ((string)(this["NoFilterAvailable"]));
            }
            set {
                this["NoFilterAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please create a new visio diagram before getting server data")]
        public string CreateNewDiagram {
            get {
                return ((string)(this["CreateNewDiagram"]));
            }
            set {
                this["CreateNewDiagram"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Server filter criteria is now set for the diagram")]
        public string ServerFilterSet {
            get {
                return ((string)(this["ServerFilterSet"]));
            }
            set {
                this["ServerFilterSet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ErrorLog")]
        public string ApplicationLogFilePath {
            get {
                return ((string)(this["ApplicationLogFilePath"]));
            }
            set {
                this["ApplicationLogFilePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int TimerIntervalInSeconds {
            get {
                return ((int)(this["TimerIntervalInSeconds"]));
            }
            set {
                this["TimerIntervalInSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("System &Center")]
        public string MenuCaptionServerData {
            get {
                return ((string)(this["MenuCaptionServerData"]));
            }
            set {
                this["MenuCaptionServerData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Options...")]
        public string MenuCaptionSettings {
            get {
                return ((string)(this["MenuCaptionSettings"]));
            }
            set {
                this["MenuCaptionSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please enter valid values!")]
        public string NullError {
            get {
                return ((string)(this["NullError"]));
            }
            set {
                this["NullError"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ErrorLog")]
        public string LogFileDir {
            get {
                return ((string)(this["LogFileDir"]));
            }
            set {
                this["LogFileDir"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsFileLogRequired {
            get {
                return ((bool)(this["IsFileLogRequired"]));
            }
            set {
                this["IsFileLogRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEventLogRequired {
            get {
                return ((bool)(this["IsEventLogRequired"]));
            }
            set {
                this["IsEventLogRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("The Server Type already Exists!")]
        public string ErrorMessage {
            get {
                return ((string)(this["ErrorMessage"]));
            }
            set {
                this["ErrorMessage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Configure...")]
        public string MenuCaptionConfigure {
            get {
                return ((string)(this["MenuCaptionConfigure"]));
            }
            set {
                this["MenuCaptionConfigure"] = value;
            }
        }
    }
}
