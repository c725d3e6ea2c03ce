/*
 * Calls a SOAP web service over HTTP for three operations: GetPublicKey, Open and DoCommands. Each
 * operation has a blocking method that calls Invoke and casts the first result. It also has a pair
 * of asynchronous methods that call InvokeAsync with a completion callback, created once and then
 * reused. When a call completes, that callback wraps the base class's InvokeCompletedEventArgs in
 * a typed event-args class and raises the matching event. The typed Result property throws if the
 * call failed or was cancelled, so handlers should check Error and Cancelled first.
 */
namespace LanveTec.ENFramework.Client.ENService {
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml;

    /// <summary>
    /// The proxy of the ENService web service: the business tier reached at a URL.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name="ENServiceSoap", Namespace="http://LanveTec.ENFramework.ENService/")]
    public class ENService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Created on the first GetPublicKeyAsync call and reused afterwards, so each asynchronous
        /// call passes the same delegate instance. The other two callback fields follow the same
        /// pattern.
        /// </summary>
        private SendOrPostCallback GetPublicKeyOperationCompleted;

        private SendOrPostCallback OpenOperationCompleted;

        private SendOrPostCallback DoCommandsOperationCompleted;

        public ENService() {
            // The endpoint comes from application settings at construction; callers can assign Url
            // afterwards to target another server before making calls.
            this.Url = global::LanveTec.ENFramework.Client.Properties.Settings.Default.ENClient_ENService_ENService;
        }

        public event GetPublicKeyCompletedEventHandler GetPublicKeyCompleted;

        public event OpenCompletedEventHandler OpenCompleted;

        public event DoCommandsCompletedEventHandler DoCommandsCompleted;

