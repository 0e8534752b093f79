/*
 * Declares the low-level surface that mirrors a native diagnostic API call for call. Every member
 * returns an ApciDef.ReturnCode instead of a result, and data comes back through out and ref
 * parameters or through StringBuilder and array buffers that the caller allocates. Three setup
 * members pick the transport: a COM port, an RP1210 adapter, or an IConnection. Most node,
 * parameter and test members then take an ApciDef.ComProps by ref. Several queries come as
 * First/Next pairs whose Next member takes no node or ComProps input, so the implementation must
 * keep the enumeration position between calls.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.ApciWrapper
{
	public interface IApci
	{
		/// <summary>
		/// The version is written to the out value, and the return code reports the outcome of the
		/// call.
		/// </summary>
		ApciDef.ReturnCode APCIGetInterfaceVersion(out uint version);
		/// <summary>
		/// The five StringBuilder arguments are output buffers that the callee fills with version
		/// text, so each needs enough capacity before the call. The callback is marshalled as an
		/// unmanaged function pointer, so the delegate instance must stay referenced while native
		/// code may still call it; otherwise the garbage collector can collect it. dsrHandling is a
		/// plain int here, while IApciService takes ApciDef.DsrHandling.
		/// </summary>
		ApciDef.ReturnCode APCIUseRp1210CommunicationEx(int adapterId,
														string protocol,
														int timestampWeight,
														string dllPath,
														string additional,
														uint[] password,
														StringBuilder apciDllVersion,
														StringBuilder rp1210DllVersion,
														StringBuilder rp1210ApiVersion,
														StringBuilder currentFwVersion,
														StringBuilder recommendedFwVersion,
														short clientId,
														[MarshalAs(UnmanagedType.FunctionPtr)] ApciDef.Rp1210ConnectionCallbackDelegate msgCallback,
														int dsrHandling);
		/// <summary>
		/// Same RP1210 setup as the Ex overload, but without the dsrHandling argument and without
		/// the explicit FunctionPtr attribute on the callback.
		/// </summary>
		ApciDef.ReturnCode APCIUseRp1210Communication(int adapterId,
													  string protocol,
													  int timestampWeight,
													  string dllPath,
													  string additional,
													  uint[] password,
													  StringBuilder tmpApciDllVersion,
													  StringBuilder tmpRp1210DllVersion,
													  StringBuilder tmpRp1210ApiVersion,
													  StringBuilder tmpCurrentFwVersion,
													  StringBuilder tmpRecommendedFwVersion,
													  short clientId,
													  ApciDef.Rp1210ConnectionCallbackDelegate statusCallback);
		/// <summary>
		/// Takes an IConnection in place of the adapter id, protocol, timestamp weight, DLL path,
		/// extra settings, client id and callback, and still returns the five version buffers.
		/// </summary>
		ApciDef.ReturnCode APCIUseRp1210CommunicationEx(IConnection connection,
														uint[] password,
														StringBuilder apciDllVersion,
														StringBuilder rp1210DllVersion,
														StringBuilder rp1210ApiVersion,
														StringBuilder currentFwVersion,
														StringBuilder recommendedFwVersion);
		/// <summary>
		/// Registers three delegates for log, unexpected-error and internal-error output; like the
		/// RP1210 callback, they must stay alive for as long as they can be called.
		/// </summary>
		ApciDef.ReturnCode APCISetLogCallbacks(ApciDef.LogMsgCallbackDelegate logMessage,
											   ApciDef.LogUnexpectedErrorCallbackDelegate logUnexpectedError,
											   ApciDef.LogInternalErrorCallbackDelegate logInternalError);
		/// <summary>
		/// Opens a session over the named COM port for the given system; dllVersion is a buffer the
		/// caller sizes and the callee fills.
		/// </summary>
		ApciDef.ReturnCode APCIOpenCommunication(string comPort,
												 string system,
												 uint[] password,
												 StringBuilder dllVersion);
		ApciDef.ReturnCode APCICloseCommunication();
		/// <summary>
		/// clear is a byte flag, not a bool, and comStatus is ref, so the caller's existing struct
		/// is filled in place.
		/// </summary>
		ApciDef.ReturnCode APCIGetCommunicationStatus(byte clear, ref ApciDef.ComStatus comStatus);
		/// <summary>
		/// Returns the first node in midInfo and the total in count. The exclusion list is a uint[]
		/// with its length passed separately in numberOfMidsToExclude, and nodeDetectionTimeMs and
		/// pid243Timeout are separate timeouts.
		/// </summary>
		ApciDef.ReturnCode APCIGetFirstMidExcl(ref ApciDef.ComProps comProps,
											   uint nodeDetectionTimeMs,
											   uint pid243Timeout,
											   out ApciDef.MidInfo midInfo,
											   uint numberOfMidsToExclude,
											   uint[] uintMidsToExclude,
											   out int count);
		/// <summary>
		/// Takes no node or ComProps input, so it continues from the state left by the last
		/// APCIGetFirstMidExcl call.
		/// </summary>
		ApciDef.ReturnCode APCIGetNextMID(out ApciDef.MidInfo pMIDStruct);
		ApciDef.ReturnCode APCIClearFaultCodes(byte mid, ref ApciDef.ComProps comProps);
		/// <summary>
		/// This member and APCIClearSingleExtendedFaultCode have the same signature and take the
		/// same FaultCode struct; only the entry point differs.
		/// </summary>
		ApciDef.ReturnCode APCIClearSingleFaultCode(byte mid, ApciDef.FaultCode faultCode, ref ApciDef.ComProps comProps);
		ApciDef.ReturnCode APCIClearSingleExtendedFaultCode(byte mid, ApciDef.FaultCode faultCode, ref ApciDef.ComProps comProps);
		/// <summary>
		/// All three outputs are ref, so C# requires the caller to assign pulReason and
		/// pulComProvider before the call; the reason text goes into a caller-sized buffer.
		/// </summary>
		ApciDef.ReturnCode APCIGetReasonForNoDSR(ref uint pulReason, ref uint pulComProvider, StringBuilder pszReasonText);
		ApciDef.ReturnCode APCIGetSingleMid(byte mid, ref ApciDef.ComProps comProps, out ApciDef.MidInfo midInfo);
		/// <summary>
		/// The callee writes into dValue, so the array must already have room for the parameter's
		/// values. ulTime is out here but ref in APCIReadStringParameter.
		/// </summary>
		ApciDef.ReturnCode APCIReadNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, double[] dValue, out uint ulTime, ApciDef.Fingerprint fingerPrint);
		ApciDef.ReturnCode APCIReadStringParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, StringBuilder sValue, ref uint ulTime, ApciDef.Fingerprint fingerPrint);
		/// <summary>
		/// dValue is [In] ref, so only the values travel inward. The new fingerprint goes in, and
		/// the fingerprint it replaces comes back in oldFingerPrint.
		/// </summary>
		ApciDef.ReturnCode APCIWriteNumericParameter(ApciDb.ParameterStruct param, [In] ref ApciDef.ComProps comStruct, [In] ref double[] dValue, [In] ApciDef.Fingerprint newFingerPrint, out ApciDef.Fingerprint oldFingerPrint);
		ApciDef.ReturnCode APCIWriteStringParameter(ApciDb.ParameterStruct param, [In] ref ApciDef.ComProps comStruct, [In] StringBuilder sValue, [In] ApciDef.Fingerprint newFingerPrint, out ApciDef.Fingerprint oldFingerPrint);
		/// <summary>
		/// accessMethod is a raw byte; the PPID read members below have no such argument.
		/// </summary>
		ApciDef.ReturnCode APCIReadNumericPID(byte mid, ApciDb.PIDStruct param, ref ApciDef.ComProps comStruct, byte accessMethod, double[] dValue);
		/// <summary>
		/// The string goes into a caller-sized buffer, and length reports how many bytes were
		/// returned.
		/// </summary>
		ApciDef.ReturnCode APCIReadStringPID(byte mid, ApciDb.PIDStruct param, ref ApciDef.ComProps comStruct, byte accessMethod, StringBuilder value, out byte length);
		ApciDef.ReturnCode APCIReadNumericPPID(byte mid, ApciDb.PPIDStruct param, ref ApciDef.ComProps comStruct, double[] dValue);
		ApciDef.ReturnCode APCIReadStringPPID(byte mid, ApciDb.PPIDStruct param, ref ApciDef.ComProps comStruct, StringBuilder value, out byte length);
		/// <summary>
		/// Takes the PID and PPID lists for one node. The APCICheckMonitored members below take
		/// only the node and the PID or PPID, with no ComProps, unlike the direct read members.
		/// </summary>
		ApciDef.ReturnCode APCIStartMonitoringEx(byte mid, List<short> psPidArray, List<short> psPpidArray);
		ApciDef.ReturnCode APCIStopMonitoring(byte mid);
		/// <summary>
		/// dValue is ref to an array, so the caller supplies a non-null array; p1Time is returned
		/// alongside the value.
		/// </summary>
		ApciDef.ReturnCode APCICheckMonitoredNumericPID(byte mid, ApciDb.PIDStruct param, out int p1Time, ref double[] dValue);
		ApciDef.ReturnCode APCICheckMonitoredStringPID(byte mid, ApciDb.PIDStruct param, out int p1Time, StringBuilder value, out byte length);
		ApciDef.ReturnCode APCICheckMonitoredNumericPPID(byte mid, ApciDb.PPIDStruct param, out int p1Time, ref double[] dValue);
		ApciDef.ReturnCode APCICheckMonitoredStringPPID(byte mid, ApciDb.PPIDStruct param, out int p1Time, StringBuilder value, out byte length);
		ApciDef.ReturnCode APCISendRequestForPID(byte mid, short pid, ref ApciDef.ComProps comProps);
		ApciDef.ReturnCode APCISendRequestForPPID(byte mid, short ppid, ref ApciDef.ComProps comProps);
		/// <summary>
		/// Both lengths are bytes, so at most 255 bytes can be described going out or coming back.
		/// puchOutDataLength is ref and must be assigned before the call, and puchOutData is a
		/// caller-allocated array.
		/// </summary>
		ApciDef.ReturnCode APCISendReceive(MailboxFilter.mailboxFilter[] pFilter, byte uchNumberOfFilters, byte[] puchInData, byte uchInDataLength, byte uchPriority, ref ApciDef.ComProps comProps, byte[] puchOutData, ref byte puchOutDataLength);
		/// <summary>
		/// ulTimesToSend and ulTransmissionUpdatePeriod let one call send the same message more
		/// than once.
		/// </summary>
		ApciDef.ReturnCode APCISendMessage(byte[] puchInData, byte uchInDataLength, byte uchPriority, uint ulTimesToSend, uint ulTransmissionUpdatePeriod, ref ApciDef.ComProps comProps);
		/// <summary>
		/// Returns a mailbox handle byte, which the delete, filter, count and get-next members take
		/// as input; rawMailbox is a byte flag.
		/// </summary>
		ApciDef.ReturnCode APCICreateMailbox(uint maxNoOfMessages, byte rawMailbox, out byte mailbox);
		ApciDef.ReturnCode APCIDeleteMailbox(byte mailbox);
		ApciDef.ReturnCode APCIAddMailboxFilter(byte uchMailbox, ref MailboxFilter.mailboxFilter pFilter);
		ApciDef.ReturnCode APCIClearMailboxFilters(byte mailbox);
		/// <summary>
		/// message is a caller-allocated array. The callee returns length, time and csOk, where
		/// csOk is a byte rather than a bool.
		/// </summary>
		ApciDef.ReturnCode APCIGetNextMessage(byte mailbox, byte[] message, out byte length, out uint time, out byte csOk);
		ApciDef.ReturnCode APCISetMailboxCount(byte mailbox, uint count);
		ApciDef.ReturnCode APCIResetTripData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number);
		ApciDef.ReturnCode APCIResetSASData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number);
		ApciDef.ReturnCode APCISetModeForCode(byte mid, byte code, byte mode);
		ApciDef.ReturnCode APCIResetAllCodes();
		
		/// <summary>
		/// Loads a block and writes two part numbers into caller-sized buffers. The Patch*Parameter
		/// members and APCIWritePatchBlockEx take no block argument, so they act on the block the
		/// implementation holds; APCIClearPatchBlock releases it.
		/// </summary>
		ApciDef.ReturnCode APCICreatePatchBlock(byte[] block, int size, StringBuilder mswPartNumber, StringBuilder dst1Partnumber);
		ApciDef.ReturnCode APCIClearPatchBlock();
		ApciDef.ReturnCode APCIPatchNumericParameter(ApciDb.ParameterStruct pParameterStruct, [In]double[] dValue);
		ApciDef.ReturnCode APCIPatchStringParameter(ApciDb.ParameterStruct pParameterStruct, StringBuilder sValue);
		/// <summary>
		/// maxBaudrate caps the transfer rate; APCIWriteBlockEx takes the same cap along with an
		/// explicit block and size.
		/// </summary>
		ApciDef.ReturnCode APCIWritePatchBlockEx(ref ApciDef.ComProps comProps, ApciDef.Fingerprint fingerPrint, uint maxBaudrate);
		ApciDef.ReturnCode APCIWriteBlockEx(byte[] block, int size, ref ApciDef.ComProps comProps, ApciDef.Fingerprint fingerPrint, uint maxBaudrate);
		/// <summary>
		/// Returns details after a failed block write in a StatsFailureStruct.
		/// </summary>
		ApciDef.ReturnCode APCIGetWriteBlockFailureInfo(out ApciDef.StatsFailureStruct statsFailureStruct);
		/// <summary>
		/// [In][Out] makes the marshaller copy the callee's changes back into the caller's array.
		/// </summary>
		ApciDef.ReturnCode APCIClearBlock([In][Out] byte[] data);
		/// <summary>
		/// Reports progress both as a percent and per thousand, with a ProgressStruct for details.
		/// </summary>
		ApciDef.ReturnCode APCICheckWriteBlockProgressEx(out byte percentWorkDone,
														 out uint perThousandWorkDone,
														 out ApciDef.ProgressStruct progressStruct);
		/// <summary>
		/// Returns the fingerprint, a blocking time and a raw response code for the node, type and
		/// id given.
		/// </summary>
		ApciDef.ReturnCode APCIGetFingerprintDateAndBlockingtime(byte uchMid, byte uchType, byte uchId, ref ApciDef.ComProps pComStruct, out ApciDef.Fingerprint pFingerPrint, out byte puchBlockingTime, out byte puchResponseCode);
		/// <summary>
		/// puchTotal is ref, so it must be assigned before the call; one call yields one part
		/// number, selected by uchNumber.
		/// </summary>
		ApciDef.ReturnCode APCIReadSubAssemblyPartNumber(byte uchMID, byte uchType, byte uchNumber, ref ApciDef.ComProps pComStruct, ref byte puchTotal, StringBuilder pszPartNumber);
		ApciDef.ReturnCode APCIReadSubCSWPartNumber(byte uchMID, byte uchCSWNumber, byte uchSubCSWNumber, ref ApciDef.ComProps pComStruct, ref byte puchTotal, StringBuilder pszPartNumber);
		ApciDef.ReturnCode APCIDisableBroadcast(byte uchMID, ref ApciDef.ComProps pComStruct);
		ApciDef.ReturnCode APCIEnableBroadcast(byte uchMID, ref ApciDef.ComProps pComStruct);
		ApciDef.ReturnCode APCICheckBlockEx(byte[] data, out ApciDef.PackageInfo packageInfo);
		ApciDef.ReturnCode APCIEnterEOLMode();
		ApciDef.ReturnCode APCILeaveEOLMode();
		/// <summary>
		/// Returns the total, DSW, MSW and DST statistics together with cswCount.
		/// APCIGetNextWriteBlockStatisticsCSW takes no index, so per-CSW records are read one call
		/// at a time.
		/// </summary>
		ApciDef.ReturnCode APCIGetWriteBlockStatistics(out ApciDef.StatsTotalStruct statsTotalStruct,
													   out ApciDef.StatsDswStruct statsDswStruct,
													   out ApciDef.StatsMswStruct statsMswStruct,
													   out ApciDef.StatsDstStruct statsDstStruct,
													   out byte cswCount);
		ApciDef.ReturnCode APCIGetNextWriteBlockStatisticsCSW(out ApciDef.StatsCswStruct statsCswStruct);
		/// <summary>
		/// numberOfBytes is passed next to the value array, and both go to the node through
		/// ComProps.
		/// </summary>
		ApciDef.ReturnCode APCIProgramNumericPPID(byte uchMID, ApciDb.PPIDStruct ppidStruct, byte numberOfBytes, double[] value, ref ApciDef.ComProps pComStruct);
		ApciDef.ReturnCode APCIProgramStringPPID(byte uchMID, ApciDb.PPIDStruct ppidStruct, StringBuilder value, byte length, ref ApciDef.ComProps pComStruct);
		ApciDef.ReturnCode APCIStartMonitoringMIDs();
		ApciDef.ReturnCode APCIStopMonitoringMIDs();
		/// <summary>
		/// Returns the monitored-node snapshot, which APCIStartMonitoringMIDs and
		/// APCIStopMonitoringMIDs switch on and off.
		/// </summary>
		ApciDef.ReturnCode APCIGetMonitoredMIDs(out ApciDef.MidMonitorStruct midMonitorStruct);
		ApciDef.ReturnCode APCISoftReset(byte uchMid, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, ref ApciDef.ComProps pComStruct);
		/// <summary>
		/// Cache members are keyed by node only; the properties struct is ref, so the caller's copy
		/// can be changed.
		/// </summary>
		ApciDef.ReturnCode APCISetCacheProperties(byte mid, ref ApciDef.CacheProperties cachePropertiesStruct);
		ApciDef.ReturnCode APCISetCacheMode(byte mid, byte mode);
		ApciDef.ReturnCode APCIClearCache(byte mid);
		ApciDef.ReturnCode APCIFreeCache(byte mid);
		/// <summary>
		/// wantTimes is a byte flag. The first fault and the total count come back here, and the
		/// rest come from APCIReadNextFaultCode, which takes no node.
		/// </summary>
		ApciDef.ReturnCode APCIReadFirstFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, out ApciDef.FaultCode faultCode, out int count);
		ApciDef.ReturnCode APCIReadNextFaultCode(out ApciDef.FaultCode faultCode);
		ApciDef.ReturnCode APCIReadFirstExtendedFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, out ApciDef.FaultCode faultCode, out int count);
		ApciDef.ReturnCode APCIReadNextExtendedFaultCode(out ApciDef.FaultCode faultCode);
		/// <summary>
		/// puchResponseCode and puchOutDataLength are ref and must be assigned beforehand, while
		/// puchOutData is out, so the callee supplies the array.
		/// </summary>
		ApciDef.ReturnCode APCITestExecuteTest(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, [In] byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, out byte[] puchOutData, ref byte puchOutDataLength);
		ApciDef.ReturnCode APCITestGetTestResult(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, ref byte puchResponseCode, out byte[] puchOutData,ref byte puchOutDataLength);
		ApciDef.ReturnCode APCITestExchangeData(byte uchMID, ref ApciDef.ComProps pComStruct, [In] byte[] puchInData, byte uchInDataLength, out byte[] puchOutData,ref byte puchOutDataLength);
		ApciDef.ReturnCode APCITestControlOutput(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, [In] byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, out byte[] puchOutData,ref byte puchOutDataLength);
		ApciDef.ReturnCode APCITestGetStatusInput(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, [In] byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, out byte[] puchOutData,ref byte puchOutDataLength);
		ApciDef.ReturnCode APCISetECUInNormalMode(byte uchMID, ref ApciDef.ComProps pComStruct);
		/// <summary>
		/// puchCount is ref. Later nodes come from APCIVCEGetNextLogMID, which takes only the
		/// struct to fill.
		/// </summary>
		ApciDef.ReturnCode APCIVCEGetFirstLogMID(ref ApciDef.VceMidStruct pVCEMIDStr, ref ApciDef.ComProps pComStruct, ref byte puchCount);
		ApciDef.ReturnCode APCIVCEGetNextLogMID(ref ApciDef.VceMidStruct pVCEMIDStr);
		/// <summary>
		/// ulArraySize bounds the request, and pLogDataInfo is updated in place;
		/// APCIVCEGetNextLogData continues with the same ComProps and size.
		/// </summary>
		ApciDef.ReturnCode APCIVCEGetFirstLogData(byte uchMID, ref ApciDef.ComProps pComStruct, uint ulArraySize, ref ApciDef.VceLogXStruct pLogDataInfo, out byte[] puchLogData);
		ApciDef.ReturnCode APCIVCEGetNextLogData(ref ApciDef.ComProps pComStruct, uint ulArraySize, ref ApciDef.VceLogXStruct pLogDataInfo, out byte[] puchLogData);
	}
}
