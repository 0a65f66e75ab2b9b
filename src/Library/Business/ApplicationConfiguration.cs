namespace Elvaro.Deployment.API.Library.Business
{
	internal static class ApplicationConfiguration
	{
		internal static readonly string CICredentialCryptographyMD5Hash = ElvaroSettings.GetSetting(nameof(CICredentialCryptographyMD5Hash));

		internal static readonly string Daltato1 = ElvaroSettings.GetSetting(nameof(Daltato1));

		internal static readonly string Daltato2 = ElvaroSettings.GetSetting(nameof(Daltato2));

		internal static readonly string CIHost = ElvaroSettings.GetSetting(nameof(CIHost));
	}
}
