namespace Ixtarex.Toolbar.Client.Services {
    /// <summary>
    ///   Klasa zasobu wymagająca określenia typu do wyszukiwania ciągów itd.
    /// </summary>
    // Ta klasa została automatycznie wygenerowana przez klasę StronglyTypedResourceBuilder
    // klasa została automatycznie wygenerowana za pomocą narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć składową, edytuj plik ResX, a następnie ponownie uruchom narzędzie ResGen
    // z opcją /str lub ponownie utwórz projekt w programie VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ixtarex.Toolbar.Client.Services.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów za pomocą tej klasy zasobu wymagającego określenia typu.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DiagnosticsErrorCannotReadRegistrationKey {
            get {
                return ResourceManager.GetString("DiagnosticsErrorCannotReadRegistrationKey", resourceCulture);
            }
        }
        
        internal static string DiagnosticsErrorFailedToCallPlatformAuthenticatedEndpoint {
            get {
                return ResourceManager.GetString("DiagnosticsErrorFailedToCallPlatformAuthenticatedEndpoint", resourceCulture);
            }
        }
        
        internal static string DiagnosticsErrorFailedToCallPlatformUnauthenticatedEndpoint {
            get {
                return ResourceManager.GetString("DiagnosticsErrorFailedToCallPlatformUnauthenticatedEndpoint", resourceCulture);
            }
        }
        
        internal static string LocalSystemUserNotFound {
            get {
                return ResourceManager.GetString("LocalSystemUserNotFound", resourceCulture);
            }
        }
    }
}
