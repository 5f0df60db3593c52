using System;
using System.Security.Cryptography;
using System.Text;

namespace Melteno.Site.Managers {
	public class Encryption {
		private readonly byte[] Key;
		private readonly byte[] IV;
		private string IVString = "abcdefghijklmnop";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="key">Key for encrypt and decrypt</param>
		public Encryption(string key) {
			// SHA-256 of the UTF-16 key bytes always gives 32 bytes, the 256-bit Rijndael key
			// size, whatever the key length.
			Key = new SHA256Managed().ComputeHash(ConvertStringToBytes(key));
			// 16 ASCII characters give the 16 bytes that the default 128-bit block size needs as
			// IV.
			IV = Encoding.ASCII.GetBytes(IVString);
		}

		/// <summary>
		/// Returns encrypted Base64 string
		/// </summary>
		public string Encrypt(string value) {
			if (value == null) {
				return null;
			} else {
				return Convert.ToBase64String(EncryptStream(new System.IO.MemoryStream(ConvertStringToBytes(value))).ToArray());
			}
		}

		/// <summary>
		/// Returns encrypted stream
		/// </summary>
		private System.IO.MemoryStream EncryptStream(System.IO.MemoryStream plainStream) {
			RijndaelManaged RMCrypto = new RijndaelManaged();
			RMCrypto.Key = Key;
			RMCrypto.IV = IV;

			System.IO.MemoryStream encryptedStream = new System.IO.MemoryStream();
			CryptoStream encrypt = new CryptoStream(encryptedStream, RMCrypto.CreateEncryptor(), CryptoStreamMode.Write);
			encrypt.Write(plainStream.ToArray(), 0, Convert.ToInt32(plainStream.Length));
			encrypt.FlushFinalBlock();
			encrypt.Close();

			return encryptedStream;
		}

		/// <summary>
		/// Returns decrypted string of a Base64 value
		/// </summary>
		public string Decrypt(string value) {
			return this.Decrypt(value, true);
		}

		/// <summary>
		/// Returns decrypted string of a Base64 value
		/// </summary>
		public string Decrypt(string value, bool returnNullOnCatch) {
			try {
				// GetBuffer returns the whole underlying buffer, whose unused capacity is zero
				// bytes, so the NULs are stripped. Any failure, such as bad Base64, a wrong key or
				// bad padding, ends in the catch.
				return ConvertBytesToString(DecryptStream(new System.IO.MemoryStream(Convert.FromBase64String(value))).GetBuffer()).Replace("\0", "");
			} catch {
				if (returnNullOnCatch)
					return null;
				else
					return value;
			}
		}

		/// <summary>
		/// Returns decrypted stream
		/// </summary>
		private System.IO.MemoryStream DecryptStream(System.IO.MemoryStream encryptedStream) {
			RijndaelManaged RMCrypto = new RijndaelManaged();
			RMCrypto.Key = Key;
			RMCrypto.IV = IV;
			byte[] encryptedBytes = new byte[Convert.ToInt64(encryptedStream.Length)];

			System.IO.MemoryStream plainStream = new System.IO.MemoryStream();
			CryptoStream decrypt = new CryptoStream(encryptedStream, RMCrypto.CreateDecryptor(), CryptoStreamMode.Read);

			int bytesRead = decrypt.Read(encryptedBytes, 0, Convert.ToInt32(encryptedStream.Length));
			decrypt.Close();
			plainStream.Write(encryptedBytes, 0, bytesRead);

			return plainStream;
		}

		/// <summary>
		/// Returns the value converted to a SHA1 hash lowercase value by removing the dashes
		/// </summary>
		public static string GetHash(string value) {
			byte[] dataToHash = System.Text.Encoding.UTF8.GetBytes(value);

			// The output is always 40 lowercase hex characters; BitConverter's "AB-CD" form
			// becomes "abcd".
			return BitConverter.ToString(new System.Security.Cryptography.SHA1CryptoServiceProvider().ComputeHash(dataToHash)).Replace("-", "").ToLower();
		}

		/// <summary>
		/// Returns byte array
		/// </summary>
		private static byte[] ConvertStringToBytes(string value) {
			// UTF-16LE, two bytes per char. Encrypt and decrypt must use the same encoding.
			return new UnicodeEncoding().GetBytes(value);
		}

		/// <summary>
		/// Returns string
		/// </summary>
		private static string ConvertBytesToString(byte[] value) {
			return new UnicodeEncoding().GetString(value);
		}

		/// <summary>
		/// Returns hex string
		/// </summary>
		private static string ConvertBytesToHexString(byte[] value) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder(40);

			// convert byte array to hex string 
			foreach (var b in value) {
				sb.AppendFormat(b.ToString("x2").ToLower());
			}

			return sb.ToString();
		}
	}
}
