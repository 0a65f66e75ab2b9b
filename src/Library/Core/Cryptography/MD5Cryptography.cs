/*
 * Hashes UTF-8 text with a supplied MD5 instance into lowercase hex. It checks such a hash against
 * an expected one, ignoring letter case.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Elvaro.Deployment.API.Library.Core.Cryptography
{
	public class MD5Cryptography
	{
		private readonly MD5 MD5Hash;

		public MD5Cryptography(MD5 md5Hash)
		{
			MD5Hash = md5Hash;
		}

		public string GetMd5Hash(string input)
		{
			var data = MD5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

			var sBuilder = new StringBuilder();

			for (var i = 0; i < data.Length; i++)
			{
				// Each byte becomes two lowercase hex digits, so 16 bytes give 32 characters; for
				// example, byte 10 becomes 0a.
				sBuilder.Append(data[i].ToString("x2"));
			}

			return sBuilder.ToString();
		}

		public bool VerifyMd5Hash(string input, string hash)
		{
			var hashOfInput = GetMd5Hash(input);

			StringComparer comparer = StringComparer.OrdinalIgnoreCase;

			if (comparer.Compare(hashOfInput, hash) == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
