/*
 * Reads four settings the first time the class is used, each looked up by a key equal to its field
 * name. A key missing from the settings file leaves its field null.
 */
namespace Elvaro.Deployment.API.Library.Business
{
	internal static class ApplicationConfiguration
	{
		internal static readonly string CICredentialCryptographyMD5Hash = ElvaroSettings.GetSetting(nameof(CICredentialCryptographyMD5Hash));

		internal static readonly string PackageZipPassword = ElvaroSettings.GetSetting(nameof(PackageZipPassword));

		internal static readonly string ArtifactPassword = ElvaroSettings.GetSetting(nameof(ArtifactPassword));

		internal static readonly string CIHost = ElvaroSettings.GetSetting(nameof(CIHost));
	}
}
