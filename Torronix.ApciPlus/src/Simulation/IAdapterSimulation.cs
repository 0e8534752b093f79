using System.Net;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Simulation
{
	/// <summary>
	/// Interface that contains methods which correspond to requests that affect the state of the VOCOM 2 without directly
	/// using the VOCOM 2 RP1210 library. This is usefull when trying to simulate events that would otherwise be considered
	/// impossible.
	/// </summary>
	public interface IAdapterSimulation
	{
		/// <summary>
		/// Sets the hardware status response for the MVCI when in simulation mode.
		/// </summary>
		/// <param name="clientMessage"> The response data as a byte stream that correspongs to the response from
		/// the MVCI when requesting hardware status. </param>
		/// <param name="messageSize"> Length of the clientMessage. </param>
		/// <returns> Error-code corresponding to the given event. </returns>
		short SetHardwareStatusResponse(byte[] clientMessage, short messageSize);

		/// <summary>
		/// Retrives the default DOIP configuration from the MVCI.
		/// </summary>
		/// <returns> The current chosen configuration. </returns>
		DoipConfiguration GetDoipConfigurationResponse();

		/// <summary>
		/// Sets the default DOIP configuration on the MVCI.
		/// </summary>
		/// <param name="configuration"> The configuration which will be set to be the default DOIP
		/// configuration on the MVCI. </param>
		void SetDoipConfigurationResponse(DoipConfiguration configuration);

		/// <summary>
		/// Gets the state of the activation wire of the MVCI.
		/// </summary>
		/// <returns> The current state of the activation line. </returns>
		ActivationLineState GetActivationLineResponse();

		/// <summary>
		/// Sets the state of the activation wire of the MVCI. Usefull for test harnesses.
		/// </summary>
		/// <param name="state"> The state which will be simulated on the activation wire of the MVCI. </param>
		void SetActivationLineResponse(ActivationLineState state);

		/// <summary>
		/// Gets the IP address of the connected device.
		/// </summary>
		/// <returns> The IP address of the connected device. </returns>
		IPAddress GetIpAddressResponse();

		/// <summary>
		/// sets the IP address on the connected device. Usefull for test harnesses.
		/// </summary>
		/// <param name="ipAddress"> The IP address which will be set on the connected device. </param>
		void SetIpAddressResponse(IPAddress ipAddress);
		
		/// <summary>
		/// Gets the Torronix part number of the MVCI.
		/// </summary>
		/// <returns> Torronix part number of the MVCI. </returns>
		string GetHardwarePartnumberResponse();

		/// <summary>
		/// Sets the Torronix part number of the MVCI. Usefull for test harnesses.
		/// </summary>
		/// <param name="partnumber"> The part number which will be set on the MVCI. </param>
		void SetHardwarePartnumberResponse(string partnumber);

		/// <summary>
		/// Gets the Serial number of the MVCI.
		/// </summary>
		/// <returns> The serial number of the MVCI. </returns>
		string GetSerialNumberResponse();

		/// <summary>
		/// Sets the serial number of the MVCI. usefull for test harnesses.
		/// </summary>
		/// <param name="number"> The serial number which will be set on the MVCI. </param>
		void SetSerialNumberResponse(string number);

		/// <summary>
		/// Gets the AdapterType of the MVCI.
		/// </summary>
		/// <returns> The chosen AdapterType of the MVCI. </returns>
		AdapterType GetAdapterTypeResponse();

		/// <summary>
		/// Sets the adapter type of the MVCI. usefull for test harnesses.
		/// </summary>
		void SetAdapterTypeResponse(AdapterType adapterType);

		/// <summary>
		/// Gets the nickname of the MVCI.
		/// </summary>
		/// <returns> The current nickname for the MVCI. </returns>
		string GetNicknameResponse();

		/// <summary>
		/// Sets the nickname of the MVCI.
		/// </summary>
		/// <param name="nickname"> The nickname which will be assigned to the device. </param>
		void SetNicknameResponse(string nickname);
	}
}
