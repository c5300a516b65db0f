namespace OblivionMpCSharpMod.Resources {
    /// <summary>
    ///  A strongly-typed resource class, for looking up the built-in user-facing texts.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class BuiltinTexts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal BuiltinTexts() {
        }
        
        /// <summary>
        ///  Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OblivionMpCSharpMod.Resources.BuiltinTexts", typeof(BuiltinTexts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Overrides the current thread&apos;s CurrentUICulture property for all
        ///  resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///  Looks up the localized string AlreadyConnected.
        /// </summary>
        public static string AlreadyConnected {
            get {
                return ResourceManager.GetString("AlreadyConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string Banned.
        /// </summary>
        public static string Banned {
            get {
                return ResourceManager.GetString("Banned", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string ChatHelperDescription.
        /// </summary>
        public static string ChatHelperDescription {
            get {
                return ResourceManager.GetString("ChatHelperDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string ChatHelperNoSendDescription.
        /// </summary>
        public static string ChatHelperNoSendDescription {
            get {
                return ResourceManager.GetString("ChatHelperNoSendDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string Connected.
        /// </summary>
        public static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string ConnectionRejectedByServer.
        /// </summary>
        public static string ConnectionRejectedByServer {
            get {
                return ResourceManager.GetString("ConnectionRejectedByServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string Disconnected.
        /// </summary>
        public static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string GroupActionPlayerInCombat.
        /// </summary>
        public static string GroupActionPlayerInCombat {
            get {
                return ResourceManager.GetString("GroupActionPlayerInCombat", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string GroupActionPlayerInDialogue.
        /// </summary>
        public static string GroupActionPlayerInDialogue {
            get {
                return ResourceManager.GetString("GroupActionPlayerInDialogue", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string IncompatibleVersion.
        /// </summary>
        public static string IncompatibleVersion {
            get {
                return ResourceManager.GetString("IncompatibleVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string Kicked.
        /// </summary>
        public static string Kicked {
            get {
                return ResourceManager.GetString("Kicked", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string LockpickSomeoneElse.
        /// </summary>
        public static string LockpickSomeoneElse {
            get {
                return ResourceManager.GetString("LockpickSomeoneElse", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string PluginOrderDiffers.
        /// </summary>
        public static string PluginOrderDiffers {
            get {
                return ResourceManager.GetString("PluginOrderDiffers", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string PressToRebirth.
        /// </summary>
        public static string PressToRebirth {
            get {
                return ResourceManager.GetString("PressToRebirth", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string ServerBanned.
        /// </summary>
        public static string ServerBanned {
            get {
                return ResourceManager.GetString("ServerBanned", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string ServerFull.
        /// </summary>
        public static string ServerFull {
            get {
                return ResourceManager.GetString("ServerFull", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Looks up the localized string YouDied.
        /// </summary>
        public static string YouDied {
            get {
                return ResourceManager.GetString("YouDied", resourceCulture);
            }
        }
    }
}
