/*
 * Every public method takes one static lock, calls the IApci implementation held in APCI once (or
 * as a first/next series), and turns any return code other than OK into an exception that is
 * logged and thrown in one expression. When the code is NoP2Detected, most methods first ask
 * GetReasonForNoDsr for details and throw ApciNoDsrException if a reason comes back; otherwise
 * they throw a plain ApciException tagged with the function. Opening a link, directly or through
 * RP1210, runs open, then VerifyVersion, then InitLogging, and the two later steps close the link
 * again if they fail. Enumerations of MIDs, fault codes and log MIDs read a count from a first
 * call and pull the rest while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.ApciWrapper
{
	/// <summary>
	/// Singleton wrapper: the constructor is private and the only instance is the static Service
	/// property. Every caller therefore shares the same APCI implementation, log dispatcher and
	/// lock.
	/// </summary>
	internal class ApciService : IApciService
	{
		/// <summary>
		/// Minimum DLL version accepted by VerifyVersion. VersionChecker.VerifyVersionsAtleast
		/// passes any reported version at or above it, so only a lower reported version is
		/// rejected.
		/// </summary>
		internal static string expectedDllVersion = "0.39.16.0";
		/// <summary>
		/// Interface version that GetInterfaceVersion must report exactly. VerifyVersion rejects
		/// both lower and higher values.
		/// </summary>
		public static uint ExpectedInterfaceVersion = 11;
		private const int MinNumericReadPidAndPpidSize = 260;   // Length is type (2 bytes), number of data (2 bytes), data (256 bytes == 2x128 matrix)
		private const int MinStringReadPidAndPpidSize = 256;	// Length is type (2 bytes), number of data (2 bytes), data (256 bytes == 2x128 array)
		/// <summary>
		/// log.Both.Error returns the exception it is given, which is why every failure path can be
		/// written as a single throw log.Both.Error(...) statement.
		/// </summary>
		private static readonly DoubleLog log = new DoubleLog(typeof(ApciService));
		/// <summary>
		/// Static, so it serialises every call on the one instance. C# locks are re-entrant, which
		/// lets VerifyVersion, CloseCommunication and GetReasonForNoDsr take it again while an
		/// outer method already holds it.
		/// </summary>
		private static object lockObject = new object();
		/// <summary>
		/// Defaults to ApciPorted. SetApci can swap in another IApci, and IsApciPorted then decides
		/// whether version checks run and which RP1210 route UseRp1210Communication takes.
		/// </summary>
		private IApci APCI = new ApciPorted();
		/// <summary>
		/// Created once per service, so the three callback delegates passed to APCISetLogCallbacks
		/// stay referenced by this field for as long as the service exists.
		/// </summary>
		private readonly LogDispatcher logDispatcher = new LogDispatcher();

		/// <summary>
		/// Routes the interface's logging callbacks. Traffic frames go to the separate "J1587"
		/// traffic log, and unexpected or internal error texts go to the main log as fatal
		/// exceptions.
		/// </summary>
		internal class LogDispatcher
		{
			private static readonly DoubleLog trafficLog = new DoubleLog("J1587");
			public ApciDef.LogMsgCallbackDelegate LogMessage { get; private set; }
			public ApciDef.LogUnexpectedErrorCallbackDelegate LogUnexpectedError { get; private set; }
			public ApciDef.LogInternalErrorCallbackDelegate LogInternalError { get; private set; }

			/// <summary>
			/// Each delegate is created once here and exposed through a property, so StartLogging
			/// registers the same instances every time it runs.
			/// </summary>
			public LogDispatcher()
			{
				LogMessage = InternalLogMessage;
				LogUnexpectedError = InternalLogUnexpectedError;
				LogInternalError = InternalLogInternalError;
			}

			/// <summary>
			/// Only wraps the raw arguments in a SaeJ1708Message; the trace text is produced by
			/// that object's ToString.
			/// </summary>
			internal static void InternalLogMessage(byte[] message, byte messageLength, uint startTime, byte csOk)
			{
				trafficLog.Both.Traffic(new SaeJ1708Message(message, messageLength, startTime, csOk));
			}

			/// <summary>
			/// Error text from the interface is wrapped in ApciUnexpectedErrorException and logged
			/// as fatal. Nothing is thrown back to whoever invoked the callback.
			/// </summary>
			private static void InternalLogUnexpectedError(string message)
			{
				log.Both.Fatal(new ApciUnexpectedErrorException(message));
			}

			/// <summary>
			/// Works like InternalLogUnexpectedError but wraps the text in
			/// ApciInternalErrorException, so the two error sources can be told apart in the log.
			/// </summary>
			private static void InternalLogInternalError(string message)
			{
                log.Both.Fatal(new ApciInternalErrorException(message));
            }
        }

		/// <summary>
		/// Holds one logged bus frame and formats it as a trace line made of the start time, a
		/// checksum marker and the formatted message bytes.
		/// </summary>
		internal class SaeJ1708Message
		{
			/// <summary>
			/// Shared by all instances and passed straight to ByteArrayStringFormatter as its
			/// format switch.
			/// </summary>
			private static bool IsHexFormat;

			private byte[] message;
			private byte messageLength;
			private uint startTime;
			private bool isChecksumOk;

			public SaeJ1708Message(byte[] message, byte messageLength, uint startTime, byte csOk)
			{
				this.message = message;
				this.messageLength = messageLength;
				this.startTime = startTime;
				// Any non-zero csOk counts as a good checksum; only 0 marks a bad one.
				this.isChecksumOk = csOk != 0;
			}

			private string FormatChecksum()
			{
				return isChecksumOk ? "-" : "+";
			}

			private string FormatMessage()
			{
				return ByteArrayStringFormatter.ByteArrayToFormattedString(message, messageLength, IsHexFormat, false);
			}

			public override string ToString()
			{
				// Example: start time 1200 with a good checksum gives "TM 1200 -" followed by the
				// formatter's rendering of the message bytes.
				return String.Format("TM {0} {1} {2}", startTime, FormatChecksum(), FormatMessage());
			}
		}

		/// <summary>
		/// Private, so the static Service property holds the only instance.
		/// </summary>
		private ApciService()
		{
		}

		/// <summary>
		/// Initialised with the type, so the single instance exists before the first member access.
		/// </summary>
		public static ApciService Service { get; } = new ApciService();

		/// <summary>
		/// Reads or replaces the implementation used by every later call. A replacement does not
		/// close a link opened through the previous implementation.
		/// </summary>
		public IApci SetApci
		{
			get
			{
				return APCI;
			}
			set
			{
				APCI = value;
			}
		}

		/// <summary>
		/// True while the default implementation is in place. It becomes false once an IApci of
		/// another type is assigned through SetApci.
		/// </summary>
		public bool IsApciPorted
		{
			get
			{
				return APCI is ApciPorted;
			}
		}

		/// <summary>
		/// The version comes back through the out parameter, and any non-OK code becomes an
		/// ApciException tagged GetInterfaceVersion. VerifyVersion calls this while
		/// OpenCommunication already holds the lock, which works because the lock is re-entrant.
		/// </summary>
		public UInt32 GetInterfaceVersion()
		{
			lock (lockObject)
			{
				UInt32 version;
				var ret = APCI.APCIGetInterfaceVersion(out version);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.GetInterfaceVersion));
				}
				return version;
			}
		}
		/// <summary>
		/// Registers the dispatcher's three delegates in one call. It throws on failure and leaves
		/// closing the link to InitLogging.
		/// </summary>
		private void StartLogging()
		{
			var ret = APCI.APCISetLogCallbacks(
				logDispatcher.LogMessage,
				logDispatcher.LogUnexpectedError,
				logDispatcher.LogInternalError);

			if (ret != ApciDef.ReturnCode.OK)
			{
				throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetLogcallbacks));
			}
		}
        /// <summary>
        /// Runs after a successful open and version check. If registration fails, the link is
        /// closed and the original exception is rethrown unchanged. If CloseCommunication itself
        /// throws, that exception replaces the original.
        /// </summary>
        private void InitLogging()
        {
            try
            {
                StartLogging();
            }
            catch
            {
                CloseCommunication();
                throw;
            }
        }

        /// <summary>
        /// Skipped entirely for ApciPorted. Otherwise the interface version must equal
        /// ExpectedInterfaceVersion and the DLL version must be at least expectedDllVersion. Any
        /// exception in that block, including one from GetInterfaceVersion, closes the link and is
        /// replaced by an ApciInternalErrorException whose text starts "Cannot open APCI
        /// communication." followed by the original message.
        /// </summary>
        private void VerifyVersion(string actualVersion)
		{
			try
			{
                if (IsApciPorted)
                {
                    return; // not avaliable
                }

				var version = GetInterfaceVersion();
				if (version != ExpectedInterfaceVersion)
				{
					// Example: a reported interface version of 10 produces "Wrong interface
					// version. Expected = 11, Actual = 10."
					throw new Exception(String.Format("Wrong interface version. Expected = {0}, Actual = {1}.", ExpectedInterfaceVersion, version));
				}

				if (!VersionChecker.VerifyVersionsAtleast(actualVersion, expectedDllVersion))//if new minor version is expected then change this.
				{
					throw new Exception(String.Format("Wrong DLL version. Expected = {0}, Actual = {1}.", expectedDllVersion, actualVersion));
				}
			}
			catch (Exception ex)
			{
				CloseCommunication();
				throw log.Both.Error(new ApciInternalErrorException(String.Format("Cannot open APCI communication. {0}", ex.Message)));
			}
		}

		/// <summary>
		/// The steps must run in this order: the native open fills the DLL version, VerifyVersion
		/// checks it, and only then are logging callbacks installed. The null password check runs
		/// before the lock and before anything is opened. If the open itself fails, no close is
		/// attempted; failures in the two later steps close the link again.
		/// </summary>
		public void OpenCommunication(string comPort, string system, UInt32[] password, out string dllVersion)
		{
			if (password == null)
			{
				throw log.Both.Error(new InvalidOperationException("Password must not be null."));
			}
			lock (lockObject)
			{
				// Capacity 16 is the room offered to the open call for the DLL version text;
				// dllVersion receives whatever it wrote.
				var dvsb = new StringBuilder(16);
				var ret = APCI.APCIOpenCommunication(comPort, system, password, dvsb);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciOpenCommunication));
				}
				dllVersion = dvsb.ToString();
				VerifyVersion(dllVersion);
				InitLogging();
			}
		}

		/// <summary>
		/// The route depends on IsApciPorted. The ported implementation receives the IConnection
		/// itself. Any other implementation gets the SAE J1587 connection broken into adapter id,
		/// protocol name, DLL path and connection field, forwarded to the long overload. On that
		/// second route nothing is opened and no exception is raised when the protocol is not
		/// SaeJ1587 or the adapter settings are not Rp1210BAdapterSettings.
		/// </summary>
		public void UseRp1210Communication(IConnection connection, UInt32[] password, out string apciDllVersion, out string  rp1210DllVersion, out string rp1210ApiVersion, out string currentFwVersion, out string recommendedFwVersion)
		{
			// The out parameters are cleared first, so every path leaves them defined, including
			// the routes that open nothing.
			apciDllVersion = null;
			rp1210DllVersion = null;
			rp1210ApiVersion = null;
			currentFwVersion = null;
			recommendedFwVersion = null;
			if (IsApciPorted)
			{
				if (password == null)
				{
					throw log.Both.Error(new InvalidOperationException("Password must not be null."));
				}
				lock (lockObject)
				{
					var dvsb = new StringBuilder(16);
					var rp1210DllVersionStringBuilder = new StringBuilder(17);
					var rp1210ApiVersionStringBuilder = new StringBuilder(17);
					var currentFwVersionStringBuilder = new StringBuilder(17);
					var recommendedFwVersionStringBuilder = new StringBuilder(17);

					// Starts as a failure code. If the entry point is missing, the warning is
					// logged and this value survives, so the OK check below throws ApciException
					// instead of continuing with empty version strings.
					var ret = ApciDef.ReturnCode.Rp1210CommunicationTypeIsNotSelected;
					string actualDllVersion;
					try
                    {
						ret = APCI.APCIUseRp1210CommunicationEx(connection, password, dvsb, rp1210DllVersionStringBuilder, rp1210ApiVersionStringBuilder, currentFwVersionStringBuilder, recommendedFwVersionStringBuilder);
                    }
					catch(EntryPointNotFoundException e)
                    {
						log.Both.Warn(e);
                    }
					if (ret != ApciDef.ReturnCode.OK)
					{
						throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciUseRp1210Communication));
					}
					// Version checking and logging setup happen before any out value is filled. On
					// an exception the caller keeps the nulls assigned at the top.
					actualDllVersion = dvsb.ToString();
					VerifyVersion(actualDllVersion);
					InitLogging();
					apciDllVersion = dvsb.ToString();
					rp1210DllVersion = rp1210DllVersionStringBuilder.ToString();
					rp1210ApiVersion = rp1210ApiVersionStringBuilder.ToString();
					currentFwVersion = currentFwVersionStringBuilder.ToString();
					recommendedFwVersion = recommendedFwVersionStringBuilder.ToString();
				}
			}
			else
			{
				// The settings objects are taken from the connection by type. Forwarding happens
				// only when the adapter settings are Rp1210BAdapterSettings.
				var rp1210ConnectionSettings = connection.Info.Carrier as Rp1210Connection;
				if (connection.Protocol is SaeJ1587)
				{
					var connectionInfoBlock = connection.Info as Rp1210Info;
                    var adapter = connection.Adapter as Rp1210Adapter;
					var adapterSettings = connection.Settings.AdapterSettings as Rp1210BAdapterSettings;
					var protocol = connection.Protocol;
					var communicationsSettingsSaeJ1587 = connection.Settings.CommunicationSettings as SaeJ1587Settings;
					// Missing J1587 communication settings fall back to the default DsrHandling
					// value.
					var DsrHandlingInApci = communicationsSettingsSaeJ1587?.DsrHandlingInApci ?? default;
					if (adapterSettings != null)
					{
						// The adapter's connection string is split on colons and its second field
						// becomes the additional argument; for example "A:B:C" passes "B". A
						// string without a colon throws ArgumentException.
						var _connectionParameters = adapter.GetConnectionString(communicationsSettingsSaeJ1587, adapterSettings).Split(':');
						if (_connectionParameters.Count() < 2)
						{
							throw log.Both.Error(new ArgumentException("Does only support uwa"));
						}

						// The native library path is the adapter's RP1210 name with its extension
						// replaced by dll.
						var dllPath = Path.ChangeExtension(adapter.Rp1210Name, "dll");
						UseRp1210Communication(
							(int)adapter.DeviceId,
							Rp1210ConnectionString.GetRp1210Name(protocol),
							adapter.TimestampWeight,
							dllPath,
							_connectionParameters[1],
							Apci.apciPW,
							out apciDllVersion,
							out rp1210DllVersion,
							out rp1210ApiVersion,
							out currentFwVersion,
							out recommendedFwVersion,
							rp1210ConnectionSettings.ClientId,
							connectionInfoBlock.Rp1210ConnectionCallback,
							DsrHandlingInApci);
					}
				}
			}
		}

		/// <summary>
		/// Tries the extended entry point first, which also takes the DSR handling mode. If the
		/// loaded library lacks it (EntryPointNotFoundException), the warning is logged and the
		/// older entry point is called with the same arguments minus dsrHandling. After an OK code,
		/// the DLL version is verified and logging installed before any out value is assigned.
		/// </summary>
		public void UseRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath, string additional, UInt32[] password, out string apciDllVersion, out string rp1210DllVersion, out string rp1210ApiVersion, out string currentFwVersion, out string recommendedFwVersion, short clientId, ApciDef.Rp1210ConnectionCallbackDelegate statusCallback, ApciDef.DsrHandling dsrHandling)
		{
			if (password == null)
			{
				throw log.Both.Error(new InvalidOperationException("Password must not be null."));
			}
			lock (lockObject)
			{
				var dvsb = new StringBuilder(16);
				var rp1210DllVersionStringBuilder = new StringBuilder(17);
				var rp1210ApiVersionStringBuilder = new StringBuilder(17);
				var currentFwVersionStringBuilder = new StringBuilder(17);
				var recommendedFwVersionStringBuilder = new StringBuilder(17);

				// Set by exactly one of the two calls. Any exception from the extended call other
				// than a missing entry point propagates unhandled.
				var ret = ApciDef.ReturnCode.Rp1210CommunicationTypeIsNotSelected;
				var usedOldFunction = false;
				try
				{
					ret = APCI.APCIUseRp1210CommunicationEx(adapterId, protocol, timestampWeight, dllPath, additional, password, dvsb, rp1210DllVersionStringBuilder, rp1210ApiVersionStringBuilder, currentFwVersionStringBuilder, recommendedFwVersionStringBuilder, clientId, statusCallback, (int)dsrHandling);
				}
				catch (EntryPointNotFoundException e)
				{
					usedOldFunction = true;
					log.Both.Warn(e);
				}
				// The fallback runs only when the extended call threw EntryPointNotFoundException.
				// A failure code returned by the extended call is not retried with the older
				// function.
				if (usedOldFunction)
				{
					ret = APCI.APCIUseRp1210Communication(adapterId, protocol, timestampWeight, dllPath, additional, password, dvsb, rp1210DllVersionStringBuilder, rp1210ApiVersionStringBuilder, currentFwVersionStringBuilder, recommendedFwVersionStringBuilder, clientId, statusCallback);
				}
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciUseRp1210Communication));
				}
				var actualDllVersion = dvsb.ToString();
				VerifyVersion(actualDllVersion);
				InitLogging();
				apciDllVersion = dvsb.ToString();
				rp1210DllVersion = rp1210DllVersionStringBuilder.ToString();
				rp1210ApiVersion = rp1210ApiVersionStringBuilder.ToString();
				currentFwVersion = currentFwVersionStringBuilder.ToString();
				recommendedFwVersion = recommendedFwVersionStringBuilder.ToString();
			}
		}

		/// <summary>
		/// Also called from VerifyVersion and InitLogging while their caller holds the lock, which
		/// works because the lock is re-entrant. A failing close throws ApciException, and that
		/// exception then replaces the error that led to the close.
		/// </summary>
		public void CloseCommunication()
		{
			lock (lockObject)
			{
				var ret = APCI.APCICloseCommunication();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCloseCommunication));
				}
			}
		}

		/// <summary>
		/// clear is passed through unchanged as a byte flag. The status struct starts empty and is
		/// filled by reference.
		/// </summary>
		public ApciDef.ComStatus GetCommunicationStatus(Byte clear)
		{
			lock (lockObject)
			{
				var comStatus = new ApciDef.ComStatus();
				var ret = APCI.APCIGetCommunicationStatus(clear, ref comStatus);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetCommunicationStatus));
				}
				return comStatus;
			}
		}

		/// <summary>
		/// Collects the details behind a NoP2Detected result. The text goes into a buffer with
		/// capacity MinStringReadPidAndPpidSize, and the reason and communication provider are
		/// filled by reference. InvalidParameter is not treated as an error: the reason becomes
		/// NoDsrReason.Unknown, while the provider and text keep whatever the call left, starting
		/// from 0 and empty.
		/// </summary>
		public ApciDef.ReasonForNoDsr GetReasonForNoDsr()
		{
			lock (lockObject)
			{
				var reasonDataResult = new StringBuilder(MinStringReadPidAndPpidSize);
				UInt32 comProvider = 0;
				UInt32 reasonResult = 0;
				var ret = APCI.APCIGetReasonForNoDSR(ref reasonResult, ref comProvider, reasonDataResult);
				if (ret == ApciDef.ReturnCode.InvalidParameter)
				{
					reasonResult = (UInt32)ApciDef.NoDsrReason.Unknown;
				}
				else if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetReasonForNoDsr));
				}
				return new ApciDef.ReasonForNoDsr { ComProvider = comProvider, Reason = (ApciDef.NoDsrReason)reasonResult, ReasonText = reasonDataResult.ToString() };
			}
		}

		/// <summary>
		/// This is the error pattern used by most methods below. On NoP2Detected the reason lookup
		/// is attempted, and ApciNoDsrException is thrown only when it returns an object. If the
		/// lookup throws, or for any other code, the plain ApciException tagged ApciClearFaultCodes
		/// is thrown instead.
		/// </summary>
		public void ClearFaultCodes(byte mid, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearFaultCodes(mid, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						// Starts null so that a failed lookup, whose exception is swallowed below,
						// falls through to the generic exception.
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciClearFaultCodes, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearFaultCodes));
				}
			}
		}

		/// <summary>
		/// Same flow as ClearFaultCodes for one fault code. Only the function tag in the exceptions
		/// differs.
		/// </summary>
		public void ClearSingleFaultCode(byte mid, ApciDef.FaultCode faultCode, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearSingleFaultCode(mid, faultCode, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciClearSingleFaultCode, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearSingleFaultCode));
				}
			}
		}

		/// <summary>
		/// Extended-code counterpart of ClearSingleFaultCode, with its own function tag.
		/// </summary>
		public void ClearSingleExtendedFaultCode(byte mid, ApciDef.FaultCode faultCode, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearSingleExtendedFaultCode(mid, faultCode, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciClearSingleExtendedFaultCode, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearSingleExtendedFaultCode));
				}
			}
		}

		/// <summary>
		/// type and number are forwarded unchanged. Failures take the same reason-aware path as
		/// ClearFaultCodes, tagged ApciResetSASData.
		/// </summary>
		public void ResetSASData(byte mid, ApciDef.ComProps comProvider, byte type, byte number)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIResetSASData(mid, ref comProvider, type, number);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciResetSASData, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciResetSASData));
				}
			}
		}

		/// <summary>
		/// Same shape as ResetSASData, using the trip-data call and the ApciResetTripData tag.
		/// </summary>
		public void ResetTripData(byte mid, ApciDef.ComProps comProvider, byte type, byte number)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIResetTripData(mid, ref comProvider, type, number);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciResetTripData, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciResetTripData));
				}
			}
		}

		/// <summary>
		/// No reason lookup here: any non-OK code throws ApciException directly. ResetAllCodes
		/// below behaves the same way.
		/// </summary>
		public void SetModeForCode(byte mid, byte code, byte mode)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISetModeForCode(mid, code, mode);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetModeForCode));
				}
			}
		}

		public void ResetAllCodes()
		{
			lock (lockObject)
			{
				var ret = APCI.APCIResetAllCodes();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciResetAllCodes));
				}
			}
		}

		/// <summary>
		/// midInfo starts null and is assigned by reference. On OK it is returned exactly as the
		/// call left it.
		/// </summary>
		public ApciDef.MidInfo GetSingleMid(byte mid, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				ApciDef.MidInfo midInfo = null;
				var ret = APCI.APCIGetSingleMid(mid, ref comProps, out midInfo);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciGetSingleMid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetSingleMid));
				}
				return midInfo;
			}
		}

        /// <summary>
        /// Enumerates in two phases within one lock hold. APCIGetFirstMidExcl returns the first
        /// MidInfo plus the total count, then APCIGetNextMID is called count minus one times.
        /// Holding the lock across the whole loop keeps other calls from running between the first
        /// and next calls. Example: a count of 3 gives one first call and two next calls filling
        /// indexes 1 and 2; a count of 0 returns an empty array.
        /// </summary>
        public ApciDef.MidInfo[] GetAllMids(ApciDef.ComProps comProps, NodeRequestCustomTimeouts timeouts, byte[] midsToExclude)
		{
			lock (lockObject)
			{
				ApciDef.MidInfo midInfo = null;
				int numberOfMids = 0;
				// Setting up request timeouts, default values will be used if the request isn't given any custom timeout values
				if (timeouts == null)
				{
					// Without custom timeouts, the detection window is 2000 ms and the PID 243
					// timeout is 1000 ms. Both are cast to uint for the first call.
					timeouts = new NodeRequestCustomTimeouts { NodeDetectionTimeMs = 2000, Pid243Timeout = 1000 };
				}
				ApciDef.ReturnCode ret;
				UInt32 numberOfMidsToExclude = 0;
				UInt32[] midsToExcludeInUInt32;

				// Null and empty exclusion lists both pass a count of 0 and a null array.
				// Otherwise each MID byte is widened to UInt32; for example {128, 136} becomes a
				// two-element UInt32 array with count 2.
				if(midsToExclude != null)
                {
					if(midsToExclude.Length == 0)
                    {
						numberOfMidsToExclude = 0;
						midsToExcludeInUInt32 = null;
					}
					else
                    {
						midsToExcludeInUInt32 = midsToExclude.Select(b => (UInt32)b).ToArray();
						numberOfMidsToExclude = ((uint)midsToExcludeInUInt32.Length);
                    }
					
                }
                else
                {
					numberOfMidsToExclude = 0;
					midsToExcludeInUInt32 = null;
				}
				
				ret = APCI.APCIGetFirstMidExcl(ref comProps, (uint)timeouts.NodeDetectionTimeMs, (uint)timeouts.Pid243Timeout, out midInfo, numberOfMidsToExclude, midsToExcludeInUInt32, out numberOfMids);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciGetAllMids, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetAllMids));
				}
				var midInfos = new ApciDef.MidInfo[numberOfMids];
				if (numberOfMids > 0)
				{
					midInfos[0] = midInfo;
				}
				// A failing next call throws ApciException tagged ApciGetNextMid, without the
				// reason lookup, and the MIDs already read are discarded.
				for (var i = 1; i < numberOfMids; i++)
				{
					midInfo = new ApciDef.MidInfo();
					ret = APCI.APCIGetNextMID(out midInfo);
					if (ret != ApciDef.ReturnCode.OK)
					{
						throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetNextMid));
					}
					midInfos[i] = midInfo;
				}
				return midInfos;
			}
		}

		/// <summary>
		/// wantTimes becomes 1 or 0 through Convert.ToByte. The first call returns one code and the
		/// total, and the loop fetches the rest. Errors from the first call get the reason lookup
		/// and the ApciReadAllActiveFaults tag; errors from later calls throw with the
		/// ApciReadNextFaultCode tag and no lookup.
		/// </summary>
		public ApciDef.FaultCode[] ReadAllFaults(byte mid, ApciDef.ComProps comProps, bool wantTimes)
		{
			lock (lockObject)
			{
				ApciDef.FaultCode faultCode = null;
				var numberOfFaultCodes = 0;
				var ret = APCI.APCIReadFirstFaultCode(mid, ref comProps, Convert.ToByte(wantTimes), out faultCode, out numberOfFaultCodes);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadAllActiveFaults, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadAllActiveFaults));
				}
				var faultCodes = new ApciDef.FaultCode[numberOfFaultCodes];
				if (numberOfFaultCodes > 0)
				{
					faultCodes[0] = faultCode;
				}
				for (var i = 1; i < numberOfFaultCodes; i++)
				{
					ret = APCI.APCIReadNextFaultCode(out faultCode);
					if (ret != ApciDef.ReturnCode.OK)
					{
						throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadNextFaultCode));
					}
					faultCodes[i] = faultCode;
				}
				return faultCodes;
			}
		}

		/// <summary>
		/// Mirror of ReadAllFaults over the extended fault-code calls, each error path with its own
		/// extended function tag.
		/// </summary>
		public ApciDef.FaultCode[] ReadAllExtendedFaults(byte mid, ApciDef.ComProps comProps, bool wantTimes)
		{
			lock (lockObject)
			{
				ApciDef.FaultCode faultCode = null;
				var numberOfFaultCodes = 0;
				var ret = APCI.APCIReadFirstExtendedFaultCode(mid, ref comProps, Convert.ToByte(wantTimes), out faultCode, out numberOfFaultCodes);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadAllExtendedFaults, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadAllExtendedFaults));
				}
				var faultCodes = new ApciDef.FaultCode[numberOfFaultCodes];
				if (numberOfFaultCodes > 0)
				{
					faultCodes[0] = faultCode;
				}
				for (var i = 1; i < numberOfFaultCodes; i++)
				{
					ret = APCI.APCIReadNextExtendedFaultCode(out faultCode);
					if (ret != ApciDef.ReturnCode.OK)
					{
						throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadNextExtendedFaultCode));
					}
					faultCodes[i] = faultCode;
				}
				return faultCodes;
			}
		}

		/// <summary>
		/// Starts a block write of the whole array. data.Length supplies the size, so a null array
		/// throws NullReferenceException before any call. OK and ProgrammingProcessAlreadyExist are
		/// returned as states rather than thrown. Any other code triggers
		/// APCIGetWriteBlockFailureInfo: if that returns OK, its details travel inside
		/// ApciStatusFailureException; otherwise the exception carries only the code.
		/// </summary>
		public ApciDef.State WriteBlockEx(byte[] data, ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, UInt32 maxBaudrate)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIWriteBlockEx(data, data.Length, ref comProps, fingerprint, maxBaudrate);
				if (ret == ApciDef.ReturnCode.OK)
				{
					return ApciDef.State.Ok;
				}
				else if (ret == ApciDef.ReturnCode.ProgrammingProcessAlreadyExist)
				{
					return ApciDef.State.AlreadyProgrammed;
				}
				var failureInfo = new ApciDef.StatsFailureStruct();
				if (APCI.APCIGetWriteBlockFailureInfo(out failureInfo) == ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciStatusFailureException(ret, ApciDef.Function.ApciWriteBlockEx, failureInfo));
				}
				throw log.Both.Error(new ApciStatusFailureException(ret, ApciDef.Function.ApciWriteBlockEx));
			}
		}

        /// <summary>
        /// Returns the same array it was given, so any change the call makes to its contents is
        /// visible through both the argument and the result.
        /// </summary>
        public byte[] ClearBlock(byte[] data)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearBlock(data);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearBlock));
				}
				return data;
			}
		}

		/// <summary>
		/// The two StringBuilders are handed over as part-number arguments. size is passed as
		/// given; nothing here compares it with block.Length.
		/// </summary>
		public void CreatePatchBlock(byte[] block, int size, System.Text.StringBuilder mswPartNumber, System.Text.StringBuilder dst1Partnumber)
		{
			lock (lockObject)
			{
				var ret = APCI.APCICreatePatchBlock(block, size, mswPartNumber, dst1Partnumber);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCreatePatchBlock));
				}
			}
		}
        
		/// <summary>
		/// The patch methods pass no handle between them. CreatePatchBlock, the Patch*Parameter
		/// calls, WritePatchBlockEx and ClearPatchBlock all act on patch state kept inside the APCI
		/// implementation.
		/// </summary>
		public void ClearPatchBlock()
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearPatchBlock();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearPatchBlock));
				}
			}
		}

		/// <summary>
		/// dValue is forwarded as is. Any non-OK code throws ApciException tagged
		/// ApciPatchNumericParameter, without a reason lookup.
		/// </summary>
		public void PatchNumericParameter(ApciDb.ParameterStruct pParameterStruct, double[] dValue)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIPatchNumericParameter(pParameterStruct, dValue);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciPatchNumericParameter));
				}
			}
		}

		/// <summary>
		/// Unlike WriteStringParameter, the text is not padded here; the builder reaches the callee
		/// exactly as the caller built it.
		/// </summary>
		public void PatchStringParameter(ApciDb.ParameterStruct pParameterStruct, System.Text.StringBuilder sValue)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIPatchStringParameter(pParameterStruct, sValue);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciPatchStringParameter));
				}
			}
		}

		/// <summary>
		/// Maps OK and ProgrammingProcessAlreadyExist to states like WriteBlockEx does, but does
		/// not query failure info. Every other code throws a plain ApciException.
		/// </summary>
		public ApciDef.State WritePatchBlockEx(ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, UInt32 maxBaudrate)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIWritePatchBlockEx(ref comProps, fingerprint, maxBaudrate);
				if (ret == ApciDef.ReturnCode.OK)
				{
					return ApciDef.State.Ok;
				}
				else if (ret == ApciDef.ReturnCode.ProgrammingProcessAlreadyExist)
				{
					return ApciDef.State.AlreadyProgrammed;
				}
				throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciWritePatchBlockEx));
			}
		}

		/// <summary>
		/// Polls the progress of a write. perThousandWorkDone is written straight into the returned
		/// Progress, and progressStruct is an out copy of the details. OK gives state Ok and
		/// ProgrammingProcessAlreadyExist gives AlreadyProgrammed. Codes other than NoP2Detected go
		/// through the same failure-info lookup as WriteBlockEx.
		/// </summary>
		public ApciDef.Progress CheckWriteBlockProgressEx(out ApciDef.ProgressStruct progressStruct)
		{
			lock (lockObject)
			{
				byte blockProgress;
				var workDone = new ApciDef.Progress();
				progressStruct = new ApciDef.ProgressStruct();
				// perThousandWorkDone is a field of the Progress value, so it can be passed as an
				// out argument directly.
				var ret = APCI.APCICheckWriteBlockProgressEx(out blockProgress, out workDone.perThousandWorkDone, out progressStruct);
				if (ret == ApciDef.ReturnCode.OK)
				{
					workDone.state = ApciDef.State.Ok;
				}
				else if (ret == ApciDef.ReturnCode.ProgrammingProcessAlreadyExist)
				{
					workDone.state = ApciDef.State.AlreadyProgrammed;
				}
				else if (ret == ApciDef.ReturnCode.NoP2Detected)
				{
					ApciDef.ReasonForNoDsr reasonForNoDsr = null;
					try
					{
						reasonForNoDsr = GetReasonForNoDsr();
					}
					catch
					{
						//Ignore exceptions thrown by GetReasonForNoDsr.
					}
					if (reasonForNoDsr != null)
					{
						throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciCheckWriteBlockProgressEx, reasonForNoDsr));
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCheckWriteBlockProgressEx));
				}
				else
				{
					var failureInfo = new ApciDef.StatsFailureStruct();
					if (APCI.APCIGetWriteBlockFailureInfo(out failureInfo) == ApciDef.ReturnCode.OK)
					{
						throw log.Both.Error(new ApciStatusFailureException(ret, ApciDef.Function.ApciCheckWriteBlockProgressEx, failureInfo));
					}
					throw log.Both.Error(new ApciStatusFailureException(ret, ApciDef.Function.ApciCheckWriteBlockProgressEx));
				}
				return workDone;
			}
		}

		/// <summary>
		/// value is passed to the callee by reference, but because the parameter itself is not ref
		/// here, a replaced array does not reach the caller; only changes to its elements do.
		/// oldFingerPrint starts as default and receives what the call reports.
		/// </summary>
		public void WriteNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comProps, double[] value, ref ApciDef.Fingerprint newFingerprint, out ApciDef.Fingerprint oldFingerPrint)
		{
			lock (lockObject)
			{
				oldFingerPrint = default(ApciDef.Fingerprint);
				var ret = APCI.APCIWriteNumericParameter(param, ref comProps, ref value, newFingerprint, out oldFingerPrint);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciWriteNumericParameter, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciWriteNumericParameter));
				}
			}
		}

		/// <summary>
		/// The text is first run through PadWithNull, so the callee receives it followed by NUL
		/// characters up to the padded builder's capacity rather than the caller's raw builder.
		/// </summary>
		public void WriteStringParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comProps, System.Text.StringBuilder sValue, ref ApciDef.Fingerprint newFingerprint, out ApciDef.Fingerprint oldFingerPrint)
		{
			lock (lockObject)
			{
				var value = PadWithNull(param, sValue);
				oldFingerPrint = default(ApciDef.Fingerprint);
				var ret = APCI.APCIWriteStringParameter(param, ref comProps, value, newFingerprint, out oldFingerPrint);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciWriteStringParameter, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciWriteStringParameter));
				}
			}
		}

		/// <summary>
		/// A new builder with capacity bDataSize receives the caller's text (nothing for null), and
		/// NULs are appended until Length equals Capacity. Example: bDataSize 8 and "AB" give "AB"
		/// followed by six NULs. Text longer than bDataSize makes the builder grow, and padding
		/// then continues up to the grown capacity.
		/// </summary>
		internal static StringBuilder PadWithNull(ApciDb.ParameterStruct param, StringBuilder providedStringBuilder)
		{
			var nullValue = Convert.ToChar(0);
			StringBuilder stringBuilder = new StringBuilder(param.bDataSize);

			if (providedStringBuilder != null){
				stringBuilder.Append(providedStringBuilder);
			}

			while (stringBuilder.Length < stringBuilder.Capacity) //need to use stringBuilder.Length because stringBuilder.Capacity returns the allocated length which is too large. 
			{
				stringBuilder.Append(nullValue);				  // Also, we don't want to use providedStringBuilder.Capacity because providedStringBuilder.ToStringBuilder().Length may be garbage. This is how it used to work before the moving the padding code here.
			}


			return stringBuilder;
		}

		/// <summary>
		/// The result holds the X-axis count times the Y-axis count of doubles; for example 4 by 2
		/// gives 8, and a zero count on either axis gives an empty array. Only time is ref all the
		/// way through; fingerPrint is passed to the callee without ref.
		/// </summary>
		public double[] ReadNumericParameter(ApciDb.ParameterStruct pstruct, ApciDef.ComProps comProps, ref UInt32 time, ref ApciDef.Fingerprint fingerPrint)
		{
			lock (lockObject)
			{
				double[] value = new double[pstruct.sXAxisNumberOfData * pstruct.sYAxisNumberOfData];

				var ret = APCI.APCIReadNumericParameter(pstruct, ref comProps, value, out time, fingerPrint);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadNumericParameter, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadNumericParameter));
				}
				return value;
			}
		}

		/// <summary>
		/// Returns whatever text the call wrote into a buffer with capacity
		/// MinStringReadPidAndPpidSize; an untouched buffer yields an empty string.
		/// </summary>
		public string ReadStringParameter(ApciDb.ParameterStruct pstruct, ApciDef.ComProps comProps, ref UInt32 time, ref ApciDef.Fingerprint fingerPrint)
		{
			lock (lockObject)
			{
				var value = new StringBuilder(MinStringReadPidAndPpidSize);
				var ret = APCI.APCIReadStringParameter(pstruct, ref comProps, value, ref time, fingerPrint);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadStringParameter, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadStringParameter));
				}
				return value.ToString();
			}
		}

		/// <summary>
		/// The callee fills a fixed buffer of MinNumericReadPidAndPpidSize doubles. When bFormat is
		/// 2, element 0 holds the number of values that follow: {3, 10, 20, 30, ...} returns {10,
		/// 20, 30}, and a count of 0 returns an empty array. A count above 259 makes Array.Copy
		/// throw ArgumentException. Any other format returns only element 0.
		/// </summary>
		public double[] ReadNumericPid(byte mid, ApciDb.PIDStruct param, ApciDef.ComProps comProps, byte accessMethod)
		{
			lock (lockObject)
			{
				var numericPid = new double[MinNumericReadPidAndPpidSize];
				var ret = APCI.APCIReadNumericPID(mid, param, ref comProps, accessMethod, numericPid);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadNumericPid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadNumericPid));
				}

				double[] value;
				if (param.bFormat == 2)
				{
					value = new double[(int)numericPid[0]];
					Array.Copy(numericPid, 1, value, 0, (int)numericPid[0]);
				}
				else
				{
					value = new double[] { numericPid[0] };
				}

				return value;
			}
		}

		/// <summary>
		/// accessMethod is forwarded unchanged, and the method returns only the text the call
		/// placed in the buffer.
		/// </summary>
		public string ReadStringPid(byte mid, ApciDb.PIDStruct param, ApciDef.ComProps comProps, byte accessMethod)
		{
			lock (lockObject)
			{
				var stringPid = new StringBuilder(MinStringReadPidAndPpidSize);
				var checkSumOk = Convert.ToByte(0);
				var ret = APCI.APCIReadStringPID(mid, param, ref comProps, accessMethod, stringPid, out checkSumOk);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadStringPid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadStringPid));
				}
				return stringPid.ToString();
			}
		}

		/// <summary>
		/// Same fixed buffer and format-2 unpacking as ReadNumericPid, applied to a PPID; no access
		/// method is passed.
		/// </summary>
		public double[] ReadNumericPpid(byte mid, ApciDb.PPIDStruct param, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var numericPpid = new double[MinNumericReadPidAndPpidSize];
				var ret = APCI.APCIReadNumericPPID(mid, param, ref comProps, numericPpid);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadNumericPpid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadNumericPpid));
				}

				double[] value;
				if (param.bFormat == 2)
				{
					value = new double[(int)numericPpid[0]];
					Array.Copy(numericPpid, 1, value, 0, (int)numericPpid[0]);
				}
				else
				{
					value = new double[] { numericPpid[0] };
				}

				return value;
			}
		}

		/// <summary>
		/// PPID counterpart of ReadStringPid. Errors are tagged ApciReadStringPpid.
		/// </summary>
		public string ReadStringPpid(byte mid, ApciDb.PPIDStruct param, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var stringPpid = new StringBuilder(MinStringReadPidAndPpidSize);
				var checkSumOk = Convert.ToByte(0);
				var ret = APCI.APCIReadStringPPID(mid, param, ref comProps, stringPpid, out checkSumOk);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadStringPpid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadStringPpid));
				}
				return stringPpid.ToString();
			}
		}

		/// <summary>
		/// The outputs depend on both the return code and the control unit's response code.
		/// fingerprint is non-null only when the response is Completed and
		/// Tea2.Fingerprint.IsVaidApciFingerprint accepts the raw struct. Ecu and
		/// FixedProgrammingSession fingerprints also keep the id; other types keep only the type.
		/// blockingTime is whatever the call wrote, even when fingerprint stays null.
		/// </summary>
		public ApciDef.ResponseCode GetFingerprintDateAndBlockingtime(byte mid, byte type, byte id, ApciDef.ComProps comProps, out IFingerprint fingerprint, out byte blockingTime)
		{
			lock (lockObject)
			{
                ApciDef.Fingerprint apciFingerprint;
				byte responseCode;

				var ret = APCI.APCIGetFingerprintDateAndBlockingtime(mid, type, id, ref comProps, out apciFingerprint, out blockingTime, out responseCode);
                if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciGetFingerprintDateAndBlockingtime, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetFingerprintDateAndBlockingtime));
				}
				fingerprint = null;
				if (responseCode == (byte)ApciDef.ResponseCode.Completed &&
					Tea2.Fingerprint.IsVaidApciFingerprint(apciFingerprint)) {
					if (type == (byte)FingerprintType.Ecu || type == (byte)FingerprintType.FixedProgrammingSession) {
						fingerprint = new Tea2.Fingerprint(apciFingerprint, (FingerprintType)type, id);
					} else {
						fingerprint = new Tea2.Fingerprint(apciFingerprint, (FingerprintType)type);
					}
				}
                // Some fingerprints may not return a responseCode 2. This is probably incorrectly parsed from the ecu response in apci.
                // So just return what ever is in the response code to maintain the old behaviour.
                return (ApciDef.ResponseCode)responseCode;
			}
		}

		/// <summary>
		/// The PID and PPID lists are passed through unchanged. Like the other monitoring calls, a
		/// failure throws ApciException directly without the reason lookup.
		/// </summary>
		public void StartMonitoringEx(byte mid, List<short> psPidArray, List<short> psPpidArray)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIStartMonitoringEx(mid, psPidArray, psPpidArray);

				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciStartMonitoringEx));
				}
			}
		}

		public void StopMonitoring(byte mid)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIStopMonitoring(mid);

				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciStopMonitoring));
				}
			}
		}

		/// <summary>
		/// p1Time starts at 0 and is updated by reference. The buffer is passed by ref, so the
		/// callee may replace it, and the format-2 unpacking used in ReadNumericPid then reads
		/// whichever array it ends up with.
		/// </summary>
		public double[] CheckMonitoredNumericPid(byte mid, ApciDb.PIDStruct param, out Int32 p1Time)
		{
			lock (lockObject)
			{
				var monitoredNumericPid = new double[MinNumericReadPidAndPpidSize];
				p1Time = 0;
				var ret = APCI.APCICheckMonitoredNumericPID(mid, param, out p1Time, ref monitoredNumericPid);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCheckMonitoredNumericPid));
				}
				double[] value;
				if (param.bFormat == 2)
				{
					value = new double[(int)monitoredNumericPid[0]];
					Array.Copy(monitoredNumericPid, 1, value, 0, (int)monitoredNumericPid[0]);
				}
				else
				{
					value = new double[] { monitoredNumericPid[0] };
				}

				return value;
			}
		}

		/// <summary>
		/// PPID counterpart of CheckMonitoredNumericPid, with the same buffer handling and format-2
		/// unpacking.
		/// </summary>
		public double[] CheckMonitoredNumericPpid(byte mid, ApciDb.PPIDStruct param, out Int32 p1Time)
		{
			lock (lockObject)
			{
				var monitoredNumericPpid = new double[MinNumericReadPidAndPpidSize];
				p1Time = 0;
				var ret = APCI.APCICheckMonitoredNumericPPID(mid, param, out p1Time, ref monitoredNumericPpid);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCheckMonitoredNumericPpid));
				}
				double[] value;
				if (param.bFormat == 2)
				{
					value = new double[(int)monitoredNumericPpid[0]];
					Array.Copy(monitoredNumericPpid, 1, value, 0, (int)monitoredNumericPpid[0]);
				}
				else
				{
					value = new double[] { monitoredNumericPpid[0] };
				}

				return value;
			}
		}

		/// <summary>
		/// Here p1Time is an out parameter of the callee too, so unlike the numeric versions it is
		/// not preset to 0.
		/// </summary>
		public string CheckMonitoredStringPid(byte mid, ApciDb.PIDStruct param, out Int32 p1Time)
		{
			lock (lockObject)
			{
				var monitoredStringPid = new StringBuilder(MinStringReadPidAndPpidSize);
				var checkSumOk = Convert.ToByte(0);
				var ret = APCI.APCICheckMonitoredStringPID(mid, param, out p1Time, monitoredStringPid, out checkSumOk);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCheckMonitoredStringPid));
				}
				return monitoredStringPid.ToString();
			}
		}

		/// <summary>
		/// PPID counterpart of CheckMonitoredStringPid; only the text is returned.
		/// </summary>
		public string CheckMonitoredStringPpid(byte mid, ApciDb.PPIDStruct param, out Int32 p1Time)
		{
			lock (lockObject)
			{
				var monitoredStringPpid = new StringBuilder(MinStringReadPidAndPpidSize);
				var checkSumOk = Convert.ToByte(0);
				var ret = APCI.APCICheckMonitoredStringPPID(mid, param, out p1Time, monitoredStringPpid, out checkSumOk);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCheckMonitoredStringPpid));
				}
				return monitoredStringPpid.ToString();
			}
		}

		/// <summary>
		/// props is ref all the way through, so any change the callee makes to the communication
		/// properties reaches the caller.
		/// </summary>
		public void SendRequestForPid(byte mid, Int16 pid, ref ApciDef.ComProps props)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISendRequestForPID(mid, pid, ref props);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSendRequestForPid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSendRequestForPid));
				}
			}
		}

		/// <summary>
		/// Takes the PPID number in the parameter named pid and passes props by reference, as
		/// SendRequestForPid does.
		/// </summary>
		public void SendRequestForPpid(byte mid, Int16 pid, ref ApciDef.ComProps props)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISendRequestForPPID(mid, pid, ref props);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSendRequestForPpid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSendRequestForPpid));
				}
			}
		}

		/// <summary>
		/// A first call with index 0 fetches only the count. Indexes 1 to n then fetch each part
		/// number into position index minus one; a count of 3 gives calls with indexes 1, 2 and 3
		/// filling positions 0, 1 and 2. UnknownMid and NoFileLoaded return null instead of
		/// throwing, and a count of 0 also returns null, so callers get null rather than an empty
		/// array.
		/// </summary>
		public string[] ReadSubAssemblyPartNumber(byte mid, byte type, ApciDef.ComProps props)
		{
			lock (lockObject)
			{
				byte numberOfPartNumbers = 0;
				// Capacity 9 is the text room offered for each part number, and a fresh builder is
				// created for every index.
				var subPartNumber = new StringBuilder(9);
				var ret = APCI.APCIReadSubAssemblyPartNumber(mid, type, 0, ref props, ref numberOfPartNumbers, subPartNumber);
				if (ret == ApciDef.ReturnCode.UnknownMid || ret == ApciDef.ReturnCode.NoFileLoaded)
				{
					return null;
				}
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadSubAssemblyPartNumber, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadSubAssemblyPartNumber));
				}
				if (numberOfPartNumbers > 0)
				{
					var subPartnumberList = new string[(int)numberOfPartNumbers];
					for (Byte i = 0; i < numberOfPartNumbers; i++)
					{
						subPartNumber = new StringBuilder(9);
						ret = APCI.APCIReadSubAssemblyPartNumber(mid, type, (byte)(i + 1), ref props, ref numberOfPartNumbers, subPartNumber);
						if (ret != ApciDef.ReturnCode.OK)
						{
							if (ret == ApciDef.ReturnCode.NoP2Detected)
							{
								ApciDef.ReasonForNoDsr reasonForNoDsr = null;
								try
								{
									reasonForNoDsr = GetReasonForNoDsr();
								}
								catch
								{
									//Ignore exceptions thrown by GetReasonForNoDsr.
								}
								if (reasonForNoDsr != null)
								{
									throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadSubAssemblyPartNumber, reasonForNoDsr));
								}
							}
							throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadSubAssemblyPartNumber));
						}
						subPartnumberList[i] = subPartNumber.ToString();
					}
					return subPartnumberList;
				}
				return null;
			}
		}

		/// <summary>
		/// Unlike ReadSubAssemblyPartNumber, the first call already reads index 1 and so returns
		/// both the count and the first part number. The loop then requests indexes 2 to n; a count
		/// of 3 gives calls with indexes 1, 2 and 3 and three strings. UnknownMid is not
		/// special-cased here and throws, while a count of 0 returns null.
		/// </summary>
		public string[] ReadSubCSWPartNumber(byte mid, byte cswNumber, ApciDef.ComProps props)
		{
			lock (lockObject)
			{
				byte numberOfPartNumbers = 0;
				var subPartNumber = new StringBuilder(9);
				var ret = APCI.APCIReadSubCSWPartNumber(mid, cswNumber, 1, ref props, ref numberOfPartNumbers, subPartNumber);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadSubCswPartNumber, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadSubCswPartNumber));
				}
				if (numberOfPartNumbers > 0)
				{
					var subPartNumbers = new string[numberOfPartNumbers];
					subPartNumbers[0] = subPartNumber.ToString();
					for (Byte i = 1; i < numberOfPartNumbers; i++)
					{
						subPartNumber = new StringBuilder(9);
						ret = APCI.APCIReadSubCSWPartNumber(mid, cswNumber, (byte)(i + 1), ref props, ref numberOfPartNumbers, subPartNumber);
						if (ret != ApciDef.ReturnCode.OK)
						{
							if (ret == ApciDef.ReturnCode.NoP2Detected)
							{
								ApciDef.ReasonForNoDsr reasonForNoDsr = null;
								try
								{
									reasonForNoDsr = GetReasonForNoDsr();
								}
								catch
								{
									//Ignore exceptions thrown by GetReasonForNoDsr.
								}
								if (reasonForNoDsr != null)
								{
									throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciReadSubCswPartNumber, reasonForNoDsr));
								}
							}
							throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciReadSubCswPartNumber));
						}
						subPartNumbers[i] = subPartNumber.ToString();
					}
					return subPartNumbers;
				}
				return null;
			}
		}

		/// <summary>
		/// Cache settings apply per MID. This and the other three cache methods throw ApciException
		/// directly on failure, without the reason lookup.
		/// </summary>
		public void SetCacheProperties(byte mid, ApciDef.CacheProperties cachePropertiesStruct)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISetCacheProperties(mid, ref cachePropertiesStruct);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetCacheProperties));
				}
			}
		}

		public void SetCacheMode(byte mid, byte mode)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISetCacheMode(mid, mode);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetCacheMode));
				}
			}
		}

		/// <summary>
		/// Only the MID is passed; any non-OK code is reported with the ApciClearCache tag.
		/// </summary>
		public void ClearCache(byte mid)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearCache(mid);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearCache));
				}
			}
		}

		public void FreeCache(byte mid)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIFreeCache(mid);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciFreeCache));
				}
			}
		}

		/// <summary>
		/// responseCode, outData and outDataLength are ref, so the caller supplies their starting
		/// values and receives what the callee writes. inDataLength is passed separately and is not
		/// compared with inData.Length here.
		/// </summary>
		public void ExecuteTest(byte mid, ApciDef.ComProps comProps, ApciDb.TestInfo testInfo, ApciDef.Fingerprint fingerprint, byte[] inData, byte inDataLength, ref byte responseCode, ref byte[] outData, ref byte outDataLength)
		{
			lock (lockObject)
			{
				var ret = APCI.APCITestExecuteTest(mid, ref comProps, testInfo, fingerprint, inData, inDataLength, ref responseCode, out outData, ref outDataLength);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciExecuteTest, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciExecuteTest));
				}
			}
		}

		/// <summary>
		/// Same response and output handling as ExecuteTest, but no input data is sent.
		/// </summary>
		public void GetTestResult(byte mid, ApciDef.ComProps comProps, ApciDb.TestInfo testInfo, ApciDef.Fingerprint fingerprint, ref byte responseCode, ref byte[] outData, ref byte outDataLength)
		{
			lock (lockObject)
			{
				var ret = APCI.APCITestGetTestResult(mid, ref comProps, testInfo, fingerprint, ref responseCode, out outData, ref outDataLength);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciGetTestResult, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetTestResult));
				}
			}
		}

		/// <summary>
		/// Same argument handling as ExecuteTest. Errors are tagged ApciDiagTestControl.
		/// </summary>
		public void ControlOutput(byte mid, ApciDef.ComProps comProps, ApciDb.TestInfo testInfo, ApciDef.Fingerprint fingerprint, byte[] inData, byte inDataLength, ref byte responseCode, ref byte[] outData, ref byte outDataLength)
		{
			lock (lockObject)
			{
				var ret = APCI.APCITestControlOutput(mid, ref comProps, testInfo, fingerprint, inData, inDataLength, ref responseCode, out outData, ref outDataLength);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciDiagTestControl, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciDiagTestControl));
				}
			}
		}

		/// <summary>
		/// Same argument handling as ExecuteTest, using the status-input call and the
		/// ApciGetStatusInput tag.
		/// </summary>
		public void GetStatusInput(byte mid, ApciDef.ComProps comProps, ApciDb.TestInfo testInfo, ApciDef.Fingerprint fingerprint, byte[] inData, byte inDataLength, ref byte responseCode, ref byte[] outData, ref byte outDataLength)
		{
			lock (lockObject)
			{
				var ret = APCI.APCITestGetStatusInput(mid, ref comProps, testInfo, fingerprint, inData, inDataLength, ref responseCode, out outData, ref outDataLength);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciGetStatusInput, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetStatusInput));
				}
			}
		}

		/// <summary>
		/// A raw exchange with no test info or fingerprint. Failures throw ApciException directly
		/// without the reason lookup.
		/// </summary>
		public void ExchangeData(byte mid, ApciDef.ComProps comProps, byte[] inData, byte inDataLength, ref byte[] outData, ref byte outDataLength)
		{
			lock (lockObject)
			{
				var ret = APCI.APCITestExchangeData(mid, ref comProps, inData, inDataLength, out outData, ref outDataLength);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciExchangeData));
				}
			}
		}

		/// <summary>
		/// ReEstablishOfUnlockFailed counts as success here and returns silently. The overload with
		/// loginStatusUnknown reports that case to the caller.
		/// </summary>
		public void SetEcuNormalMode(byte mid, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISetECUInNormalMode(mid, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.ReEstablishOfUnlockFailed)
					{
						return;
					}
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSetEcuNormalMode, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetEcuNormalMode));
				}
			}
		}

		/// <summary>
		/// OK sets loginStatusUnknown to false and ReEstablishOfUnlockFailed sets it to true, and
		/// both return normally. Every other code throws, so the out value is set only on those two
		/// paths.
		/// </summary>
		public void SetEcuNormalMode(byte mid, ApciDef.ComProps comProps, out bool loginStatusUnknown)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISetECUInNormalMode(mid, ref comProps);
				if (ret == ApciDef.ReturnCode.OK || ret == ApciDef.ReturnCode.ReEstablishOfUnlockFailed )
				{
					loginStatusUnknown = ret == ApciDef.ReturnCode.OK ? false : true;
					return;
				}
				if (ret == ApciDef.ReturnCode.NoP2Detected)
				{
					ApciDef.ReasonForNoDsr reasonForNoDsr = null;
					try
					{
						reasonForNoDsr = GetReasonForNoDsr();
					}
					catch
					{
						//Ignore exceptions thrown by GetReasonForNoDsr.
					}
					if (reasonForNoDsr != null)
					{
						throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSetEcuNormalMode, reasonForNoDsr));
					}
				}
				throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetEcuNormalMode));
			}
		}

		/// <summary>
		/// Takes the reason-aware error path, tagged ApciEnableBroadcast.
		/// </summary>
		public void EnableBroadcast(byte mid, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIEnableBroadcast(mid, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciEnableBroadcast, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciEnableBroadcast));
				}
			}
		}

		/// <summary>
		/// Counterpart of EnableBroadcast, tagged ApciDisableBroadcast.
		/// </summary>
		public void DisableBroadcast(byte mid, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIDisableBroadcast(mid, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciDisableBroadcast, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciDisableBroadcast));
				}
			}
		}

		/// <summary>
		/// Returns the PackageInfo the callee fills for the given data; any non-OK code throws
		/// without a reason lookup.
		/// </summary>
		public ApciDef.PackageInfo CheckBlockEx(byte[] data)
		{
			lock (lockObject)
			{
				ApciDef.PackageInfo packageInfo = null;
				var ret = APCI.APCICheckBlockEx(data, out packageInfo);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCheckBlockEx));
				}
				return packageInfo;
			}
		}

		/// <summary>
		/// EnterEOLMode and LeaveEOLMode take no arguments, and this class does not pair them, so
		/// each caller has to call LeaveEOLMode itself.
		/// </summary>
		public void EnterEOLMode()
		{
			lock (lockObject)
			{
				var ret = APCI.APCIEnterEOLMode();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciEnterEolMode));
				}
			}
		}

		public void LeaveEOLMode()
		{
			lock (lockObject)
			{
				var ret = APCI.APCILeaveEOLMode();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciLeaveEolMode));
				}
			}
		}

		/// <summary>
		/// testInfo and fingerprint are forwarded as given. Failures throw ApciException directly.
		/// </summary>
		public void SoftReset(byte mid, ApciDb.TestInfo testInfo, ApciDef.Fingerprint fingerprint, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISoftReset(mid, testInfo, fingerprint, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSoftReset));
				}
			}
		}

		/// <summary>
		/// StartMonitoringMids, StopMonitoringMids and GetMonitoredMids take no MID argument.
		/// GetMonitoredMids returns the struct the callee fills.
		/// </summary>
		public void StartMonitoringMids()
		{
			lock (lockObject)
			{
				var ret = APCI.APCIStartMonitoringMIDs();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciStartMonitoringMids));
				}
			}
		}

		public void StopMonitoringMids()
		{
			lock (lockObject)
			{
				var ret = APCI.APCIStopMonitoringMIDs();
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciStopMonitoringMids));
				}
			}
		}

		public ApciDef.MidMonitorStruct GetMonitoredMids()
		{
			lock (lockObject)
			{
				var information = new ApciDef.MidMonitorStruct();
				var ret = APCI.APCIGetMonitoredMIDs(out information);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetMonitoredMids));
				}
				return information;
			}
		}
		/// <summary>
		/// All five outputs come from one call, and cswCount is returned exactly as the callee
		/// reports it.
		/// </summary>
		public void GetWriteBlockStatistics(out ApciDef.StatsTotalStruct statsTotalStruct, out ApciDef.StatsDswStruct statsDswStruct, out ApciDef.StatsMswStruct statsMswStruct, out ApciDef.StatsDstStruct statsDstStruct, out byte cswCount)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIGetWriteBlockStatistics(out statsTotalStruct, out statsDswStruct, out statsMswStruct, out statsDstStruct, out cswCount);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetWriteBlockStatistics));
				}
			}
		}

		/// <summary>
		/// Each call fills one StatsCswStruct. It takes no index argument, so the callee decides
		/// which entry comes next.
		/// </summary>
		public void GetNextWriteBlockStatisticsCsw(out ApciDef.StatsCswStruct statsCswStruct)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIGetNextWriteBlockStatisticsCSW(out statsCswStruct);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetNextWriteBlockStatisticsCsw));
				}
			}
		}

		/// <summary>
		/// numberOfBytes is forwarded unchanged alongside the values, with the reason-aware error
		/// path tagged ApciProgNumericPpid.
		/// </summary>
		public void ProgramNumericPpid(byte mid, ApciDb.PPIDStruct ppidStruct, byte numberOfBytes, double[] value, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIProgramNumericPPID(mid, ppidStruct, numberOfBytes, value, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciProgNumericPpid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciProgNumericPpid));
				}
			}
		}

		/// <summary>
		/// length is passed separately and is not derived from value.Length here.
		/// </summary>
		public void ProgramStringPpid(byte mid, ApciDb.PPIDStruct ppidStruct, StringBuilder value, byte length, ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIProgramStringPPID(mid, ppidStruct, value, length, ref comProps);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciProgStringPpid, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciProgStringPpid));
				}
			}
		}

		/// <summary>
		/// Call failures are not thrown: errors are collected in the out list and the MIDs read so
		/// far are returned. A failing first call is recorded, and if numberOfMids stays 0 an empty
		/// array comes back. After a failed next call, the entry for that index is built from
		/// whatever the call left in the struct, and the loop stops.
		/// </summary>
		public VceLogMid[] GetAllVceLogMids(ApciDef.ComProps comProps, out List<Exception> errors)
		{
			lock (lockObject)
			{
				errors = new List<Exception>();
				ApciDef.VceMidStruct vceMidInformation = new ApciDef.VceMidStruct();
				var numberOfMids = Convert.ToByte(0);

				var ret = APCI.APCIVCEGetFirstLogMID(ref vceMidInformation, ref comProps, ref numberOfMids);
				if (ret != ApciDef.ReturnCode.OK)
				{
					errors.Add(new ApciException(ret, ApciDef.Function.ApciVceGetFirstLogMid));
				}

				VceLogMid[] vceLogMids = new VceLogMid[numberOfMids];

				VceLogMid vceLogMid = null;
				if (numberOfMids > 0 )
				{
					vceLogMid = new VceLogMid(vceMidInformation);
					vceLogMids[0] = vceLogMid;
				}
				// Because the loop also checks errors.Count, a failed first call stops the loop
				// even when a count was returned, leaving slots after index 0 null.
				for (var i = 1; i < numberOfMids && errors.Count == 0; i++)
				{
					vceMidInformation = new ApciDef.VceMidStruct();
					ret = APCI.APCIVCEGetNextLogMID(ref vceMidInformation);
					if (ret != ApciDef.ReturnCode.OK)
					{
						errors.Add( new ApciException(ret, ApciDef.Function.ApciVceGetNextLogMid));
					}
					vceLogMid = new VceLogMid(vceMidInformation);
					vceLogMids[i] = vceLogMid;
				}
				return vceLogMids;
			}
		}

		/// <summary>
		/// Both lengths are cast to byte, so the filter array and the input must stay at 255
		/// entries or fewer, and a null argument throws NullReferenceException. The reply buffer is
		/// 255 bytes, the length goes in as 255, and the callee overwrites it; for example a reply
		/// length of 12 returns a 12-byte array.
		/// </summary>
		public byte[] SendReceive(MailboxFilter.mailboxFilter[] pFilter, byte[] puchInData, byte uchPriority, ref ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var puchOutData = new byte[255];
				var puchOutDataLength = (byte) 255;

				var ret = APCI.APCISendReceive(pFilter,(byte) pFilter.Length, puchInData , (byte) puchInData.Length, uchPriority, ref comProps, puchOutData, ref puchOutDataLength);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSendReceive, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSendReceive));
				}

				byte[] array = new byte[(int)puchOutDataLength];
				Array.Copy(puchOutData, array, (int)puchOutDataLength);
				return array;
			}
		}

		/// <summary>
		/// ulTimesToSend and ulTransmissionUpdatePeriod are forwarded unchanged, and the input
		/// length is cast to byte as in SendReceive.
		/// </summary>
		public void SendMessage(byte[] puchInData, byte uchPriority, uint ulTimesToSend, uint ulTransmissionUpdatePeriod, ref ApciDef.ComProps comProps)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISendMessage(puchInData, (byte)puchInData.Length, uchPriority, ulTimesToSend, ulTransmissionUpdatePeriod, ref comProps);


				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSendReceive, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSendReceive));
				}
			}
		}

		/// <summary>
		/// Returns the index assigned by the callee. That index is the mailbox argument for the
		/// other mailbox methods.
		/// </summary>
		public byte CreateMailbox(uint maxNoOfMessages,byte rawMailbox)
		{
			lock (lockObject)
			{
				byte iNewMailboxIndex;

				var ret = APCI.APCICreateMailbox(maxNoOfMessages, rawMailbox, out iNewMailboxIndex);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciCreateMailbox, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciCreateMailbox));
				}
                return iNewMailboxIndex;
			}
		}

		/// <summary>
		/// The mailbox index is forwarded unchanged; failures take the reason-aware path tagged
		/// ApciDeleteMailbox.
		/// </summary>
		public void DeleteMailbox(byte mailbox)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIDeleteMailbox(mailbox);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciDeleteMailbox, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciDeleteMailbox));
				}
			}
		}
		/// <summary>
		/// Reads one queued frame into a 255-byte buffer, then shrinks the array to messageLength.
		/// A 20-byte frame therefore comes back as a 20-byte array inside J1587ReceiveMessage,
		/// together with its timestamp and checksum flag.
		/// </summary>
		public J1587ReceiveMessage GetNextMessage(byte mailbox)
		{
			lock (lockObject)
			{
                var message = new byte[255];
                byte messageLength;
                uint timeStamp;
                byte checksumOk;
                var ret = APCI.APCIGetNextMessage(mailbox, message, out messageLength, out timeStamp, out checksumOk);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.IgnrInvalidMidFile) //Equivalent to apci MAILBOX_EMPTY.
					{
						return null;
					}

					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciGetNextMessage, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciGetNextMessage));
				}

				Array.Resize(ref message, messageLength);

				return new J1587ReceiveMessage(message, messageLength, timeStamp, checksumOk);
			}
		}

		/// <summary>
		/// count is forwarded unchanged for the given mailbox.
		/// </summary>
		public void SetMailboxCount(byte mailbox, uint count)
		{
			lock (lockObject)
			{
				var ret = APCI.APCISetMailboxCount(mailbox, count);
				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciSetMailboxCount, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciSetMailboxCount));
				}
			}
		}

		/// <summary>
		/// Passes the filter's inner filter field to the callee by reference.
		/// </summary>
		public void AddMailboxFilter(byte mailbox, MailboxFilter filter)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIAddMailboxFilter(mailbox, ref filter.filter);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciAddMailboxFilter, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciAddMailboxFilter));
				}
			}
		}

		/// <summary>
		/// Only the mailbox index is passed; failures take the reason-aware path tagged
		/// ApciClearMailboxFilters.
		/// </summary>
		public void ClearMailboxFilters(byte mailbox)
		{
			lock (lockObject)
			{
				var ret = APCI.APCIClearMailboxFilters(mailbox);

				if (ret != ApciDef.ReturnCode.OK)
				{
					if (ret == ApciDef.ReturnCode.NoP2Detected)
					{
						ApciDef.ReasonForNoDsr reasonForNoDsr = null;
						try
						{
							reasonForNoDsr = GetReasonForNoDsr();
						}
						catch
						{
							//Ignore exceptions thrown by GetReasonForNoDsr.
						}
						if (reasonForNoDsr != null)
						{
							throw log.Both.Error(new ApciNoDsrException(ret, ApciDef.Function.ApciClearMailboxFilters, reasonForNoDsr));
						}
					}
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciClearMailboxFilters));
				}
			}
		}

		/// <summary>
		/// A byte buffer of maxNumberOfLogEntries entries receives the log data by reference. LogId
		/// joins the two id bytes, high byte first: high 0x12 and low 0x34 give 0x1234, which is
		/// 4660. A result with ulNumberOfData of 0 returns null instead of an empty entry.
		/// </summary>
		public VceLogData VCEGetFirstLogData(byte mid, ApciDef.ComProps comProps, UInt32 maxNumberOfLogEntries)
		{
			lock (lockObject)
			{
				var vceLogStruct = new ApciDef.VceLogXStruct();
				var logDataLength = new byte[maxNumberOfLogEntries];

				var ret = APCI.APCIVCEGetFirstLogData(mid, ref comProps, maxNumberOfLogEntries, ref vceLogStruct, out logDataLength);
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciVceGetFirstLogData));
				}
				if (vceLogStruct.ulNumberOfData > 0)
				{
					return new VceLogData
					{
						Mid = mid,
						LogData = logDataLength,
						LogId = (vceLogStruct.uchLogIdHigh << 8) + vceLogStruct.uchLogIdLow,
						NumberOfData = vceLogStruct.ulNumberOfData,
						Type = vceLogStruct.uchType
					};
				}
				return null;
			}
		}

		/// <summary>
		/// Continues from VCEGetFirstLogData. No MID is sent to the callee, so the position is kept
		/// by the callee, and mid is only copied into the result. The data buffer starts null and
		/// is supplied by the callee, and any code other than OK or MonitorNoMonitor throws.
		/// </summary>
		public VceLogData VCEGetNextLogData(byte mid, ApciDef.ComProps comProps, UInt32 maxNumberOfLogEntries)
		{
			lock (lockObject)
			{
				var vceLogStruct = new ApciDef.VceLogXStruct();
				byte[] logDataLength = null;

				var ret = APCI.APCIVCEGetNextLogData(ref comProps, maxNumberOfLogEntries, ref vceLogStruct, out logDataLength);
				if (ret == ApciDef.ReturnCode.MonitorNoMonitor)
				{
					//No more logs present.
					return null;
				}
				if (ret != ApciDef.ReturnCode.OK)
				{
					throw log.Both.Error(new ApciException(ret, ApciDef.Function.ApciVceGetNextLogData));
				}
				return new VceLogData
				{
					Mid = mid,
					LogData = logDataLength,
					LogId = (vceLogStruct.uchLogIdHigh << 8) + vceLogStruct.uchLogIdLow,
					NumberOfData = vceLogStruct.ulNumberOfData,
					Type = vceLogStruct.uchType
				};
			}
		}
	}
}
