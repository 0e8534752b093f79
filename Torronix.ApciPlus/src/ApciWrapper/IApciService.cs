/*
 * Declares the higher-level service around an IApci reached through SetApci. Members return
 * values, strings, enums and arrays directly instead of ReturnCode and caller-sized buffers, and
 * most ComProps arguments are passed by value. First/Next pairs from IApci appear here as single
 * calls that return arrays: GetAllMids, ReadAllFaults, ReadAllExtendedFaults and GetAllVceLogMids.
 * Bools and enums such as ApciDef.DsrHandling replace byte and int flags, and no ReturnCode
 * appears in these signatures.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Rp1210;
using Torronix.ApciPlus.Tea2;

namespace Torronix.ApciPlus.ApciWrapper
{
	public interface IApciService
	{
		/// <summary>
		/// Has both a getter and a setter, so the IApci the service uses can be replaced after
		/// construction.
		/// </summary>
		IApci SetApci { get; set; }

		/// <summary>
		/// The DLL version comes back as an out string, not a caller-sized StringBuilder.
		/// </summary>
		void OpenCommunication(string comPort, string system, uint[] password, out string dllVersion);
		void CloseCommunication();
		/// <summary>
		/// Returns the ComStatus instead of filling a ref struct; clear stays a byte flag.
		/// </summary>
		ApciDef.ComStatus GetCommunicationStatus(byte clear);
		/// <summary>
		/// Packs the reason code, provider code and text that IApci returns separately into one
		/// ReasonForNoDsr value.
		/// </summary>
		ApciDef.ReasonForNoDsr GetReasonForNoDsr();
		void ClearFaultCodes(byte mid, ApciDef.ComProps comProps);
		void ClearSingleFaultCode(byte mid, ApciDef.FaultCode faultCode, ApciDef.ComProps comProps);
		void ClearSingleExtendedFaultCode(byte mid, ApciDef.FaultCode faultCode, ApciDef.ComProps comProps);
		void ResetSASData(byte mid, ApciDef.ComProps comProvider, byte type, byte number);
		void ResetTripData(byte mid, ApciDef.ComProps comProvider, byte type, byte number);
		void SetModeForCode(byte mid, byte code, byte mode);
		void ResetAllCodes();

		ApciDef.MidInfo GetSingleMid(byte mid, ApciDef.ComProps comProps);
		/// <summary>
		/// midsToExclude is a byte[], while IApci takes a uint[] plus a separate count.
		/// </summary>
		ApciDef.MidInfo[] GetAllMids(ApciDef.ComProps comProps, NodeRequestCustomTimeouts timeouts, byte[] midsToExclude);
		/// <summary>
		/// wantTimes is a bool here and a byte in IApci.
		/// </summary>
		ApciDef.FaultCode[] ReadAllFaults(byte mid, ApciDef.ComProps comProps, bool wantTimes);
		ApciDef.FaultCode[] ReadAllExtendedFaults(byte mid, ApciDef.ComProps comProps, bool wantTimes);

		/// <summary>
		/// Returns an ApciDef.State instead of a ReturnCode.
		/// </summary>
		ApciDef.State WriteBlockEx(byte[] data, ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, uint maxBaudrate);
		/// <summary>
		/// Returns the resulting array instead of relying on the [In][Out] copy-back of the IApci
		/// member.
		/// </summary>
		byte[] ClearBlock(byte[] data);
		
		void CreatePatchBlock(byte[] block, int size, StringBuilder mswPartNumber, StringBuilder dst1Partnumber);
		void ClearPatchBlock();
		void PatchNumericParameter(ApciDb.ParameterStruct pParameterStruct, double[] dValue);
		void PatchStringParameter(ApciDb.ParameterStruct pParameterStruct, StringBuilder sValue);
		ApciDef.State WritePatchBlockEx(ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, uint maxBaudrate);
		/// <summary>
		/// Returns an ApciDef.Progress value, while IApci reports a percent and a per-thousand
		/// figure.
		/// </summary>
		ApciDef.Progress CheckWriteBlockProgressEx(out ApciDef.ProgressStruct progressStruct);
		
		/// <summary>
		/// comProps and newFingerprint are ref here, unlike most members of this interface, so the
		/// callee can change the caller's copies.
		/// </summary>
		void WriteNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comProps, double[] value, ref ApciDef.Fingerprint newFingerprint, out ApciDef.Fingerprint oldFingerPrint);
		void WriteStringParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comProps, StringBuilder sValue, ref ApciDef.Fingerprint newFingerprint, out ApciDef.Fingerprint oldFingerPrint);
		/// <summary>
		/// time and fingerprint are ref, so the caller must assign them before the call.
		/// </summary>
		double[] ReadNumericParameter(ApciDb.ParameterStruct pstruct, ApciDef.ComProps comProps, ref uint time, ref ApciDef.Fingerprint fingerPrint);
		string ReadStringParameter(ApciDb.ParameterStruct pstruct, ApciDef.ComProps props, ref uint time, ref ApciDef.Fingerprint fingerprint);
		
		double[] ReadNumericPid(byte mid, ApciDb.PIDStruct param, ApciDef.ComProps comProps, byte accessMethod);
		string ReadStringPid(byte mid, ApciDb.PIDStruct param, ApciDef.ComProps comProps, byte accessMethod);
		double[] ReadNumericPpid(byte mid, ApciDb.PPIDStruct param, ApciDef.ComProps comProps);
		string ReadStringPpid(byte mid, ApciDb.PPIDStruct param, ApciDef.ComProps comProps);
		/// <summary>
		/// Takes no part number index, so all part numbers come back as an array; IApci returns one
		/// per call plus a total.
		/// </summary>
		string[] ReadSubAssemblyPartNumber(byte mid, byte type, ApciDef.ComProps props);
		string[] ReadSubCSWPartNumber(byte mid, byte cswNumber, ApciDef.ComProps props);

		/// <summary>
		/// Returns the response code as an enum and gives back the fingerprint as an IFingerprint.
		/// </summary>
		ApciDef.ResponseCode GetFingerprintDateAndBlockingtime(byte mid, byte type, byte id, ApciDef.ComProps comProps, out IFingerprint fingerprint, out byte blockingTime);
		void StartMonitoringEx(byte mid, List<short> psPidArray, List<short> psPpidArray);
		void StopMonitoring(byte mid);
		void StartMonitoringMids();
		void StopMonitoringMids();
		
		ApciDef.MidMonitorStruct GetMonitoredMids();
		double[] CheckMonitoredNumericPid(byte mid, ApciDb.PIDStruct param, out int p1Time);
		double[] CheckMonitoredNumericPpid(byte mid, ApciDb.PPIDStruct param, out int p1Time);
		string CheckMonitoredStringPid(byte mid, ApciDb.PIDStruct param, out int p1Time);
		string CheckMonitoredStringPpid(byte mid, ApciDb.PPIDStruct param, out int p1Time);
		/// <summary>
		/// props is ref here, unlike most ComProps arguments in this interface.
		/// </summary>
		void SendRequestForPid(byte mid, short pid, ref ApciDef.ComProps props);
		void SendRequestForPpid(byte mid, short pid, ref ApciDef.ComProps props);
		/// <summary>
		/// Same outputs as APCIGetWriteBlockStatistics, minus the return code;
		/// GetNextWriteBlockStatisticsCsw then reads the per-CSW records.
		/// </summary>
		void GetWriteBlockStatistics(out ApciDef.StatsTotalStruct statsTotalStruct,
									 out ApciDef.StatsDswStruct statsDswStruct,
									 out ApciDef.StatsMswStruct statsMswStruct,
									 out ApciDef.StatsDstStruct statsDstStruct,
									 out byte cswCount);
		void GetNextWriteBlockStatisticsCsw(out ApciDef.StatsCswStruct statsCswStruct);
		void SetCacheProperties(byte mid, ApciDef.CacheProperties cachePropertiesStruct);
		void SetCacheMode(byte mid, byte mode);
		void ClearCache(byte mid);
		void FreeCache(byte mid);

		/// <summary>
		/// responseCode, outData and outDataLength are all ref, so the caller must pass assigned
		/// values, and the callee may replace outData with a new array.
		/// </summary>
		void ExecuteTest(byte mid,
						 ApciDef.ComProps comProps,
						 ApciDb.TestInfo testInfo,
						 ApciDef.Fingerprint fingerprint,
						 byte[] inData,
						 byte inDataLength,
						 ref byte responseCode,
						 ref byte[] outData,
						 ref byte outDataLength);
		/// <summary>
		/// Takes no input data, unlike ExecuteTest, but returns the response code and output the
		/// same way.
		/// </summary>
		void GetTestResult(byte mid,
						   ApciDef.ComProps comProps,
						   ApciDb.TestInfo testInfo,
						   ApciDef.Fingerprint fingerprint,
						   ref byte responseCode,
						   ref byte[] outData,
						   ref byte outDataLength);
		void ExchangeData(byte mid, ApciDef.ComProps comProps, byte[] inData, byte inDataLength, ref byte[] outData, ref byte outDataLength);
		void ControlOutput(byte mid,
						   ApciDef.ComProps comProps,
						   ApciDb.TestInfo testInfo,
						   ApciDef.Fingerprint fingerprint,
						   byte[] inData,
						   byte inDataLength,
						   ref byte responseCode,
						   ref byte[] outData,
						   ref byte outDataLength);
		void GetStatusInput(byte mid,
							ApciDef.ComProps comProps,
							ApciDb.TestInfo testInfo,
							ApciDef.Fingerprint fingerprint,
							byte[] inData,
							byte inDataLength,
							ref byte responseCode,
							ref byte[] outData,
							ref byte outDataLength);
		/// <summary>
		/// Overload without the login status report.
		/// </summary>
		void SetEcuNormalMode(byte mid, ApciDef.ComProps comProps);
		/// <summary>
		/// Send the command to set the ecu back in normal mode. This will also attempt to check the login status
		/// which occationally might fail what will be reported using the bool out parameter
		/// </summary>
		/// <param name="mid"></param>
		/// <param name="comProps"></param>
		/// <param name="loginStatusUnknown">true if it is unsure what the login status is</param>
		void SetEcuNormalMode(byte mid, ApciDef.ComProps comProps, out bool loginStatusUnknown);
		void EnableBroadcast(byte mid, ApciDef.ComProps comProps);
		void DisableBroadcast(byte mid, ApciDef.ComProps comProps);

		/// <summary>
		/// Returns the PackageInfo directly instead of through an out parameter.
		/// </summary>
		ApciDef.PackageInfo CheckBlockEx(byte[] data);
		void EnterEOLMode();
		void LeaveEOLMode();
		
		void SoftReset(byte mid, ApciDb.TestInfo testInfo, ApciDef.Fingerprint fingerprint, ApciDef.ComProps comProps);
		void ProgramNumericPpid(byte mid, ApciDb.PPIDStruct ppidStruct, byte numberOfBytes, double[] value, ApciDef.ComProps comProps);
		void ProgramStringPpid(byte mid, ApciDb.PPIDStruct ppidStruct, StringBuilder value, byte length, ApciDef.ComProps comProps);

		/// <summary>
		/// dsrHandling is the ApciDef.DsrHandling enum where IApci takes an int, and the version
		/// strings come back as out strings.
		/// </summary>
		void UseRp1210Communication(int adapterId,
									string protocol,
									int timestampWeight,
									string dllPath,
									string additional,
									uint[] password,
									out string apciDllVersion,
									out string rp1210DllVersion,
									out string rp1210ApiVersion,
									out string currentFwVersion,
									out string recommendedFwVersion,
									short clientId,
		                            ApciDef.Rp1210ConnectionCallbackDelegate statusCallback,
									ApciDef.DsrHandling dsrHandling);

		/// <summary>
		/// Same setup from an IConnection, without a callback or dsrHandling.
		/// </summary>
		void UseRp1210Communication(IConnection connection,
		                            uint[] password,
		                            out string apciDllVersion,
		                            out string rp1210DllVersion,
		                            out string rp1210ApiVersion,
		                            out string currentFwVersion,
		                            out string recommendedFwVersion);


		// VCE
		VceLogData VCEGetFirstLogData(byte mid, ApciDef.ComProps comProps, uint maxNumberOfLogEntries);
		/// <summary>
		/// Takes mid and comProps as well, unlike APCIVCEGetNextLogData; maxNumberOfLogEntries
		/// bounds how many entries one call asks for.
		/// </summary>
		VceLogData VCEGetNextLogData(byte mid, ApciDef.ComProps comProps, uint maxNumberOfLogEntries);
		/// <summary>
		/// Alongside the array, hands back an out list of exceptions.
		/// </summary>
		VceLogMid[] GetAllVceLogMids(ApciDef.ComProps comProps, out List<Exception> errors);

		// J1939
		byte[] SendReceive(MailboxFilter.mailboxFilter[] pFilter, byte[] puchInData, byte uchPriority, ref ApciDef.ComProps comProps);
		void SendMessage(byte[] puchInData, byte uchPriority, uint ulTimesToSend, uint ulTransmissionUpdatePeriod, ref ApciDef.ComProps comProps);
		byte CreateMailbox(uint maxNoOfMessages, byte rawMailbox);
		void DeleteMailbox(byte mailbox);
		/// <summary>
		/// Returns the message, length, time and checksum flag as one J1587ReceiveMessage.
		/// </summary>
		J1587ReceiveMessage GetNextMessage(byte mailbox);
		void SetMailboxCount(byte mailbox, uint count);
		/// <summary>
		/// Takes a MailboxFilter object by value, where IApci takes a ref mailboxFilter struct.
		/// </summary>
		void AddMailboxFilter(byte mailbox, MailboxFilter filter);
		void ClearMailboxFilters(byte mailbox);
	}
}
