/*
 * Turns a two-byte password and encryption data into a two-byte encrypted password via out
 * parameters.
 */
namespace Torronix.ApciPlus.Tea2.DataSource
{
	public interface ITea2EncryptedLoginCalculator
	{
		void CalculateEncryptedLogin(
			byte passwordHigh, 
			byte passwordLow, 
			byte[] encryptionData, 
			out byte encryptedPasswordHigh, 
			out byte encryptedPasswordLow);
	}
}
