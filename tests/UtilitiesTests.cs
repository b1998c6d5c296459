/*
 * Checks three PREPWorkflow helpers: Encrypt and Decrypt round-trip a string, Decrypt throws a
 * plain Exception with a fixed message on bad input, and GetLoginName trims several login forms.
 */
using System;
using PREPWorkflow;
using Xunit;

public class UtilitiesTests
{
	[Fact]
	public void EncryptThenDecryptUnderTheMachineKeyGivesThePlainTextBack()
	{
		string cipher = Utilities.Encrypt("Data Source=127.0.0.1,14331");
		Assert.NotEqual("Data Source=127.0.0.1,14331", cipher);
		Assert.Equal("Data Source=127.0.0.1,14331", Utilities.Decrypt(cipher));
	}

	[Fact]
	public void DecryptingABadCipherTextFails()
	{
		// The base64 text was never produced by Encrypt.
		Exception e = Assert.Throws<Exception>(() => Utilities.Decrypt(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 9 })));
		Assert.Equal("Error decrypting ciphertext", e.Message);
	}

	[Fact]
	public void GetLoginNameStripsTheDomainAndTheIdPrefix()
	{
		Assert.Equal("alice", Utilities.GetLoginName("PREP\\alice"));
		Assert.Equal("bob", Utilities.GetLoginName("7;#PREP\\bob"));
		Assert.Equal("carol", Utilities.GetLoginName("carol"));
	}
}
