/*
 * Defines the data contracts and WCF client for a remote license service: GetLicense returns a
 * LicenseInfo for a serial number, and SaveLicense sends a customer ID, serial number and
 * encrypted package and returns a RequestResult. LicenseInfo extends RequestResult, so both
 * replies carry an error code and message. Each property setter raises PropertyChanged only when
 * the value changes, and members the contract does not define are kept in ExtensionData.
 */
namespace NucleosLicenseService.UpgradeWebServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RequestResult", Namespace="http://schemas.datacontract.org/2004/07/Alralio.Bocuse.LicenseService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(NucleosLicenseService.UpgradeWebServiceReference.LicenseInfo))]
    [System.SerializableAttribute()]
    public partial class RequestResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// ExtensionData holds members the serializer does not recognise so they survive a
        /// read-and-write round trip; NonSerialized keeps this field out of the binary formatter
        /// enabled by the Serializable attribute.
        /// </summary>
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets binary deserialization accept data that lacks this field, leaving it
        /// at 0 or null.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ErrorCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrorMessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                // Ints are compared by value: setting ErrorCode from 3 to 3 raises nothing, while
                // 3 to 4 stores it and raises one event.
                if ((this.ErrorCodeField.Equals(value) != true)) {
                    this.ErrorCodeField = value;
                    this.RaisePropertyChanged("ErrorCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage {
            get {
                return this.ErrorMessageField;
            }
            set {
                // Strings are compared by reference, so assigning a different string instance with
                // the same text still stores it and raises PropertyChanged.
                if ((object.ReferenceEquals(this.ErrorMessageField, value) != true)) {
                    this.ErrorMessageField = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/Alralio.Bocuse.LicenseService")]
    [System.SerializableAttribute()]
    public partial class LicenseInfo : NucleosLicenseService.UpgradeWebServiceReference.RequestResult {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EncryptedPackageField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EncryptedPackage {
            get {
                return this.EncryptedPackageField;
            }
            set {
                // Same reference comparison as ErrorMessage; the event goes through the base class
                // helper with this property's name.
                if ((object.ReferenceEquals(this.EncryptedPackageField, value) != true)) {
                    this.EncryptedPackageField = value;
                    this.RaisePropertyChanged("EncryptedPackage");
                }
            }
        }
    }
}

namespace NucleosLicenseService.UpgradeWebServiceReference {
    using System;

    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class BocuseLicenseServiceClient : System.ServiceModel.ClientBase<NucleosLicenseService.UpgradeWebServiceReference.IBocuseLicenseService>, NucleosLicenseService.UpgradeWebServiceReference.IBocuseLicenseService {
        
        /// <summary>
        /// The constructors choose the endpoint: the parameterless one uses the endpoint configured
        /// for the contract, the named ones a configuration entry with an optional overriding
        /// address, and the last one a binding and address given in code.
        /// </summary>
        public BocuseLicenseServiceClient() {
        }
        
        public BocuseLicenseServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public BocuseLicenseServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BocuseLicenseServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public BocuseLicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public NucleosLicenseService.UpgradeWebServiceReference.LicenseInfo GetLicense(string SerialNumber) {
            // Each call is forwarded to the channel proxy for the service contract; ClientBase
            // opens the channel on first use, and communication or fault exceptions reach the
            // caller.
            return base.Channel.GetLicense(SerialNumber);
        }
        
        public NucleosLicenseService.UpgradeWebServiceReference.RequestResult SaveLicense(string CustomerID, string SerialNumber, string EncryptedPackage) {
            return base.Channel.SaveLicense(CustomerID, SerialNumber, EncryptedPackage);
        }
    }
}
