/*
 * Construction and shared state of the adapter ports: the driver command bytes they send, the
 * EOL flag, the pause of the vehicle power poll, and the constructor that opens the RP1210 port
 * and reports the driver, API and firmware versions of the adapter.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    using System.Text;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.GenericRp1210;

    internal partial class PortTorronixAdapterBase
    {
        /// <summary>
        /// First byte of the driver command that switches the key on or off.
        /// </summary>
        protected const byte DRIVER_SET_KEYON = 44;

        /// <summary>
        /// First byte of the driver command that enters (1) or leaves (0) EOL mode.
        /// </summary>
        protected const byte DRIVER_ENTER_LEAVE_EOL = 45;

        /// <summary>
        /// Key byte of the key command: key on; key off sends 0 in its place.
        /// </summary>
        protected const byte VAD_SET_KEYON = 1;

        /// <summary>
        /// RP1210 change type of CMD_SET_1708BAUD: change the baud rate at once.
        /// </summary>
        protected const byte CHANGE_BAUD_NOW = 0;

        /// <summary>
        /// Whether the adapter was last told to be in EOL mode.
        /// </summary>
        protected bool m_bEOLStatus;

        /// <summary>
        /// Pause in milliseconds after each poll of PollVehiclePowerForHwStatus.
        /// </summary>
        protected int SleepTimePollingThread = 100;

        /// <summary>
        /// Opens the port like PortRP1210 and, when that succeeds, appends the RP1210 driver and API
        /// versions ("major.minor") and, if the adapter reports one, its firmware version. No
        /// recommended firmware version is known here, so that builder is left as it is.
        /// </summary>
        public PortTorronixAdapterBase(IConnection connection, StringBuilder pszRP1210DllVersion, StringBuilder pszRP1210APIVersion, StringBuilder pszCurrentFWVersion, StringBuilder pszRecommendedFWVersion, out ApciDef.ReturnCode uchRet)
            : base(connection, out uchRet)
        {
            if (ApciDef.ReturnCode.SUCCESS != uchRet)
            {
                return;
            }

            this.RP1210_ReadVersion(out string dllMajorVersion, out string dllMinorVersion, out string apiMajorVersion, out string apiMinorVersion);
            pszRP1210DllVersion.Append(dllMajorVersion).Append('.').Append(dllMinorVersion);
            pszRP1210APIVersion.Append(apiMajorVersion).Append('.').Append(apiMinorVersion);

            if (connection.Adapter is IDetailedVersion detailedVersion)
            {
                pszCurrentFWVersion.Append(detailedVersion.GetFirmwareVersion(connection));
            }
        }
    }
}
