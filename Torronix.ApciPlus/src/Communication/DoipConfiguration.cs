/*
 * Values returned and accepted by the DoIP configuration methods of IIpAdapter;
 * DetectionInProgress is value 0.
 */
namespace Torronix.ApciPlus.Communication
{
	public enum DoipConfiguration
	{
		DetectionInProgress,
        NoEthernet,
        EthernetConfigurationA,
        EthernetConfigurationB,
        NotSupportedByAdapter
	}
}
