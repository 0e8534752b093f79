/*
 * Declares, for each command area, a pair of delegate types that handlers of that command's events
 * must match. One delegate carries completion arguments and the other carries progress arguments,
 * and both take the sender as object. The argument interfaces come from the command-area
 * namespaces imported here, so each pair is tied to one command's event arguments. Three enums for
 * command settings sit beside these pairs: the bus speed for software download, the rate for
 * periodic data reads, and the flags choosing what a VCE log request fetches.
 */
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun;
using Torronix.ApciPlus.Architecture.Commands.ParameterControl;
using Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring;
using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Commands.ReadPeriodicData;
using Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Commands.TrafficRequest;
using Torronix.ApciPlus.Architecture.Commands.VceLogRequest;
using System;

namespace Torronix.ApciPlus.Architecture.Commands
{
    #region ParameterMonitoring

    /// <summary>
    /// Parameter monitoring pair: the completion handler receives
    /// IMonitoringAsyncCompletedEventArgs and the progress handler receives
    /// IMonitoringProgressChangedEventArgs, so a handler written for one cannot be attached to an
    /// event of the other type.
    /// </summary>
    public delegate void MonitoringAsyncCompletedEvent(object sender, IMonitoringAsyncCompletedEventArgs args);

    public delegate void MonitoringProgressChangedEvent(object sender, IMonitoringProgressChangedEventArgs args);

    #endregion

    #region NodeRequest

    public delegate void NodeRequestAsyncCompletedEvent(object sender, INodeRequestAsyncCompletedArgs args);

    public delegate void NodeRequestProgressChangedEvent(object sender, INodeRequestProgressChangedArgs args);

    #endregion

    #region ParameterControl

    public delegate void ParameterControlAsyncCompletedEvent(object sender, IParameterControlAsyncCompletedEventArgs args);

    public delegate void ParameterControlProgressChangedEvent(object sender, IParameterControlProgressChangedArgs args);

    #endregion

    #region ParameterUpdate

    public delegate void ParameterUpdateAsyncCompletedEvent(object sender, IParameterUpdateAsyncCompletedArgs args);

    public delegate void ParameterUpdateProgressChangedEvent(object sender, IParameterUpdateProgressChangedArgs args);

    #endregion

    #region SoftwareDownload

    /// <summary>
    /// The numeric value of each member is the bus speed in bits per second, for example
    /// Baud500kbps is 500000; DontCare is 0.
    /// </summary>
    public enum ProgrammingBusSpeed
    {
        /// <summary>
        /// Being 0, this is also default(ProgrammingBusSpeed), so a field of this type that is
        /// never set reads as DontCare.
        /// </summary>
        DontCare = 0,
        Baud250kbps = 250000,
        /// <summary>
        /// Spb500 below shares the value 500000, so turning this value back into a name may give
        /// either name; compare values rather than names.
        /// </summary>
        Baud500kbps = 500000,
        /// <summary>
        /// 1000000 fits in the enum's default int underlying type, so casting a member to int gives
        /// the speed in bits per second directly.
        /// </summary>
        Baud1000kbps = 1000000,

        /// <summary>
        /// Other name of Baud500kbps.
        /// </summary>
        Spb500 = Baud500kbps,
    }

    public delegate void SoftwareDownloadAsyncCompletedEvent(object sender, ISoftwareDownloadAsyncCompletedArgs args);

    public delegate void SoftwareDownloadProgressChangedEvent(object sender, ISoftwareDownloadProgressChangedArgs args);

    #endregion

    #region ReadPeriodicData

    public delegate void ReadPeriodicDataCompletedEvent(object sender, IReadPeriodicDataCompletedEventArgs args);

    public delegate void ReadPeriodicDataProgressChangedEvent(object sender, IReadPeriodicDataProgressChangedEventArgs args);

    /// <summary>
    /// Values start at 1, so the default value 0 of this enum is not a defined speed.
    /// </summary>
    public enum ReadPeriodicDataSpeed
    {
        /// <summary>
        /// Casting an arbitrary int such as 4 to this enum does not fail, so a received value may
        /// lie outside Slow, Medium and Fast.
        /// </summary>
        Slow = 1,
        Medium = 2,
        Fast = 3
    }

    #endregion

    #region SetEcuNormalMode

    public delegate void SetEcuNormalModeAsyncCompletedEvent(object sender, ISetEcuNormalModeAsyncCompletedArgs args);

    public delegate void SetEcuNormalModeProgressChangedEvent(object sender, ISetEcuNormalModeProgressChangedArgs args);

    #endregion

    #region OnVehicleTestRequest

    public delegate void TestRequestAsyncCompletedEvent(object sender, ITestRequestAsyncCompletedArgs args);

    public delegate void TestRequestProgressChangedEvent(object sender, ITestRequestProgressChangedArgs args);

    #endregion

    #region OnVehicleTestRun

    public delegate void TestRunAsyncCompletedEvent(object sender, ITestRunAsyncCompletedArgs args);

    public delegate void TestRunProgressChangedEvent(object sender, ITestRunProgressChangedArgs args);

    #endregion

    #region TrafficRequest

    public delegate void TrafficRequestAsyncCompletedEvent(object sender, ITrafficRequestAsyncCompletedArgs args);

    public delegate void TrafficRequestProgressChangedEvent(object sender, ITrafficRequestProgressChangedArgs args);

    #endregion

    #region VceLogRequest

    public delegate void VceLogRequestAsyncCompletedEvent(object sender, IVceLogRequestAsyncCompletedArgs args);

    public delegate void VceLogRequestProgressChangedEvent(object sender, IVceLogRequestProgressChangedArgs args);

    /// <summary>
    /// Flags enum: GetMidsAndData is 1 | 2 = 3, so it asks for both the ids and the data.
    /// </summary>
    [FlagsAttribute]
    public enum VceLogRequestProperties
    {
        /// <summary>
        /// Test bits with HasFlag or a mask: GetMidsAndData.HasFlag(GetLogMids) and
        /// GetMidsAndData.HasFlag(GetLogData) are both true, while the value 0 has no name and asks
        /// for neither.
        /// </summary>
        GetLogMids = 1,
        GetLogData = 2,
        GetMidsAndData = (GetLogMids | GetLogData)
    }

    #endregion
}
