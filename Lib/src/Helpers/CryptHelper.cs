using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lib.Annotations;

namespace Lib.Helpers
{
	public static class CryptHelper
	{
		private const int _Keysize = 256;

		/// <summary>
		/// How many iterations the algorithm should go through (ideally as many as possible)
		/// </summary>
		private const int _DerivationIterations = 1000;

		[NotNull]
		public static string Crypt([NotNull] string plainText)
		{
			// Salt and IV is randomly generated each time, but is preprended to encrypted cipher text
			// so that the same Salt and IV values can be used when decrypting.  
			var saltStringBytes = Generate256BitsOfRandomEntropy();
			byte[] ivStringBytes = Generate256BitsOfRandomEntropy();
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes("MyPass", saltStringBytes, _DerivationIterations))
			{
				byte[] keyBytes = password.GetBytes(_Keysize / 8);
				using (RijndaelManaged symmetricKey = new RijndaelManaged())
				{
					symmetricKey.BlockSize = _Keysize;
					symmetricKey.Mode = CipherMode.CBC;
					symmetricKey.Padding = PaddingMode.PKCS7;
					using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
							{
								cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
								cryptoStream.FlushFinalBlock();

								byte[] cipherTextBytes = saltStringBytes;
								cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
								cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
								memoryStream.Close();
								cryptoStream.Close();
								return Convert.ToBase64String(cipherTextBytes);
							}
						}
					}
				}
			}
		}

		public static string Decrypt([NotNull] string cipherText)
		{
			byte[] cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
			// Get the saltbytes by extracting the first 32 characters from the cipherText.
			byte[] saltStringBytes = cipherTextBytesWithSaltAndIv.Take(_Keysize / 8).ToArray();
			// Get the IV bytes by extracting the next 32 characters from the cipherText.
			byte[] ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(_Keysize / 8).Take(_Keysize / 8).ToArray();
			// Get the actual cipher text bytes by removing the first 64 characters from the cipherText.
			byte[] cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((_Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((_Keysize / 8) * 2)).ToArray();
			using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes("MyPass", saltStringBytes, _DerivationIterations))
			{
				byte[] keyBytes = password.GetBytes(_Keysize / 8);
				using (RijndaelManaged symmetricKey = new RijndaelManaged())
				{
					symmetricKey.BlockSize = _Keysize;
					symmetricKey.Mode = CipherMode.CBC;
					symmetricKey.Padding = PaddingMode.PKCS7;
					using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
					{
						using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
						{
							using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
							{
								byte[] plainTextBytes = new byte[cipherTextBytes.Length];
								int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
								memoryStream.Close();
								cryptoStream.Close();
								return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
							}
						}
					}
				}
			}
		}

		[NotNull]
		private static byte[] Generate256BitsOfRandomEntropy()
		{
			var randomBytes = new byte[32];
			using (var rngCsp = new RNGCryptoServiceProvider())
			{
				// Fill the array with cryptographically secure random bytes.
				rngCsp.GetBytes(randomBytes);
			}
			return randomBytes;
		}
	}
}
