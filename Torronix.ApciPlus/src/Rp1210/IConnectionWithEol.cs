namespace Torronix.ApciPlus.Rp1210
{
	/// <summary>
	/// Some connections must have Eol (0x0A) set to have the connection alive...
	/// We do not understand why. Connections without the need of Eol will return ERR_COMMAND_NOT_SUPPORTED 
	/// when calling SendCommand on the connection.
	/// </summary>
	internal interface IConnectionWithEol
	{
		/// <summary>
		/// Calls on connections that do not need Eol may return ERR_COMMAND_NOT_SUPPORTED.
		/// </summary>
		void SetEolOff();
		void SetEolOn();
	}
}
