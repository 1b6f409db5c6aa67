namespace NucleosLicenseService.UpgradeWebServiceReference
{
	using System.CodeDom.Compiler;
	using System.ServiceModel;

	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[ServiceContractAttribute(ConfigurationName = "UpgradeWebServiceReference.IBocuseLicenseService")]
	public interface IBocuseLicenseService
	{
		[OperationContractAttribute(Action = "http://tempuri.org/IBocuseLicenseService/GetLicense", ReplyAction = "http://tempuri.org/IBocuseLicenseService/GetLicenseResponse")]
		LicenseInfo GetLicense(string SerialNumber);

		[OperationContractAttribute(Action = "http://tempuri.org/IBocuseLicenseService/SaveLicense", ReplyAction = "http://tempuri.org/IBocuseLicenseService/SaveLicenseResponse")]
		RequestResult SaveLicense(string CustomerID, string SerialNumber, string EncryptedPackage);
	}
}
