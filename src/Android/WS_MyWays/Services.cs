#pragma warning disable 1591

namespace MyWays.Android.WS_MyWays {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public class Services : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Services() {
            this.Url = System.Environment.GetEnvironmentVariable("MYWAYS_WS_URL") ?? "http://203.0.113.10:5453/MyWays_WS/MyWaysServices.asmx";
        }
        
        public Services(string url) {
            this.Url = url;
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CHECK", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CHECK() {
            object[] results = this.Invoke("CHECK", new object[0]);
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginCHECK(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CHECK", new object[0], callback, asyncState);
        }
        
        public bool EndCHECK(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VERSION", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string VERSION() {
            object[] results = this.Invoke("VERSION", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginVERSION(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VERSION", new object[0], callback, asyncState);
        }
        
        public string EndVERSION(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AUTHENTICATE", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AUTHENTICATE(string Login, string Password) {
            object[] results = this.Invoke("AUTHENTICATE", new object[] {
                        Login,
                        Password});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAUTHENTICATE(string Login, string Password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AUTHENTICATE", new object[] {
                        Login,
                        Password}, callback, asyncState);
        }
        
        public string EndAUTHENTICATE(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/REGISTER", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string REGISTER(string Login, string Password, string BirthYear, string EMail) {
            object[] results = this.Invoke("REGISTER", new object[] {
                        Login,
                        Password,
                        BirthYear,
                        EMail});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginREGISTER(string Login, string Password, string BirthYear, string EMail, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("REGISTER", new object[] {
                        Login,
                        Password,
                        BirthYear,
                        EMail}, callback, asyncState);
        }
        
        public string EndREGISTER(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/TRANSFERT", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool TRANSFERT(string Params, string LocRecord) {
            object[] results = this.Invoke("TRANSFERT", new object[] {
                        Params,
                        LocRecord});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginTRANSFERT(string Params, string LocRecord, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TRANSFERT", new object[] {
                        Params,
                        LocRecord}, callback, asyncState);
        }
        
        public bool EndTRANSFERT(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/PROCESS_USER_ARCHIVES", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] PROCESS_USER_ARCHIVES(string User) {
            object[] results = this.Invoke("PROCESS_USER_ARCHIVES", new object[] {
                        User});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginPROCESS_USER_ARCHIVES(string User, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PROCESS_USER_ARCHIVES", new object[] {
                        User}, callback, asyncState);
        }
        
        public string[] EndPROCESS_USER_ARCHIVES(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
    }
}

#pragma warning restore 1591
