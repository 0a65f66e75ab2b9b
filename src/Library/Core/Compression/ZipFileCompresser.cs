/*
 * Wraps a DotNetZip archive opened from a path with a given encryption and password, exposing only
 * whole-archive extraction. Callers dispose it to release the archive.
 */
using Ionic.Zip;
using System;

namespace Elvaro.Deployment.API.Library.Core.Compression
{
	public class ZipFileCompresser : IDisposable
	{
		private readonly ZipFile Compressor;

		public ZipFileCompresser(string zipFilePath, EncryptionAlgorithm encryption, string Password)
		{
			Compressor = new ZipFile(zipFilePath)
			{
				Encryption = encryption,
				Password = Password
			};
		}

		public void Dispose()
		{
			Compressor.Dispose();
		}

		public void ExtractAll(string outputPath, ExtractExistingFileAction action)
		{
			Compressor.ExtractAll(outputPath, action);
		}
	}
}
