/*
 * Checks the port and the monitoring authorization, then passes ECU monitoring calls to the port's
 * Monitor object, which holds the monitoring state. StartMonitoringEx must run for a MID before
 * CheckMonitoredPid or CheckMonitoredPpid can read its values, and StartMonitoringMids must run
 * before GetMonitoredMids. The value readers choose their output by conversion format: bFormat 0
 * or 2 fills a double array, and bFormat 1 fills a StringBuilder. The two request methods build
 * one PID or PPID request and send it without waiting for a reply.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.ApciWrapper.Communication;
// ReSharper disable InlineOutVariableDeclaration

namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
	/// <summary>
	/// Utility class which can be called for ECU monitor handling.
	/// </summary>
	internal static class MonitorHandler
	{
        /// <summary>
        /// Put into p1Time before any check, so every early return of the value readers reports -1.
        /// </summary>
        private const int UninitializedP1Time = -1;

        /// <summary>
        /// This function starts the monitoring of the requested Mid and list of requested PIDs and PPIDs.
        /// </summary>
        /// <param name="myPort">Specifies Port object.</param>
        /// <param name="mid">Communication Module Identification number of ECU which will be monitored. The identification number gets a value from 0 to 255.</param>
        /// <param name="pids">PIDs to request and monitor</param>
        /// <param name="ppids">PPIDs to request and monitor</param>
        /// <returns><see cref="ApciDef.ReturnCode"/></returns>
        internal static ApciDef.ReturnCode StartMonitoringEx(Port myPort, byte mid, List<short> pids, List<short> ppids)
		{
			// Every method tests the port first and the authorization switch second, so a null
			// port gives APCI_ERR_UNINITIALIZED even when monitoring is disabled.
			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// The monitor's result, including its own return codes, is passed straight back.
			return myPort.Monitor.Start(mid, pids, ppids);
		}

		/// <summary>
		/// Stop monitoring of Mid, PIDs and PPIDs that was requested with StartMonitoringEx().
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="mid">The monitored Communication Module Identification (MID) value</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode StopMonitoring(Port myPort, byte mid)
		{
			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			return myPort.Monitor.Stop(mid);
		}

		/// <summary>
		/// This function enables background monitoring of MIDs. The received MIDs can be retrieved by the function GetMonitoredMids().
		/// The monitoring can be stopped anytime by the function StopMonitoringMids().
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode StartMonitoringMids(Port myPort)
		{
			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			return myPort.Monitor.StartMonitoringMids();
		}

		/// <summary>
		/// This function stops the background monitoring of MIDs
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode StopMonitoringMids(Port myPort)
		{
			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			return myPort.Monitor.StopMonitoringMids();
		}

		/// <summary>
		/// This function can be called to retrieve a list of all the MIDs that has been received when the background monitor has been started in the function StartMonitoringMids().
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="midMonitorStruct">List of all the MIDs that has been received</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode GetMonitoredMids(Port myPort, out ApciDef.MidMonitorStruct midMonitorStruct)
		{
			// midMonitorStruct is null on the early returns; otherwise it holds what the monitor
			// supplies.
			midMonitorStruct = null;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			return myPort.Monitor.GetMonitoredMids(out midMonitorStruct);
		}
        /// <summary>
        /// Returns the latest monitored single PID value for a specified MID address.
        /// This function requires that the MID has been monitored by calls to StartMonitoringEx() before it is called.
        /// The time of the P1 is set to -1 if the response is not available. 
        /// </summary>
        /// <param name="myPort">Specifies Port object.</param>
        /// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
        /// <param name="pidStruct">PID value structure describing the PID and its conversion.</param>
        /// <param name="p1Time">P1 time in milliseconds for monitored PID</param>
        /// <param name="pdValue">The latest monitored single PID value for a specified MID address.</param>
        /// <returns><see cref="ApciDef.ReturnCode"/></returns>
        internal static ApciDef.ReturnCode CheckMonitoredPid(Port myPort, byte mid, ApciDb.PIDStruct pidStruct, out int p1Time, double[] pdValue)
		{
			p1Time = UninitializedP1Time;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// Numeric reads accept only formats 0 and 2. A null struct or format 1 gives
			// APCI_ERR_MISSING_CONVERSION before the monitor is asked.
			if (pidStruct is null || (pidStruct.bFormat != 0 && pidStruct.bFormat != 2))
			{
				return ApciDef.ReturnCode.APCI_ERR_MISSING_CONVERSION;
			}

			var conversionDefinition = new ConversionDefinition(pidStruct);

			// isPpid false has the monitor treat the number as a PID, and the text output is null
			// because only pdValue is filled here.
			return myPort.Monitor.CheckPid(mid: mid,
				pid: pidStruct.sPIDNumber,
				definition: conversionDefinition,
				isPpid: false,
				p1Time: out p1Time,
				value: pdValue,
				pszValue: null);
		}

		/// <summary>
		/// Returns the latest monitored single PID value as text for a specified MID address.
		/// This function requires that the MID has been monitored by calls to StartMonitoringEx() before it is called.
		/// The time of the P1 is set to -1 if the response is not available. 
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="pidStruct">PID value structure describing the PID and its conversion.</param>
		/// <param name="p1Time">P1 time in milliseconds for monitored PID</param>
		/// <param name="pszValue">The latest monitored single PID value for a specified MID address.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode CheckMonitoredPid(Port myPort, byte mid, ApciDb.PIDStruct pidStruct, out int p1Time, System.Text.StringBuilder pszValue)
		{
			p1Time = UninitializedP1Time;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// The text variant needs a non-null builder and format 1; any other case gives
			// APCI_ERR_MISSING_CONVERSION before the monitor is asked.
			if (pszValue == null || pidStruct is null || pidStruct.bFormat != 1)
			{
				return ApciDef.ReturnCode.APCI_ERR_MISSING_CONVERSION;
			}

			var conversionDefinition = new ConversionDefinition(pidStruct);

			// Same PID lookup as the numeric read, but the value arrives as text in pszValue and
			// the double array is null.
			return myPort.Monitor.CheckPid(mid: mid,
				pid: pidStruct.sPIDNumber,
				definition: conversionDefinition,
				isPpid: false,
				p1Time: out p1Time,
				value: null,
				pszValue: pszValue);
		}

		/// <summary>
		/// Returns the latest monitored single PPID value for a specified MID address.
		/// This function requires that the MID has been monitored by calls to StartMonitoringEx() before it is called.
		/// The time of the P1 is set to -1 if the response is not available. 
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="ppidStruct">PPID value structure describing the PPID and its conversion.</param>
		/// <param name="p1Time">P1 time in milliseconds for monitored PPID</param>
		/// <param name="pdValue">The latest monitored single PPID value for a specified MID address.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode CheckMonitoredPpid(Port myPort, byte mid, ApciDb.PPIDStruct ppidStruct, out int p1Time, double[] pdValue)
		{
			p1Time = UninitializedP1Time;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// Same format rule as the numeric PID read, applied to the PPID struct.
			if (ppidStruct is null || (ppidStruct.bFormat != 0 && ppidStruct.bFormat != 2))
			{
				return ApciDef.ReturnCode.APCI_ERR_MISSING_CONVERSION;
			}

			var conversionDefinition = new ConversionDefinition(ppidStruct);

			// The PPID number goes through the same pid argument, and isPpid true tells the
			// monitor which kind it is.
			return myPort.Monitor.CheckPid(mid: mid,
				pid: ppidStruct.sPPIDNumber,
				definition: conversionDefinition,
				isPpid: true,
				p1Time: out p1Time,
				value: pdValue,
				pszValue: null);
		}

		/// <summary>
		/// Returns the latest monitored single PPID value as text for a specified MID address.
		/// This function requires that the MID has been monitored by calls to StartMonitoringEx() before it is called.
		/// The time of the P1 is set to -1 if the response is not available.
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="ppidStruct">PPID value structure describing the PPID and its conversion.</param>
		/// <param name="p1Time">P1 time in milliseconds for monitored PPID</param>
		/// <param name="pszValue">The latest monitored single PPID value for a specified MID address.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode CheckMonitoredPpid(Port myPort, byte mid, ApciDb.PPIDStruct ppidStruct, out int p1Time, System.Text.StringBuilder pszValue)
		{
			p1Time = UninitializedP1Time;

			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// Same builder and format 1 rule as the PID text read.
			if (pszValue == null || ppidStruct is null || ppidStruct.bFormat != 1)
			{
				return ApciDef.ReturnCode.APCI_ERR_MISSING_CONVERSION;
			}

			var conversionDefinition = new ConversionDefinition(ppidStruct);

			return myPort.Monitor.CheckPid(mid: mid,
				pid: ppidStruct.sPPIDNumber,
				definition: conversionDefinition,
				isPpid: true,
				p1Time: out p1Time,
				value: null,
				pszValue: pszValue);
		}

		/// <summary>
		/// Utility method for sending request to ECU for PID information, useful for monitored systems.
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="pid">PID number to request.</param>
		/// <param name="pComStruct">Setup structure for how the PID request should be sent.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode ApciSendRequestForPid(Port myPort, byte mid, short pid, ApciDef.ComProps pComStruct)
		{
			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// The PID is split into a page of 256 numbers and a position on it, and pages above 1
			// (PID 512 and up) are rejected. PID 300 gives page 1, position 44 and the message
			// 0xAC, 0xFF, 0x80, 44, MID, while PID 243 gives 0xAC, 0x80, 0xF3, MID.
			byte pidPage = (byte)(pid / 256);
			byte pidPos = (byte)(pid % 256);

			if (pidPage > 1)
			{
				return ApciDef.ReturnCode.APCI_ERR_MISSING_CONVERSION;
			}

			var pidRequest = new List<byte> { 0xAC };
			if (pidPage == 1)
			{
				pidRequest.Add(0xFF);
			}

			pidRequest.Add(0x80);
			pidRequest.Add(pidPos);
			pidRequest.Add(mid);

			// Mailbox 255 with no wanted answers, as for the one-way sends in MidHandler: this
			// method only sends and never reads a reply.
			var pSendBuffer = new J1587SendMessage(pidRequest.ToArray(), 1)
			{
				MailboxNumber = 255,
				NumberOfWantedAnswers = 0,
			};

			ApciDef.ReturnCode outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
			// 255 is kept because a byte increment would wrap it to 0. Any other count gains one
			// attempt, and only APCI_ERR_PENDING repeats the send.
			byte retry = pComStruct.numberOfRetries;

			// only increment retry counter if it is not set to infinity
			if (retry != 255)
			{
				retry++;
			}

			for (; outCode == ApciDef.ReturnCode.APCI_ERR_PENDING && retry > 0; retry--)
			{
				myPort.SetSendTimeout(pSendBuffer, pComStruct.sendTimeout);
				outCode = myPort.SendMessage(pSendBuffer);
			}

			return outCode;
		}

		/// <summary>
		/// Utility method for sending request to ECU for PPID information, useful for monitored systems.
		/// </summary>
		/// <param name="myPort">Specifies Port object.</param>
		/// <param name="mid">Communication Module Identification number which add the possibility to make the ECUs distinguishable. The identification number gets a value from 0 to decimal 255.</param>
		/// <param name="ppid">PPID number to request.</param>
		/// <param name="pComStruct">Setup structure for how the PPID request should be sent.</param>
		/// <returns><see cref="ApciDef.ReturnCode"/></returns>
		internal static ApciDef.ReturnCode ApciSendRequestForPpid(Port myPort, byte mid, short ppid, ApciDef.ComProps pComStruct)
		{
			if (myPort == null)
			{
				return ApciDef.ReturnCode.APCI_ERR_UNINITIALIZED;
			}

			if (!Authorization.ENABLE_MONITORING)
			{
				return ApciDef.ReturnCode.APCI_ERR_NOT_ALLOWED;
			}

			// Pages 0 to 7 each map to their own command byte, so PPIDs 0 to 2047 are accepted and
			// higher ones give APCI_ERR_MISSING_CONVERSION. For example, PPID 520 is page 2,
			// position 8, sent with command 0xD2.
			byte ppidPage = (byte)(ppid / 256);
			byte ppidPos = (byte)(ppid % 256);

			byte pcmdCommand;
			switch (ppidPage)
			{
				case 0:
					pcmdCommand = 0xD4;
					break;
				case 1:
					pcmdCommand = 0xD3;
					break;
				case 2:
					pcmdCommand = 0xD2;
					break;
				case 3:
					pcmdCommand = 0xDE;
					break;
				case 4:
					pcmdCommand = 0xF5;
					break;
				case 5:
					pcmdCommand = 0xF6;
					break;
				case 6:
					pcmdCommand = 0xF7;
					break;
				case 7:
					pcmdCommand = 0xF8;
					break;
				default:
					return ApciDef.ReturnCode.APCI_ERR_MISSING_CONVERSION;
			}

			// PID 254 message to the MID. The 4 counts the bytes after it: command, 0x80, position
			// and the MID again.
			var pSendBuffer = new J1587SendMessage(
				new byte[]
				{
					0xAC,
					0xFE,
					mid,
					4,
					pcmdCommand,
					0x80,
					ppidPos,
					mid,
				}, 1)
			{
				MailboxNumber = 255,
				NumberOfWantedAnswers = 0
			};

			ApciDef.ReturnCode outCode = ApciDef.ReturnCode.APCI_ERR_PENDING;
			// Same retry adjustment and pending-only repeat as the PID request.
			byte retry = pComStruct.numberOfRetries;

			// only increment retry counter if it is not set to infinity
			if (retry != 255)
			{
				retry++;
			}

			for (; outCode == ApciDef.ReturnCode.APCI_ERR_PENDING && retry > 0; retry--)
			{
				myPort.SetSendTimeout(pSendBuffer, pComStruct.sendTimeout);
				outCode = myPort.SendMessage(pSendBuffer);
			}

			return outCode;
		}
	}
}
