// Stand-in for the outside Encryption library that Utilities.Encrypt and Utilities.Decrypt call:
// Triple DES (CBC, PKCS7 padding) through System.Security.Cryptography, with the key and IV the
// caller hands in.
using System;
using System.Security.Cryptography;

namespace Encryption
{
	public enum EncryptionAlgorithm
	{
		TripleDes
	}

	public class Encryptor
	{
		private EncryptionAlgorithm algorithm;

		public byte[] IV;

		public Encryptor(EncryptionAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		public byte[] Encrypt(byte[] plain, byte[] key)
		{
			using (TripleDES des = TripleDES.Create())
			using (ICryptoTransform transform = des.CreateEncryptor(key, IV))
				return transform.TransformFinalBlock(plain, 0, plain.Length);
		}
	}

	public class Decryptor
	{
		private EncryptionAlgorithm algorithm;

		public byte[] IV;

		public Decryptor(EncryptionAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		public byte[] Decrypt(byte[] cipher, byte[] key)
		{
			using (TripleDES des = TripleDES.Create())
			using (ICryptoTransform transform = des.CreateDecryptor(key, IV))
				return transform.TransformFinalBlock(cipher, 0, cipher.Length);
		}
	}
}