        [SoapDocumentMethodAttribute("http://LanveTec.ENFramework.ENService/GetPublicKey", RequestNamespace="http://LanveTec.ENFramework.ENService/", ResponseNamespace="http://LanveTec.ENFramework.ENService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetPublicKey() {
            // Invoke sends the arguments by position and returns the response values in an array
            // whose element 0 is the method's return value.
            object[] results = this.Invoke("GetPublicKey", new object[0]);
            return ((string)(results[0]));
        }

        public void GetPublicKeyAsync() {
            this.GetPublicKeyAsync(null);
        }

        public void GetPublicKeyAsync(object userState) {
            if ((this.GetPublicKeyOperationCompleted == null)) {
                this.GetPublicKeyOperationCompleted = new SendOrPostCallback(this.OnGetPublicKeyOperationCompleted);
            }
            // userState is handed back unchanged in the completion event args and is the key
            // CancelAsync uses, so concurrent calls need distinct states to be told apart or
            // cancelled individually.
            this.InvokeAsync("GetPublicKey", new object[0], this.GetPublicKeyOperationCompleted, userState);
        }

        private void OnGetPublicKeyOperationCompleted(object arg) {
            // With no subscriber the completion is dropped silently, including any error from the
            // call.
            if ((this.GetPublicKeyCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.GetPublicKeyCompleted(this, new GetPublicKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethodAttribute("http://LanveTec.ENFramework.ENService/Open", RequestNamespace="http://LanveTec.ENFramework.ENService/", ResponseNamespace="http://LanveTec.ENFramework.ENService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlElement Open(string configPath, string userName, string encryptedPassword, short timeZoneBias, LogMode logMode, bool validateVersion) {
            // The array must list the values in the same order as the method's parameters, because
            // they are matched by position to the wrapped request elements.
            object[] results = this.Invoke("Open", new object[] {
                        configPath,
                        userName,
                        encryptedPassword,
                        timeZoneBias,
                        logMode,
                        validateVersion});
            return ((XmlElement)(results[0]));
        }

        public void OpenAsync(string configPath, string userName, string encryptedPassword, short timeZoneBias, LogMode logMode, bool validateVersion) {
            this.OpenAsync(configPath, userName, encryptedPassword, timeZoneBias, logMode, validateVersion, null);
        }

        /// <summary>
        /// The six-argument overload delegates here with a null userState, so such calls cannot be
        /// cancelled individually.
        /// </summary>
        public void OpenAsync(string configPath, string userName, string encryptedPassword, short timeZoneBias, LogMode logMode, bool validateVersion, object userState) {
            if ((this.OpenOperationCompleted == null)) {
                this.OpenOperationCompleted = new SendOrPostCallback(this.OnOpenOperationCompleted);
            }
            this.InvokeAsync("Open", new object[] {
                        configPath,
                        userName,
                        encryptedPassword,
                        timeZoneBias,
                        logMode,
                        validateVersion}, this.OpenOperationCompleted, userState);
        }

        private void OnOpenOperationCompleted(object arg) {
            if ((this.OpenCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.OpenCompleted(this, new OpenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapDocumentMethodAttribute("http://LanveTec.ENFramework.ENService/DoCommands", RequestNamespace="http://LanveTec.ENFramework.ENService/", ResponseNamespace="http://LanveTec.ENFramework.ENService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public XmlElement DoCommands(string sessionKey, string configPath, short timeZoneBias, LogMode logMode, XmlElement commands) {
            // sessionKey and configPath go out with every call; the commands element is sent as
            // literal XML, and the reply comes back as an XmlElement in element 0.
            object[] results = this.Invoke("DoCommands", new object[] {
                        sessionKey,
                        configPath,
                        timeZoneBias,
                        logMode,
                        commands});
            return ((XmlElement)(results[0]));
        }

        public void DoCommandsAsync(string sessionKey, string configPath, short timeZoneBias, LogMode logMode, XmlElement commands) {
            this.DoCommandsAsync(sessionKey, configPath, timeZoneBias, logMode, commands, null);
        }

        /// <summary>
        /// Same pattern as OpenAsync: the callback is created on first use, and userState travels
        /// through to DoCommandsCompletedEventArgs.
        /// </summary>
        public void DoCommandsAsync(string sessionKey, string configPath, short timeZoneBias, LogMode logMode, XmlElement commands, object userState) {
            if ((this.DoCommandsOperationCompleted == null)) {
                this.DoCommandsOperationCompleted = new SendOrPostCallback(this.OnDoCommandsOperationCompleted);
            }
            this.InvokeAsync("DoCommands", new object[] {
                        sessionKey,
                        configPath,
                        timeZoneBias,
                        logMode,
                        commands}, this.DoCommandsOperationCompleted, userState);
        }

        private void OnDoCommandsOperationCompleted(object arg) {
            if ((this.DoCommandsCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.DoCommandsCompleted(this, new DoCommandsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Cancels the pending asynchronous call started with this userState; its completion event
        /// then reports Cancelled instead of a result.
        /// </summary>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

    public partial class GetPublicKeyCompletedEventArgs : AsyncCompletedEventArgs {

        /// <summary>
        /// Holds the response values from the call; element 0 is the returned key string, and it is
        /// only meaningful when the call neither failed nor was cancelled.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Internal, so these args are built only by the proxy's completion callback.
        /// </summary>
        internal GetPublicKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                // If the call failed, this throws a TargetInvocationException wrapping Error; if
                // it was cancelled, it throws an InvalidOperationException. Reading Result without
                // checking first can therefore throw inside an event handler.
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class OpenCompletedEventArgs : AsyncCompletedEventArgs {

        private object[] results;

        internal OpenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Same guard as GetPublicKeyCompletedEventArgs.Result; on success, element 0 is the
        /// XmlElement returned by Open.
        /// </summary>
        public XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlElement)(this.results[0]));
            }
        }
    }

    public partial class DoCommandsCompletedEventArgs : AsyncCompletedEventArgs {

        private object[] results;

        internal DoCommandsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Same guard as the other Result properties; on success, element 0 is the XmlElement reply
        /// to the submitted commands.
        /// </summary>
        public XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((XmlElement)(this.results[0]));
            }
        }
    }
}
