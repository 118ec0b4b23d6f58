namespace ATran.Properties {
    
    
    /// <summary>
    ///   Třída prostředku též pro vyhledávání lokalizovaných řetězců atd.
    /// </summary>
    // Vygenerováno třídou StronglyTypedResourceBuilder prostřednictvím nástroje System.Resources.Tools.
    // Chcete-li přidat nebo odebrat člena, upravte prosím soubor .ResX a spusťte nástroj ResGen
    // s argumentem /str, nebo obnovte projekt sady Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Vrací ukládanou instanci ResourceManager s touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ATran.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Na tuto vlastnost používá třída přetvoření prostředku aktuálního vlákna CurrentUICulture.
        ///   Tuto vlastnost používá třída přetvoření prostředku aktuálního vlákna CurrentUICulture,
        ///   jestliže vyhledá silně zadané prostředky pro tuto třídu.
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
    }
}
