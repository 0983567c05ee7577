namespace GaltaRa.TrafficController.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_NAVIGATION_LNM_USE {
            get {
                return ((bool)(this["QUAVELIN_NAVIGATION_LNM_USE"]));
            }
            set {
                this["QUAVELIN_NAVIGATION_LNM_USE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QUAVELIN_NAVIGATION_LNM_PATH {
            get {
                return ((string)(this["QUAVELIN_NAVIGATION_LNM_PATH"]));
            }
            set {
                this["QUAVELIN_NAVIGATION_LNM_PATH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_NAVIGATION_UPDATEONSTARTUP {
            get {
                return ((bool)(this["QUAVELIN_NAVIGATION_UPDATEONSTARTUP"]));
            }
            set {
                this["QUAVELIN_NAVIGATION_UPDATEONSTARTUP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_NAVIGATION_IGNORECLOSEDAIRPORTS {
            get {
                return ((bool)(this["QUAVELIN_NAVIGATION_IGNORECLOSEDAIRPORTS"]));
            }
            set {
                this["QUAVELIN_NAVIGATION_IGNORECLOSEDAIRPORTS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QUAVELIN_APP_LASTSIM {
            get {
                return ((string)(this["QUAVELIN_APP_LASTSIM"]));
            }
            set {
                this["QUAVELIN_APP_LASTSIM"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int QUAVELIN_APP_USERID {
            get {
                return ((int)(this["QUAVELIN_APP_USERID"]));
            }
            set {
                this["QUAVELIN_APP_USERID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_AIGFPMANAGER_USE {
            get {
                return ((bool)(this["QUAVELIN_AIGFPMANAGER_USE"]));
            }
            set {
                this["QUAVELIN_AIGFPMANAGER_USE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_AIGFPMANAGER_AUTOINJECTION {
            get {
                return ((bool)(this["QUAVELIN_AIGFPMANAGER_AUTOINJECTION"]));
            }
            set {
                this["QUAVELIN_AIGFPMANAGER_AUTOINJECTION"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int QUAVELIN_AIGFPMANAGER_ACTIVITYLEVEL {
            get {
                return ((int)(this["QUAVELIN_AIGFPMANAGER_ACTIVITYLEVEL"]));
            }
            set {
                this["QUAVELIN_AIGFPMANAGER_ACTIVITYLEVEL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection QUAVELIN_AIGFPMANAGER_ALRAZO_DIRECTORIES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["QUAVELIN_AIGFPMANAGER_ALRAZO_DIRECTORIES"]));
            }
            set {
                this["QUAVELIN_AIGFPMANAGER_ALRAZO_DIRECTORIES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection QUAVELIN_AIGFPMANAGER_AIRPORT_DIRECTORIES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["QUAVELIN_AIGFPMANAGER_AIRPORT_DIRECTORIES"]));
            }
            set {
                this["QUAVELIN_AIGFPMANAGER_AIRPORT_DIRECTORIES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_AIRPORTMANAGER_USEVEHICLES {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_USEVEHICLES"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_USEVEHICLES"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BAGGAGELOADER {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BAGGAGELOADER"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BAGGAGELOADER"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BUS {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BUS"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_BUS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CATERING {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CATERING"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CATERING"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CLEANING {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CLEANING"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CLEANING"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CREWBUS {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CREWBUS"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_CREWBUS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FOLLOWME {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FOLLOWME"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FOLLOWME"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FUEL {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FUEL"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_FUEL"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SERVICE {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SERVICE"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SERVICE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_STAIR {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_STAIR"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_STAIR"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SUPERVISOR {
            get {
                return ((bool)(this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SUPERVISOR"]));
            }
            set {
                this["QUAVELIN_AIRPORTMANAGER_VEHILCE_USE_SUPERVISOR"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double QUAVELIN_UI_WINDOW_TOP {
            get {
                return ((double)(this["QUAVELIN_UI_WINDOW_TOP"]));
            }
            set {
                this["QUAVELIN_UI_WINDOW_TOP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double QUAVELIN_UI_WINDOW_LEFT {
            get {
                return ((double)(this["QUAVELIN_UI_WINDOW_LEFT"]));
            }
            set {
                this["QUAVELIN_UI_WINDOW_LEFT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double QUAVELIN_UI_WINDOW_HEIGHT {
            get {
                return ((double)(this["QUAVELIN_UI_WINDOW_HEIGHT"]));
            }
            set {
                this["QUAVELIN_UI_WINDOW_HEIGHT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double QUAVELIN_UI_WINDOW_WIDTH {
            get {
                return ((double)(this["QUAVELIN_UI_WINDOW_WIDTH"]));
            }
            set {
                this["QUAVELIN_UI_WINDOW_WIDTH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_UI_WINDOW_MAXIMIZED {
            get {
                return ((bool)(this["QUAVELIN_UI_WINDOW_MAXIMIZED"]));
            }
            set {
                this["QUAVELIN_UI_WINDOW_MAXIMIZED"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool QUAVELIN_UI_WINDOW_MINIMIZED {
            get {
                return ((bool)(this["QUAVELIN_UI_WINDOW_MINIMIZED"]));
            }
            set {
                this["QUAVELIN_UI_WINDOW_MINIMIZED"] = value;
            }
        }
    }
}
