namespace ATran.YourBank {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CaseMobileServiceAoSoapBinding", Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
    public partial class CaseMobileServiceAo : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public CaseMobileServiceAo() {
            this.Url = global::ATran.Properties.Settings.Default.ATran_YourBank_CaseMobileServiceAo;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("getTransactionResponse", Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
        public GetTransactionResponse getTransaction([System.Xml.Serialization.XmlElementAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")] GetTransactionRequest getTransactionRequest) {
            object[] results = this.Invoke("getTransaction", new object[] {
                        getTransactionRequest});
            return ((GetTransactionResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("userActionResponse", Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
        public UserActionResponse userAction([System.Xml.Serialization.XmlElementAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")] UserActionRequest userActionRequest) {
            object[] results = this.Invoke("userAction", new object[] {
                        userActionRequest});
            return ((UserActionResponse)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
    public partial class GetTransactionRequest {
        
        /// <remarks/>
        public string deviceId;
        
        /// <remarks/>
        public string transactionId;
        
        /// <remarks/>
        public string userName;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
    public partial class GetTransactionResponse {
        
        /// <remarks/>
        public result result;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] htmlPreview;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
    public partial class UserActionRequest {
        
        /// <remarks/>
        public string deviceId;
        
        /// <remarks/>
        public string transactionId;
        
        /// <remarks/>
        public string userName;
        
        /// <remarks/>
        public System.DateTime deviceTime;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] signature;
        
        /// <remarks/>
        public int signatureType;
        
        /// <remarks/>
        public int userAction;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
    public partial class UserActionResponse {
        
        /// <remarks/>
        public result result;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34209")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://mobile-service.example/casems-ao/case-mobile-service-ao/v1")]
    public partial class result {
        
        /// <remarks/>
        public int code;
        
        /// <remarks/>
        public string message;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void registerDeviceMdmCompletedEventHandler(object sender, registerDeviceMdmCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void confirmCustomerKeyCompletedEventHandler(object sender, confirmCustomerKeyCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void getTransactionCompletedEventHandler(object sender, getTransactionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void getTokenFlagsCompletedEventHandler(object sender, getTokenFlagsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void userActionCompletedEventHandler(object sender, userActionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void getPendingTransactionsCompletedEventHandler(object sender, getPendingTransactionsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void healthCheckCompletedEventHandler(object sender, healthCheckCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void helloWorldCompletedEventHandler(object sender, helloWorldCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class registerDeviceMdmCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class confirmCustomerKeyCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class getTransactionCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class getTokenFlagsCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class userActionCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class getPendingTransactionsCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class healthCheckCompletedEventArgs : System.EventArgs {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public partial class helloWorldCompletedEventArgs : System.EventArgs {
    }
}
