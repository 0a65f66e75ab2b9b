namespace Elvaro.Deployment.API.Library.Business
{
	internal static class ApplicationConfiguration
	{
		internal const string CICredentialCryptographyMD5Hash = "<credential-md5-hash>";

		internal const string Daltato1 = "<package-zip-password>";

		internal const string Daltato2 = "<artifact-password>";

		internal const string CIHost = "http://ci.example";
	}
}
