/*
 * Exposes a native diagnostics library to managed code in two ways. DllWrapper is a lazily created
 * singleton behind IApci; it forwards each call to the Dll import class and hands back the native
 * byte result cast to ApciDef.ReturnCode. The static helpers of Apci call the same imports but
 * turn any code other than RET_OK into an ApciException. Before a parameter structure reaches
 * native code, EnsureParameterStructNotDerivedType swaps a DescrambledParameterStruct for the
 * result of its ToParameterStructOnly, so the import always receives the base type. Multi-record
 * reads go first-then-next: a first call returns one record and a count, and the argument-free
 * next calls read on from state held inside the native library.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2.DataSource;

namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// Main-class for communication.
    /// </summary>
    public static partial class Apci
    {
        /// <summary>
        /// Declared as a uint so it has the same type as the version that GetInterfaceVersion reads
        /// back from the native call.
        /// </summary>
        internal const uint ExpectedInterfaceVersion = 11;
        /// <summary>
        /// Static, so one value is shared by every caller in the process. Within this class only
        /// the ApciPassword setter writes it, and because it is internal, other code in the
        /// assembly can read it.
        /// </summary>
        internal static uint[] apciPW;
        /// <summary>
        /// As a public const, this value is compiled into every assembly that uses it, so changing
        /// it takes effect in those assemblies only after they are rebuilt.
        /// </summary>
        public const byte CacheFramesizeStandard = 21;

        /// <summary>
        /// Write-only, with no getter. Assigning stores the array reference in apciPW without
        /// copying the elements, so later changes to the caller's array are also seen through
        /// apciPW.
        /// </summary>
        public static uint[] ApciPassword
        {
            set { apciPW = value; }
        }

        /// <summary>
        /// Static auto-property with no logic of its own. It stays null until something assigns it,
        /// and after that one value is shared process-wide until it is replaced.
        /// </summary>
        public static ITea2EncryptedLoginCalculator Tea2EncryptedLoginCalculator { get; set; }

        /// <summary>
        /// Implements IApci without turning a bad native code into an exception: each method
        /// returns the code so the caller decides what to do. The static helpers of Apci use the
        /// same imports but throw ApciException instead.
        /// </summary>
        internal partial class DllWrapper : IApci
        {
            /// <summary>
            /// Size of the output arrays that the test and log-reset methods allocate for the
            /// native side. Where a length comes back with such a buffer it is a byte, at most 255,
            /// so it always fits within 256 bytes.
            /// </summary>
            private const int MAX_MESSAGE_LENGTH_MAILBOX = 256;

            /* static main instance */
            private static Apci.DllWrapper instance;

            /// <summary>
            /// Creates the single instance on the first call and returns that same object on every
            /// later call, typed as IApci so callers see only the interface.
            /// </summary>
            public static IApci Instance()
            {
                if (instance == null)
                {
                    instance = new Apci.DllWrapper();
                }
                return instance;
            }

            /// <summary>
            /// Private, so Instance is the only way to obtain an object of this class.
            /// </summary>
            private DllWrapper()
            {
            }

            /// <summary>
            /// Same native call as the static GetInterfaceVersion, but the return code is handed
            /// back unchecked instead of being turned into an exception.
            /// </summary>
            public ApciDef.ReturnCode APCIGetInterfaceVersion(out uint version)
            {
                return (ApciDef.ReturnCode)Dll.APCIGetInterfaceVersion(out version);
            }

            /// <summary>
            /// Forwards every argument unchanged. The native side receives msgCallback as a
            /// function pointer, and that pointer does not keep the delegate alive, so the caller
            /// must keep the delegate referenced for as long as the library may call it. The
            /// StringBuilder arguments are output buffers whose capacity, set by the caller, is the
            /// buffer size the library gets to write into.
            /// </summary>
            public ApciDef.ReturnCode APCIUseRp1210CommunicationEx(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion, StringBuilder rp1210ApiVersion,
                StringBuilder currentFwVersion, StringBuilder recommendedFwVersion, short clientId, ApciDef.Rp1210ConnectionCallbackDelegate msgCallback, int dsrHandling)
            {
                return (ApciDef.ReturnCode)Dll.APCIUseRp1210CommunicationEx(adapterId, protocol, timestampWeight,
                    dllPath, additional, password, apciDllVersion, rp1210DllVersion, rp1210ApiVersion, currentFwVersion, recommendedFwVersion, clientId, msgCallback, dsrHandling);
            }

            /// <summary>
            /// Same as the Ex variant minus the final dsrHandling argument, and bound to a
            /// different export. The same lifetime rule applies to statusCallback.
            /// </summary>
            public ApciDef.ReturnCode APCIUseRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion, StringBuilder rp1210ApiVersion,
                StringBuilder currentFwVersion, StringBuilder recommendedFwVersion, short clientId, ApciDef.Rp1210ConnectionCallbackDelegate statusCallback)
            {
                return (ApciDef.ReturnCode)Dll.APCIUseRp1210Communication(adapterId, protocol, timestampWeight,
                    dllPath, additional, password, apciDllVersion, rp1210DllVersion, rp1210ApiVersion,
                    currentFwVersion, recommendedFwVersion, clientId, statusCallback);
            }

            /// <summary>
            /// Code-returning form of the static CloseCommunication, which calls the same import
            /// but throws on anything other than RET_OK.
            /// </summary>
            public ApciDef.ReturnCode APCICloseCommunication()
            {
                return (ApciDef.ReturnCode)Dll.APCICloseCommunication();
            }

            /// <summary>
            /// comStatus is passed by reference, so the caller's structure is what the native call
            /// fills. clear is forwarded as given.
            /// </summary>
            public ApciDef.ReturnCode APCIGetCommunicationStatus(byte clear, ref ApciDef.ComStatus comStatus)
            {
                return (ApciDef.ReturnCode)Dll.APCIGetCommunicationStatus(clear, ref comStatus);
            }

            /// <summary>
            /// midInfo receives a fresh object, which the import marks [Out] for the first record
            /// to be written into. count comes back with it; GetAllMids uses that same count from
            /// the first-MID call as the total number of records, including this first one.
            /// numberOfMidsToExclude travels separately from the array, and the two are not checked
            /// against each other here.
            /// </summary>
            public ApciDef.ReturnCode APCIGetFirstMidExcl(ref ApciDef.ComProps comProps, uint nodeDetectionTimeMs, uint pid243Timeout, out ApciDef.MidInfo midInfo, uint numberOfMidsToExclude, uint[] uintMidsToExclude, out int count)
            {
                midInfo = new ApciDef.MidInfo();
                return (ApciDef.ReturnCode)Dll.APCIGetFirstMidExcl(ref comProps, nodeDetectionTimeMs, pid243Timeout, midInfo, numberOfMidsToExclude, uintMidsToExclude, out count);
            }

            /// <summary>
            /// Takes no mid or connection arguments, so it continues an enumeration that a
            /// preceding first-MID call started inside the native library. Each call gets its own
            /// new MidInfo, so records returned earlier keep their values.
            /// </summary>
            public ApciDef.ReturnCode APCIGetNextMID(out ApciDef.MidInfo midInfo)
            {
                midInfo = new ApciDef.MidInfo();
                return (ApciDef.ReturnCode)Dll.APCIGetNextMid(midInfo);
            }


            /// <summary>
            /// Clears the codes for one mid in a single call. The two methods below instead take
            /// one FaultCode object each and forward it unchanged.
            /// </summary>
            public ApciDef.ReturnCode APCIClearFaultCodes(byte mid, ref ApciDef.ComProps comProps)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearFaultCodes(mid, ref comProps);
            }

            public ApciDef.ReturnCode APCIClearSingleFaultCode(byte mid, ApciDef.FaultCode faultCode, ref ApciDef.ComProps comProps)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearSingleFaultCode(mid, faultCode, ref comProps);
            }

            public ApciDef.ReturnCode APCIClearSingleExtendedFaultCode(byte mid, ApciDef.FaultCode faultCode, ref ApciDef.ComProps comProps)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearSingleExtendedFaultCode(mid, faultCode, ref comProps);
            }

            /// <summary>
            /// All three arguments carry results back from the native side. pulReason and
            /// pulComProvider are ref, so they need initialized variables, and pszReasonText needs
            /// enough capacity for the reason text.
            /// </summary>
            public ApciDef.ReturnCode APCIGetReasonForNoDSR(ref uint pulReason, ref uint pulComProvider, StringBuilder pszReasonText)
            {
                return (ApciDef.ReturnCode)Dll.APCIGetReasonForNoDSR(ref pulReason, ref pulComProvider, pszReasonText);
            }

            /// <summary>
            /// The caller must set szErrorString's capacity before the call, because the marshaler
            /// sizes the native buffer from it.
            /// </summary>
            public ApciDef.ReturnCode APCIGetLastUnknownError(StringBuilder szErrorString)
            {
                return (ApciDef.ReturnCode)Dll.APCIGetLastUnknownError(szErrorString);
            }

            /// <summary>
            /// Code-returning form of the static GetSingleMid, which wraps the same import and
            /// throws on anything other than RET_OK.
            /// </summary>
            public ApciDef.ReturnCode APCIGetSingleMid(byte mid, ref ApciDef.ComProps comProps, out ApciDef.MidInfo midInfo)
            {
                midInfo = new ApciDef.MidInfo();
                return (ApciDef.ReturnCode)Dll.APCIGetSingleMid(mid, ref comProps, midInfo);
            }

            /// <summary>
            /// dValue[0] is passed by reference, so the value lands in the first element of the
            /// caller's array. A null or empty array therefore fails in managed code before any
            /// native call is made. An out parameter cannot be passed as ref until it is assigned,
            /// so the time goes through a zero-initialized local and is copied into ulTime after
            /// the call, whatever code comes back.
            /// </summary>
            public ApciDef.ReturnCode APCIReadNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, double[] dValue, out uint ulTime, ApciDef.Fingerprint fingerPrint)
            {
                uint tempTime = 0;
                byte retval = Dll.APCIReadNumericParameter(EnsureParameterStructNotDerivedType(param), ref comStruct, ref dValue[0], ref tempTime, fingerPrint);
                ulTime = tempTime;
                return (ApciDef.ReturnCode)retval;
            }

            /// <summary>
            /// Unlike the numeric read, ulTime is ref here: the caller's current value is sent in
            /// and the native value comes straight back. sValue needs enough capacity for the text.
            /// </summary>
            public ApciDef.ReturnCode APCIReadStringParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, StringBuilder sValue, ref uint ulTime, ApciDef.Fingerprint fingerPrint)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadStringParameter(EnsureParameterStructNotDerivedType(param), ref comStruct, sValue, ref ulTime, fingerPrint);
            }

            /// <summary>
            /// Normalizes the parameter struct to the base type, then gives oldFingerPrint a fresh
            /// object that goes to the native call beside newFingerPrint. dValue is a ref to the
            /// array, but only its first element is handed over, by reference.
            /// </summary>
            public ApciDef.ReturnCode APCIWriteNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, ref double[] dValue, ApciDef.Fingerprint newFingerPrint, out ApciDef.Fingerprint oldFingerPrint)
            {
                ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(param);
                oldFingerPrint = new ApciDef.Fingerprint();
                return (ApciDef.ReturnCode)Dll.APCIWriteNumericParameter(parameterStructToUse, ref comStruct, ref dValue[0], newFingerPrint, oldFingerPrint);
            }

            /// <summary>
            /// Same order of steps as the numeric write: normalize, allocate oldFingerPrint, then
            /// call. The import marks sValue [In], so the text is only sent.
            /// </summary>
            public ApciDef.ReturnCode APCIWriteStringParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, StringBuilder sValue, ApciDef.Fingerprint newFingerPrint, out ApciDef.Fingerprint oldFingerPrint)
            {
                ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(param);
                oldFingerPrint = new ApciDef.Fingerprint();
                return (ApciDef.ReturnCode)Dll.APCIWriteStringParameter(parameterStructToUse, ref comStruct, sValue, newFingerPrint, oldFingerPrint);
            }

            /// <summary>
            /// accessMethod is forwarded unchanged. As with the numeric parameter read, the result
            /// lands in dValue[0], so the array needs at least one element.
            /// </summary>
            public ApciDef.ReturnCode APCIReadNumericPID(byte mid, ApciDb.PIDStruct param, ref ApciDef.ComProps comStruct, byte accessMethod, double[] dValue)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadNumericPID(mid, param, ref comStruct, accessMethod, ref dValue[0]);
            }

            /// <summary>
            /// value must have enough capacity for the text. length is an out byte from the native
            /// call, so a reported length never exceeds 255.
            /// </summary>
            public ApciDef.ReturnCode APCIReadStringPID(byte mid, ApciDb.PIDStruct param, ref ApciDef.ComProps comStruct, byte accessMethod, StringBuilder value, out byte length)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadStringPID(mid, param, ref comStruct, accessMethod, value, out length);
            }


            /// <summary>
            /// PPID counterpart of the numeric PID read, without an access method; the result again
            /// goes into dValue[0].
            /// </summary>
            public ApciDef.ReturnCode APCIReadNumericPPID(byte mid, ApciDb.PPIDStruct param, ref ApciDef.ComProps comStruct, double[] dValue)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadNumericPPID(mid, param, ref comStruct, ref dValue[0]);
            }

            /// <summary>
            /// PPID counterpart of the string PID read; length again arrives as a byte.
            /// </summary>
            public ApciDef.ReturnCode APCIReadStringPPID(byte mid, ApciDb.PPIDStruct param, ref ApciDef.ComProps comStruct, StringBuilder value, out byte length)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadStringPPID(mid, param, ref comStruct, value, out length);
            }

            /// <summary>
            /// Copies both lists to arrays and passes their counts cast to short, so a null list
            /// throws before the call. The cast does not check range: in the default unchecked
            /// context, a list of 40000 entries is reported as -25536, because 40000 - 65536 =
            /// -25536.
            /// </summary>
            public ApciDef.ReturnCode APCIStartMonitoringEx(byte mid, List<short> psPidArray, List<short> psPpidArray)
            {
                return (ApciDef.ReturnCode)Dll.APCIStartMonitoringEx(mid, (short)psPidArray.Count, psPidArray.ToArray(), (short)psPpidArray.Count, psPpidArray.ToArray());
            }

            /// <summary>
            /// Takes only the mid; no PID or PPID list is passed to stop monitoring.
            /// </summary>
            public ApciDef.ReturnCode APCIStopMonitoring(byte mid)
            {
                return (ApciDef.ReturnCode)Dll.APCIStopMonitoring(mid);
            }

            /// <summary>
            /// p1Time is filled by the native call. This form checks by number alone, while the
            /// next two take the full PIDStruct and also return the value.
            /// </summary>
            public ApciDef.ReturnCode APCICheckMonitoredPID(byte mid, short pid, out int p1Time)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckMonitoredPID(mid, pid, out p1Time);
            }

            /// <summary>
            /// dValue is a ref to the array, but only the address of dValue[0] reaches the native
            /// side, so that element is where the value appears.
            /// </summary>
            public ApciDef.ReturnCode APCICheckMonitoredNumericPID(byte mid, ApciDb.PIDStruct param, out int p1Time, ref double[] dValue)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckMonitoredNumericPID(mid, param, out p1Time, ref dValue[0]);
            }

            /// <summary>
            /// value needs capacity for the text, and length comes back as a byte.
            /// </summary>
            public ApciDef.ReturnCode APCICheckMonitoredStringPID(byte mid, ApciDb.PIDStruct param, out int p1Time, StringBuilder value, out byte length)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckMonitoredStringPID(mid, param, out p1Time, value, out length);
            }

            /// <summary>
            /// PPID versions of the three PID checks, in the same order and with the same output
            /// rules: p1Time is out, a numeric value goes to dValue[0], and text goes to value with
            /// a byte length.
            /// </summary>
            public ApciDef.ReturnCode APCICheckMonitoredPPID(byte mid, short ppid, out int p1Time)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckMonitoredPPID(mid, ppid, out p1Time);
            }

            public ApciDef.ReturnCode APCICheckMonitoredNumericPPID(byte mid, ApciDb.PPIDStruct param, out int p1Time, ref double[] dValue)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckMonitoredNumericPPID(mid, param, out p1Time, ref dValue[0]);
            }

            public ApciDef.ReturnCode APCICheckMonitoredStringPPID(byte mid, ApciDb.PPIDStruct param, out int p1Time, StringBuilder value, out byte length)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckMonitoredStringPPID(mid, param, out p1Time, value, out length);
            }

            /// <summary>
            /// Only a return code comes back from this request; no value is read through this
            /// signature. The PPID form below has the same shape.
            /// </summary>
            public ApciDef.ReturnCode APCISendRequestForPID(byte mid, short pid, ref ApciDef.ComProps comProps)
            {
                return (ApciDef.ReturnCode)Dll.APCISendRequestForPID(mid, pid, ref comProps);
            }

            public ApciDef.ReturnCode APCISendRequestForPPID(byte mid, short ppid, ref ApciDef.ComProps comProps)
            {
                return (ApciDef.ReturnCode)Dll.APCISendRequestForPPID(mid, ppid, ref comProps);
            }

            /// <summary>
            /// uchNumberOfFilters is passed separately from the pFilter array, and uchInDataLength
            /// separately from puchInData. The reply goes into the caller's puchOutData.
            /// puchOutDataLength is ref, so the caller's value goes in and the native value comes
            /// back, and because it is a byte the length is never above 255.
            /// </summary>
            public ApciDef.ReturnCode APCISendReceive(MailboxFilter.mailboxFilter[] pFilter, byte uchNumberOfFilters, byte[] puchInData, byte uchInDataLength, byte uchPriority, ref ApciDef.ComProps comProps, byte[] puchOutData, ref byte puchOutDataLength)
            {
                return (ApciDef.ReturnCode)Dll.APCISendReceive(pFilter, uchNumberOfFilters, puchInData, uchInDataLength, uchPriority, ref comProps, puchOutData, ref puchOutDataLength);
            }

            /// <summary>
            /// Takes no output buffer, unlike APCISendReceive; ulTimesToSend and
            /// ulTransmissionUpdatePeriod are forwarded unchanged.
            /// </summary>
            public ApciDef.ReturnCode APCISendMessage(byte[] puchInData, byte uchInDataLength, byte uchPriority, uint ulTimesToSend, uint ulTransmissionUpdatePeriod, ref ApciDef.ComProps comProps)
            {
                return (ApciDef.ReturnCode)Dll.APCISendMessage(puchInData, uchInDataLength, uchPriority, ulTimesToSend, ulTransmissionUpdatePeriod, ref comProps);
            }

            /// <summary>
            /// The mailbox comes back as a byte through mailbox, and that byte is the value the
            /// delete, filter, get-next and count methods below take.
            /// </summary>
            public ApciDef.ReturnCode APCICreateMailbox(uint maxNoOfMessages, byte rawMailbox, out byte mailbox)
            {
                return (ApciDef.ReturnCode)Dll.APCICreateMailbox(maxNoOfMessages, rawMailbox, out mailbox);
            }

            public ApciDef.ReturnCode APCIDeleteMailbox(byte mailbox)
            {
                return (ApciDef.ReturnCode)Dll.APCIDeleteMailbox(mailbox);
            }

            /// <summary>
            /// Passes one filter structure by reference, where APCISendReceive takes an array of
            /// them together with a count.
            /// </summary>
            public ApciDef.ReturnCode APCIAddMailboxFilter(byte uchMailbox, ref MailboxFilter.mailboxFilter pFilter)
            {
                return (ApciDef.ReturnCode)Dll.APCIAddMailboxFilter(uchMailbox, ref pFilter);
            }

            public ApciDef.ReturnCode APCIClearMailboxFilters(byte mailbox)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearMailboxFilters(mailbox);
            }

            /// <summary>
            /// The caller supplies message and must size it; unlike the test methods, no buffer is
            /// allocated here. length, time and csOk all come back as outputs of the native call.
            /// </summary>
            public ApciDef.ReturnCode APCIGetNextMessage(byte mailbox, byte[] message, out byte length, out uint time, out byte csOk)
            {
                return (ApciDef.ReturnCode)Dll.APCIGetNextMessage(mailbox, message, out length, out time, out csOk);
            }

            public ApciDef.ReturnCode APCISetMailboxCount(byte mailbox, uint count)
            {
                return (ApciDef.ReturnCode)Dll.APCISetMailboxCount(mailbox, count);
            }

            /// <summary>
            /// type and number are forwarded unchanged; APCIResetSASData below has exactly the same
            /// shape.
            /// </summary>
            public ApciDef.ReturnCode APCIResetTripData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number)
            {
                return (ApciDef.ReturnCode)Dll.APCIResetTripData(mid, ref comProps, type, number);
            }

            public ApciDef.ReturnCode APCIResetSASData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number)
            {
                return (ApciDef.ReturnCode)Dll.APCIResetSASData(mid, ref comProps, type, number);
            }

            /// <summary>
            /// Together with APCIResetAllCodes, this takes no comProps, unlike most calls in this
            /// class.
            /// </summary>
            public ApciDef.ReturnCode APCISetModeForCode(byte mid, byte code, byte mode)
            {
                return (ApciDef.ReturnCode)Dll.APCISetModeForCode(mid, code, mode);
            }

            public ApciDef.ReturnCode APCIResetAllCodes()
            {
                return (ApciDef.ReturnCode)Dll.APCIResetAllCodes();
            }

            /// <summary>
            /// The two StringBuilder arguments are buffers the caller must size. The patch methods
            /// that follow take no block argument, so they act on state that this call sets up
            /// inside the native library.
            /// </summary>
            public ApciDef.ReturnCode APCICreatePatchBlock(byte[] block, int size, StringBuilder mswPartNumber, StringBuilder dst1Partnumber)
            {
                return (ApciDef.ReturnCode)Dll.APCICreatePatchBlock(block, size, mswPartNumber, dst1Partnumber);
            }

            /// <summary>
            /// Takes no arguments, so it acts on the patch state held in the native library.
            /// </summary>
            public ApciDef.ReturnCode APCIClearPatchBlock()
            {
                return (ApciDef.ReturnCode)Dll.APCIClearPatchBlock();
            }

            /// <summary>
            /// The parameter struct is normalized to the base type first, and only dValue[0] is
            /// passed, by reference.
            /// </summary>
            public ApciDef.ReturnCode APCIPatchNumericParameter(ApciDb.ParameterStruct pParameterStruct, double[] dValue)
            {
                ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(pParameterStruct);
                return (ApciDef.ReturnCode)Dll.APCIPatchNumericParameter(parameterStructToUse, ref dValue[0]);
            }

            /// <summary>
            /// Same normalization as the numeric patch; the value is sent as text through sValue.
            /// </summary>
            public ApciDef.ReturnCode APCIPatchStringParameter(ApciDb.ParameterStruct pParameterStruct, StringBuilder sValue)
            {
                ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(pParameterStruct);
                return (ApciDef.ReturnCode)Dll.APCIPatchStringParameter(parameterStructToUse, sValue);
            }

            /// <summary>
            /// Takes no block data, so it works from the patch state in the native library.
            /// APCIWriteBlockEx below receives the bytes directly instead.
            /// </summary>
            public ApciDef.ReturnCode APCIWritePatchBlockEx(ref ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, uint maxBaudrate)
            {
                return (ApciDef.ReturnCode)Dll.APCIWritePatchBlockEx(ref comProps, fingerprint, maxBaudrate);
            }

            /// <summary>
            /// size is forwarded exactly as given, separate from block. The static
            /// WriteBlockExAsync takes it from data.Length instead.
            /// </summary>
            public ApciDef.ReturnCode APCIWriteBlockEx(byte[] block, int size, ref ApciDef.ComProps comProps,
                ApciDef.Fingerprint fingerprint, uint maxBaudrate)
            {
                return (ApciDef.ReturnCode)Dll.APCIWriteBlockEx(block, size, ref comProps, fingerprint, maxBaudrate);
            }

            /// <summary>
            /// A fresh StatsFailureStruct is allocated and handed to the native call, which is how
            /// the out parameter gets its content.
            /// </summary>
            public ApciDef.ReturnCode APCIGetWriteBlockFailureInfo(out ApciDef.StatsFailureStruct statsFailureStruct)
            {
                statsFailureStruct = new ApciDef.StatsFailureStruct();
                return (ApciDef.ReturnCode)Dll.APCIGetWriteBlockFailureInfo(statsFailureStruct);
            }

            /// <summary>
            /// The import marks data [In, Out], so changes the native side makes to the array are
            /// copied back into the caller's array.
            /// </summary>
            public ApciDef.ReturnCode APCIClearBlock(byte[] data)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearBlock(data);
            }

            /// <summary>
            /// Returns both progress outputs. The static CheckWriteBlockProgress uses the same
            /// import but keeps only perThousandWorkDone.
            /// </summary>
            public ApciDef.ReturnCode APCICheckWriteBlockProgress(out byte percentWorkDone, out uint perThousandWorkDone)
            {
                return (ApciDef.ReturnCode)Dll.APCICheckWriteBlockProgress(out percentWorkDone, out perThousandWorkDone);
            }

            /// <summary>
            /// Adds a ProgressStruct, allocated here before the call, to the two progress outputs.
            /// </summary>
            public ApciDef.ReturnCode APCICheckWriteBlockProgressEx(out byte percentWorkDone, out uint perThousandWorkDone, out ApciDef.ProgressStruct progressStruct)
            {
                progressStruct = new ApciDef.ProgressStruct();
                return (ApciDef.ReturnCode)Dll.APCICheckWriteBlockProgressEx(out percentWorkDone, out perThousandWorkDone, progressStruct);
            }

            /// <summary>
            /// pFingerPrint is allocated here for the native side, while puchBlockingTime and
            /// puchResponseCode come straight from native out bytes.
            /// </summary>
            public ApciDef.ReturnCode APCIGetFingerprintDateAndBlockingtime(byte uchMid, byte uchType, byte uchId, ref ApciDef.ComProps pComStruct, out ApciDef.Fingerprint pFingerPrint, out byte puchBlockingTime, out byte puchResponseCode)
            {
                pFingerPrint = new ApciDef.Fingerprint();
                return (ApciDef.ReturnCode)Dll.APCIGetFingerprintDateAndBlockingtime(uchMid, uchType, uchId, ref pComStruct, pFingerPrint, out puchBlockingTime, out puchResponseCode);
            }

            /// <summary>
            /// puchTotal is ref, so the caller's value is sent in and the native value comes back.
            /// pszPartNumber needs enough capacity for the part number text.
            /// </summary>
            public ApciDef.ReturnCode APCIReadSubAssemblyPartNumber(byte uchMID, byte uchType, byte uchNumber, ref ApciDef.ComProps pComStruct, ref byte puchTotal, StringBuilder pszPartNumber)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadSubAssemblyPartNumber(uchMID, uchType, uchNumber, ref pComStruct, ref puchTotal, pszPartNumber);
            }

            /// <summary>
            /// Same buffer rules as the sub-assembly read, keyed by the CSW and sub-CSW numbers
            /// instead of type and number.
            /// </summary>
            public ApciDef.ReturnCode APCIReadSubCSWPartNumber(byte uchMID, byte uchCSWNumber, byte uchSubCSWNumber, ref ApciDef.ComProps pComStruct, ref byte puchTotal, StringBuilder pszPartNumber)
            {
                return (ApciDef.ReturnCode)Dll.APCIReadSubCSWPartNumber(uchMID, uchCSWNumber, uchSubCSWNumber, ref pComStruct, ref puchTotal, pszPartNumber);
            }

            /// <summary>
            /// Disable and enable are separate calls taking the same two arguments, and nothing in
            /// this class records which was called last.
            /// </summary>
            public ApciDef.ReturnCode APCIDisableBroadcast(byte uchMID, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCIDisableBroadcast(uchMID, ref pComStruct);
            }

            public ApciDef.ReturnCode APCIEnableBroadcast(byte uchMID, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCIEnableBroadcast(uchMID, ref pComStruct);
            }

            /// <summary>
            /// The import marks packageInfo [Out]. A new object is created on every call, so each
            /// result is separate from earlier ones.
            /// </summary>
            public ApciDef.ReturnCode APCICheckBlockEx(byte[] data, out ApciDef.PackageInfo packageInfo)
            {
                packageInfo = new ApciDef.PackageInfo();
                return (ApciDef.ReturnCode)Dll.APCICheckBlockEx(data, packageInfo);
            }

            /// <summary>
            /// Enter and leave are separate argument-free calls, and nothing in this class tracks
            /// whether the mode is active.
            /// </summary>
            public ApciDef.ReturnCode APCIEnterEOLMode()
            {
                return (ApciDef.ReturnCode)Dll.APCIEnterEOLMode();
            }

            public ApciDef.ReturnCode APCILeaveEOLMode()
            {
                return (ApciDef.ReturnCode)Dll.APCILeaveEOLMode();
            }

            /// <summary>
            /// Four result objects are allocated before the single native call. cswCount is a plain
            /// out byte, so it is at most 255.
            /// </summary>
            public ApciDef.ReturnCode APCIGetWriteBlockStatistics(out ApciDef.StatsTotalStruct statsTotalStruct, out ApciDef.StatsDswStruct statsDswStruct, out ApciDef.StatsMswStruct statsMswStruct, out ApciDef.StatsDstStruct statsDstStruct,
                out byte cswCount)
            {
                statsTotalStruct = new ApciDef.StatsTotalStruct();
                statsDswStruct = new ApciDef.StatsDswStruct();
                statsMswStruct = new ApciDef.StatsMswStruct();
                statsDstStruct = new ApciDef.StatsDstStruct();
                return (ApciDef.ReturnCode)Dll.APCIGetWriteBlockStatistics(statsTotalStruct, statsDswStruct, statsMswStruct, statsDstStruct, out cswCount);
            }

            /// <summary>
            /// Returns one CSW record per call in a fresh object. It takes no arguments, so it
            /// reads on from state kept in the native library.
            /// </summary>
            public ApciDef.ReturnCode APCIGetNextWriteBlockStatisticsCSW(out ApciDef.StatsCswStruct statsCswStruct)
            {
                statsCswStruct = new ApciDef.StatsCswStruct();
                return (ApciDef.ReturnCode)Dll.APCIGetNextWriteBlockStatisticsCSW(statsCswStruct);
            }

            /// <summary>
            /// Unlike the read methods, this passes the whole value array, with numberOfBytes
            /// forwarded beside it.
            /// </summary>
            public ApciDef.ReturnCode APCIProgramNumericPPID(byte uchMID, ApciDb.PPIDStruct ppidStruct, byte numberOfBytes, double[] value, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCIProgramNumericPPID(uchMID, ppidStruct, numberOfBytes, value, ref pComStruct);
            }

            /// <summary>
            /// length is passed as a byte, independent of value.Length.
            /// </summary>
            public ApciDef.ReturnCode APCIProgramStringPPID(byte uchMID, ApciDb.PPIDStruct ppidStruct, StringBuilder value, byte length, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCIProgramStringPPID(uchMID, ppidStruct, value, length, ref pComStruct);
            }

            /// <summary>
            /// MID monitoring has its own start and stop calls; APCIGetMonitoredMIDs below
            /// allocates the MidMonitorStruct that the native side fills.
            /// </summary>
            public ApciDef.ReturnCode APCIStartMonitoringMIDs()
            {
                return (ApciDef.ReturnCode)Dll.APCIStartMonitoringMIDs();
            }

            public ApciDef.ReturnCode APCIStopMonitoringMIDs()
            {
                return (ApciDef.ReturnCode)Dll.APCIStopMonitoringMIDs();
            }

            public ApciDef.ReturnCode APCIGetMonitoredMIDs(out ApciDef.MidMonitorStruct midMonitorStruct)
            {
                midMonitorStruct = new ApciDef.MidMonitorStruct();
                return (ApciDef.ReturnCode)Dll.APCIGetMonitoredMIDs(midMonitorStruct);
            }

            /// <summary>
            /// Forwards the test info and fingerprint unchanged and returns only the code.
            /// </summary>
            public ApciDef.ReturnCode APCISoftReset(byte uchMid, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCISoftReset(uchMid, pTestInfo, pInFingerPrintStruct, ref pComStruct);
            }

            /// <summary>
            /// cachePropertiesStruct is passed by reference, so any change the native side makes to
            /// it is visible to the caller after the call.
            /// </summary>
            public ApciDef.ReturnCode APCISetCacheProperties(byte mid, ref ApciDef.CacheProperties cachePropertiesStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCISetCacheProperties(mid, ref cachePropertiesStruct);
            }

            public ApciDef.ReturnCode APCISetCacheMode(byte mid, byte mode)
            {
                return (ApciDef.ReturnCode)Dll.APCISetCacheMode(mid, mode);
            }

            public ApciDef.ReturnCode APCIClearCache(byte mid)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearCache(mid);
            }

            /// <summary>
            /// Normalized to the base type before the call, as every method in this file that
            /// passes a ParameterStruct to native code is.
            /// </summary>
            public ApciDef.ReturnCode APCIClearCachedParameter(ApciDb.ParameterStruct pParameterStruct)
            {
                ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(pParameterStruct);
                return (ApciDef.ReturnCode)Dll.APCIClearCachedParameter(parameterStructToUse);
            }

            public ApciDef.ReturnCode APCIClearCacheMap(byte mid)
            {
                return (ApciDef.ReturnCode)Dll.APCIClearCacheMap(mid);
            }

            public ApciDef.ReturnCode APCIAppendToCacheMap(ApciDb.ParameterStruct pParameterStruct)
            {
                ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(pParameterStruct);
                return (ApciDef.ReturnCode)Dll.APCIAppendToCacheMap(parameterStructToUse);
            }

            public ApciDef.ReturnCode APCIFreeCache(byte mid)
            {
                return (ApciDef.ReturnCode)Dll.APCIFreeCache(mid);
            }

            /// <summary>
            /// A new FaultCode receives the first code, and count comes back with it in the same
            /// shape as the first-MID call. APCIReadNextFaultCode then reads on from native state,
            /// one code per call. wantTimes is forwarded unchanged.
            /// </summary>
            public ApciDef.ReturnCode APCIReadFirstFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, out ApciDef.FaultCode faultCode, out int count)
            {
                faultCode = new ApciDef.FaultCode();
                return (ApciDef.ReturnCode)Dll.APCIReadFirstFaultCode(mid, ref comProps, wantTimes, faultCode, out count);
            }

            /// <summary>
            /// Each call gets its own FaultCode object, so codes read earlier keep their values.
            /// </summary>
            public ApciDef.ReturnCode APCIReadNextFaultCode(out ApciDef.FaultCode faultCode)
            {
                faultCode = new ApciDef.FaultCode();
                return (ApciDef.ReturnCode)Dll.APCIReadNextFaultCode(faultCode);
            }

            /// <summary>
            /// Extended counterpart of the fault-code reads, with the same first-then-next shape
            /// and the same fresh-object-per-call rule.
            /// </summary>
            public ApciDef.ReturnCode APCIReadFirstExtendedFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, out ApciDef.FaultCode faultCode, out int count)
            {
                faultCode = new ApciDef.FaultCode();
                return (ApciDef.ReturnCode)Dll.APCIReadFirstExtendedFaultCode(mid, ref comProps, wantTimes, faultCode, out count);
            }

            public ApciDef.ReturnCode APCIReadNextExtendedFaultCode(out ApciDef.FaultCode faultCode)
            {
                faultCode = new ApciDef.FaultCode();
                return (ApciDef.ReturnCode)Dll.APCIReadNextExtendedFaultCode(faultCode);
            }

            /// <summary>
            /// puchOutData is allocated with MAX_MESSAGE_LENGTH_MAILBOX bytes on every call, so
            /// callers never supply a buffer. The used length comes back in the byte
            /// puchOutDataLength, so it always fits. Bytes past that length stay zero from the
            /// allocation unless the native side wrote them.
            /// </summary>
            public ApciDef.ReturnCode APCITestExecuteTest(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, out byte[] puchOutData, ref byte puchOutDataLength)
            {
                puchOutData = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
                return (ApciDef.ReturnCode)Dll.APCITestExecuteTest(uchMID, ref pComStruct, pTestInfo, pInFingerPrintStruct, puchInData, uchInDataLength, ref puchResponseCode, puchOutData, ref puchOutDataLength);
            }

            /// <summary>
            /// Same output-buffer rule as APCITestExecuteTest, but no input data is sent.
            /// </summary>
            public ApciDef.ReturnCode APCITestGetTestResult(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, ref byte puchResponseCode, out byte[] puchOutData, ref byte puchOutDataLength)
            {
                puchOutData = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
                return (ApciDef.ReturnCode)Dll.APCITestGetTestResult(uchMID, ref pComStruct, pTestInfo, pInFingerPrintStruct, ref puchResponseCode, puchOutData, ref puchOutDataLength);
            }

            /// <summary>
            /// Same output-buffer rule, with no test info, fingerprint or response code.
            /// </summary>
            public ApciDef.ReturnCode APCITestExchangeData(byte uchMID, ref ApciDef.ComProps pComStruct, byte[] puchInData, byte uchInDataLength, out byte[] puchOutData, ref byte puchOutDataLength)
            {
                puchOutData = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
                return (ApciDef.ReturnCode)Dll.APCITestExchangeData(uchMID, ref pComStruct, puchInData, uchInDataLength, puchOutData, ref puchOutDataLength);
            }

            /// <summary>
            /// Same argument layout and buffer rule as APCITestExecuteTest, bound to a different
            /// import.
            /// </summary>
            public ApciDef.ReturnCode APCITestControlOutput(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, out byte[] puchOutData, ref byte puchOutDataLength)
            {
                puchOutData = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
                return (ApciDef.ReturnCode)Dll.APCITestControlOutput(uchMID, ref pComStruct, pTestInfo, pInFingerPrintStruct, puchInData, uchInDataLength, ref puchResponseCode, puchOutData, ref puchOutDataLength);
            }

            /// <summary>
            /// Same argument layout and buffer rule again, for the status-input import.
            /// </summary>
            public ApciDef.ReturnCode APCITestGetStatusInput(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, out byte[] puchOutData, ref byte puchOutDataLength)
            {
                puchOutData = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
                return (ApciDef.ReturnCode)Dll.APCITestGetStatusInput(uchMID, ref pComStruct, pTestInfo, pInFingerPrintStruct, puchInData, uchInDataLength, ref puchResponseCode, puchOutData, ref puchOutDataLength);
            }

            public ApciDef.ReturnCode APCISetECUInNormalMode(byte uchMID, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCISetECUInNormalMode(uchMID, ref pComStruct);
            }

            /// <summary>
            /// pVCEMIDStr is passed by reference and filled by the native call; this is the
            /// single-mid form of the first/next pair below.
            /// </summary>
            public ApciDef.ReturnCode APCIVCEGetSingleLogMID(byte uchMID, ref ApciDef.VceMidStruct pVCEMIDStr, ref ApciDef.ComProps pComStruct)
            {
                return (ApciDef.ReturnCode)Dll.APCIVCEGetSingleLogMID(uchMID, ref pVCEMIDStr, ref pComStruct);
            }

            /// <summary>
            /// puchCount comes back with the first record, and APCIVCEGetNextLogMID then reads on
            /// from native state using only the structure.
            /// </summary>
            public ApciDef.ReturnCode APCIVCEGetFirstLogMID(ref ApciDef.VceMidStruct pVCEMIDStr, ref ApciDef.ComProps pComStruct, ref byte puchCount)
            {
                return (ApciDef.ReturnCode)Dll.APCIVCEGetFirstLogMID(ref pVCEMIDStr, ref pComStruct, ref puchCount);
            }

            public ApciDef.ReturnCode APCIVCEGetNextLogMID(ref ApciDef.VceMidStruct pVCEMIDStr)
            {
                return (ApciDef.ReturnCode)Dll.APCIVCEGetNextLogMID(ref pVCEMIDStr);
            }

            /// <summary>
            /// The responding-MIDs buffer is allocated here with MAX_MESSAGE_LENGTH_MAILBOX bytes
            /// for the native side to fill.
            /// </summary>
            public ApciDef.ReturnCode APCIVCEResetLogData(byte uchMID, ref ApciDef.ComProps pComStruct, out byte[] puchRespondingMIDs)
            {
                puchRespondingMIDs = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
                return (ApciDef.ReturnCode)Dll.APCIVCEResetLogData(uchMID, ref pComStruct, puchRespondingMIDs);
            }

            /// <summary>
            /// The buffer is allocated with ulArraySize bytes, and that same size goes to the
            /// native call, so the two always agree. A ulArraySize of 0 gives an empty array.
            /// </summary>
            public ApciDef.ReturnCode APCIVCEGetFirstLogData(byte uchMID, ref ApciDef.ComProps pComStruct, uint ulArraySize, ref ApciDef.VceLogXStruct pLogDataInfo, out byte[] puchLogData)
            {
                puchLogData = new byte[ulArraySize];
                return (ApciDef.ReturnCode)Dll.APCIVCEGetFirstLogData(uchMID, ref pComStruct, ulArraySize, ref pLogDataInfo, puchLogData);
            }

            /// <summary>
            /// Same sizing as the first call. pLogDataInfo is ref, so its current content goes in
            /// and the native result comes back.
            /// </summary>
            public ApciDef.ReturnCode APCIVCEGetNextLogData(ref ApciDef.ComProps pComStruct, uint ulArraySize, ref ApciDef.VceLogXStruct pLogDataInfo, out byte[] puchLogData)
            {
                puchLogData = new byte[ulArraySize];
                return (ApciDef.ReturnCode)Dll.APCIVCEGetNextLogData(ref pComStruct, ulArraySize, ref pLogDataInfo, puchLogData);
            }

            /// <summary>
            /// All three delegates become function pointers, which do not keep them alive, so they
            /// must stay referenced in managed code for as long as the library may call them.
            /// </summary>
            public ApciDef.ReturnCode APCISetLogCallbacks(ApciDef.LogMsgCallbackDelegate logMessage, ApciDef.LogUnexpectedErrorCallbackDelegate logUnexpectedError, ApciDef.LogInternalErrorCallbackDelegate logInternalError)
            {
                return (ApciDef.ReturnCode)Dll.APCISetLogCallbacks(logMessage, logUnexpectedError, logInternalError);
            }

            /// <summary>
            /// Code-returning form of the static OpenCommunication, which uses the same import but
            /// sizes the version buffer itself and throws on failure.
            /// </summary>
            public ApciDef.ReturnCode APCIOpenCommunication(string comPort, string system, uint[] password, StringBuilder dllVersion)
            {
                return (ApciDef.ReturnCode)Dll.APCIOpenCommunication(comPort, system, password, dllVersion);
            }

            /// <summary>
            /// Code-returning form of the static OpenRp1210Communication; here the caller provides
            /// and sizes every StringBuilder.
            /// </summary>
            public ApciDef.ReturnCode APCIOpenRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion, StringBuilder rp1210ApiVersion,
                StringBuilder currentFwVersion, StringBuilder recommendedFwVersion)
            {
                return (ApciDef.ReturnCode)Dll.APCIOpenRp1210Communication(adapterId, protocol, timestampWeight,
                    dllPath, additional, password, apciDllVersion, rp1210DllVersion, rp1210ApiVersion,
                    currentFwVersion, recommendedFwVersion);
            }
        }

        /// <summary>
        /// Reads the version from the native library and throws ApciException tagged
        /// GetInterfaceVersion on anything other than RET_OK, so a returned value always comes from
        /// a successful call.
        /// </summary>
        internal static uint GetInterfaceVersion()
        {
            uint version;
            ApciDef.ReturnCode returnCode = (ApciDef.ReturnCode)Dll.APCIGetInterfaceVersion(out version);
            if (returnCode != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(returnCode, ApciDef.Function.GetInterfaceVersion);
            }
            return version;
        }

        internal static void OpenCommunication(string comPort, string system, uint[] password, out string dllVersion)
        {
            // Capacity 16 is the size of the buffer handed to native code for the version text.
            StringBuilder dllVersionSB = new StringBuilder(16);
            ApciDef.ReturnCode res = (ApciDef.ReturnCode)Dll.APCIOpenCommunication(comPort, system, password, dllVersionSB);
            // dllVersion is assigned only after RET_OK; any other code throws ApciException tagged
            // OpenCommunication before that assignment.
            if (res != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(res, ApciDef.Function.OpenCommunication);
            }
            dllVersion = dllVersionSB.ToString();
        }

        internal static void OpenRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
            uint[] password, out string apciDllVersion, out string rp1210DllVersion, out string rp1210ApiVersion,
            out string currentFwVersion, out string recommendedFwVersion)
        {
            // The first buffer has capacity 16 and the other four 17; these capacities are the
            // buffer sizes native code may write into.
            StringBuilder apciDllVersionSB = new StringBuilder(16);
            StringBuilder rp1210DllVersionSB = new StringBuilder(17);
            StringBuilder rp1210ApiVersionSB = new StringBuilder(17);
            StringBuilder currentFwVersionSB = new StringBuilder(17);
            StringBuilder recommendedFwVersionSB = new StringBuilder(17);

            ApciDef.ReturnCode res = (ApciDef.ReturnCode)Dll.APCIOpenRp1210Communication(adapterId, protocol, timestampWeight,
                dllPath, additional, password, apciDllVersionSB, rp1210DllVersionSB, rp1210ApiVersionSB, currentFwVersionSB, recommendedFwVersionSB);
            // The strings are produced only after RET_OK; any other code throws ApciException
            // tagged OpenCommunicationRp1210, so no partly filled version text reaches the caller.
            if (res != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(res, ApciDef.Function.OpenCommunicationRp1210);
            }
            apciDllVersion = apciDllVersionSB.ToString();
            rp1210DllVersion = rp1210DllVersionSB.ToString();
            rp1210ApiVersion = rp1210ApiVersionSB.ToString();
            currentFwVersion = currentFwVersionSB.ToString();
            recommendedFwVersion = recommendedFwVersionSB.ToString();
        }

        /// <summary>
        /// Throws ApciException tagged CloseCommunication on any code other than RET_OK, so a
        /// failed close surfaces to the caller.
        /// </summary>
        internal static void CloseCommunication()
        {
            ApciDef.ReturnCode res = (ApciDef.ReturnCode)Dll.APCICloseCommunication();
            if (res != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(res, ApciDef.Function.CloseCommunication);
            }
        }

        /// <summary>
        /// Passes a new ComStatus by reference and returns it after the call; clear is forwarded
        /// unchanged, and any code other than RET_OK throws.
        /// </summary>
        internal static ApciDef.ComStatus GetCommunicationStatus(byte clear)
        {
            ApciDef.ComStatus status = new ApciDef.ComStatus();
            ApciDef.ReturnCode res = (ApciDef.ReturnCode)Dll.APCIGetCommunicationStatus(clear, ref status);
            if (res != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(res, ApciDef.Function.GetCommunicationStatus);
            }
            return status;
        }

        /// <summary>
        /// Returns a new MidInfo filled by the native call, or throws ApciException tagged
        /// GetSingleMid.
        /// </summary>
        internal static ApciDef.MidInfo GetSingleMid(byte mid, ApciDef.ComProps comProps)
        {
            ApciDef.MidInfo midInfo = new ApciDef.MidInfo();
            ApciDef.ReturnCode retCode = (ApciDef.ReturnCode)Dll.APCIGetSingleMid(mid, ref comProps, midInfo);
            if (retCode != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(retCode, ApciDef.Function.GetSingleMid);
            }
            return midInfo;
        }

        /// <summary>
        /// Collects every MID. APCIGetFirstMid fills the first record and returns the total count,
        /// then APCIGetNextMid is called count - 1 times. With count 3, index 0 comes from the
        /// first call and indexes 1 and 2 from two next calls. With count 0, an empty array is
        /// returned and no next call is made. Any failing call throws, and the records read before
        /// it are discarded.
        /// </summary>
        internal static ApciDef.MidInfo[] GetAllMids(ApciDef.ComProps comProps)
        {
            ApciDef.MidInfo midInfo;
            int count;

            midInfo = new ApciDef.MidInfo();
            ApciDef.ReturnCode retcode = (ApciDef.ReturnCode)Dll.APCIGetFirstMid(ref comProps, midInfo, out count);
            if (retcode != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(retcode, ApciDef.Function.GetFirstMid);
            }

            ApciDef.MidInfo[] returnValues = new ApciDef.MidInfo[count];
            if (count > 0)
            {
                returnValues[0] = midInfo;
            }

            for (int x = 1; x < count; x++)
            {
                // Each iteration passes a new MidInfo, so every array slot holds its own record.
                midInfo = new ApciDef.MidInfo();
                retcode = (ApciDef.ReturnCode)Dll.APCIGetNextMid(midInfo);

                if (retcode != ApciDef.ReturnCode.RET_OK)
                {
                    throw new ApciException(retcode, ApciDef.Function.GetNextMid);
                }

                returnValues[x] = midInfo;
            }

            return returnValues;
        }


        /// <summary>
        /// Starts a block write with the size taken from data.Length, so a null data throws before
        /// the native call. RET_OK maps to Idle and RET_APCI_BUSY to Busy; every other code throws
        /// ApciException tagged WriteBlockEx. CheckWriteBlockProgress applies the same two-state
        /// mapping, so its results read the same way.
        /// </summary>
        internal static ApciDef.State WriteBlockExAsync(byte[] data, ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, uint maxBaudrate)
        {
            ApciDef.ReturnCode returnCode = (ApciDef.ReturnCode)Dll.APCIWriteBlockEx(data, data.Length, ref comProps, fingerprint, maxBaudrate);
            if (returnCode == ApciDef.ReturnCode.RET_OK)
            {
                return ApciDef.State.Idle;
            }

            if (returnCode == ApciDef.ReturnCode.RET_APCI_BUSY)
            {
                return ApciDef.State.Busy;
            }

            throw new ApciException(returnCode, ApciDef.Function.WriteBlockEx);
        }



        /// <summary>
        /// perThousandWorkDone is written straight into the Progress field through out; for
        /// example, 500 means half the work, since the scale is per thousand. The state follows the
        /// same mapping as WriteBlockExAsync: Idle on RET_OK, Busy on RET_APCI_BUSY, and otherwise
        /// ApciException tagged CheckWriteBlockProgress.
        /// </summary>
        internal static ApciDef.Progress CheckWriteBlockProgress()
        {
            byte percentWorkDone;
            ApciDef.Progress progress = new ApciDef.Progress();
            ApciDef.ReturnCode returnCode = (ApciDef.ReturnCode)Dll.APCICheckWriteBlockProgress(out percentWorkDone, out progress.perThousandWorkDone);
            if (returnCode == ApciDef.ReturnCode.RET_OK)
            {
                progress.state = ApciDef.State.Idle;
            }
            else if (returnCode == ApciDef.ReturnCode.RET_APCI_BUSY)
            {
                progress.state = ApciDef.State.Busy;
            }
            else
            {
                throw new ApciException(returnCode, ApciDef.Function.CheckWriteBlockProgress);
            }
            return progress;
        }

        /// <summary>
        /// Throwing counterpart of DllWrapper.APCIWriteNumericParameter. It does the same
        /// normalization and oldFingerPrint allocation, then throws ApciException tagged
        /// WriteNumericParameter on anything other than RET_OK. Only value[0] is sent, by
        /// reference, so value needs at least one element.
        /// </summary>
        internal static void WriteNumericParameter(ApciDb.ParameterStruct param, ref ApciDef.ComProps comProps, double[] value,
            ApciDef.Fingerprint newFingerprint, out ApciDef.Fingerprint oldFingerPrint)
        {
            ApciDb.ParameterStruct parameterStructToUse = EnsureParameterStructNotDerivedType(param);
            oldFingerPrint = new ApciDef.Fingerprint();
            ApciDef.ReturnCode res = (ApciDef.ReturnCode)Dll.APCIWriteNumericParameter(parameterStructToUse, ref comProps, ref value[0], newFingerprint, oldFingerPrint);
            if (res != ApciDef.ReturnCode.RET_OK)
            {
                throw new ApciException(res, ApciDef.Function.WriteNumericParameter);
            }
        }

        /// <summary>
        /// Every method in this file that passes a ParameterStruct to native code calls this first.
        /// A DescrambledParameterStruct is replaced by the result of its ToParameterStructOnly. Any
        /// other object is returned unchanged, and so is null, because the is test is false for
        /// null.
        /// </summary>
        private static ApciDb.ParameterStruct EnsureParameterStructNotDerivedType(ApciDb.ParameterStruct param)
        {
            bool isDerivedClass = param is ApciDb.DescrambledParameterStruct;
            if (isDerivedClass)
            {
                // as cannot yield null here, because the is check above already succeeded.
                return (param as ApciDb.DescrambledParameterStruct).ToParameterStructOnly();
            }
            else
            {
                return param;
            }
        }

        /// <summary>
        /// Class implementing the imports.
        /// </summary>
        internal class Dll
        {
            /// <summary>
            /// Each import returns the native result as a byte, which callers cast to
            /// ApciDef.ReturnCode. Where EntryPoint is given, the export is found by that string
            /// rather than by the C# method name, so renaming a method keeps the binding, while
            /// editing the string changes which export is bound.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCIGetInterfaceVersion(out uint version);

            /// <summary>
            /// The callback goes to native code as a function pointer, so the delegate must stay
            /// referenced on the managed side while the library can call it.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "G23")]
            public static extern byte APCIUseRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion,
                StringBuilder rp1210ApiVersion, StringBuilder currentFwVersion, StringBuilder recommendedFwVersion, short clientId,
                [MarshalAs(UnmanagedType.FunctionPtr)] ApciDef.Rp1210ConnectionCallbackDelegate msgCallback);

            [DllImport("apci.dll", EntryPoint = "G25")]
            public static extern byte APCIUseRp1210CommunicationEx(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion,
                StringBuilder rp1210ApiVersion, StringBuilder currentFwVersion, StringBuilder recommendedFwVersion, short clientId,
                [MarshalAs(UnmanagedType.FunctionPtr)] ApciDef.Rp1210ConnectionCallbackDelegate msgCallback, int dsrHandling);

            [DllImport("apci.dll", EntryPoint = "G22")]
            public static extern byte APCISetLogCallbacks([MarshalAs(UnmanagedType.FunctionPtr)] ApciDef.LogMsgCallbackDelegate msgCallback,
                [MarshalAs(UnmanagedType.FunctionPtr)] ApciDef.LogUnexpectedErrorCallbackDelegate unexpectedErrorCallback,
                [MarshalAs(UnmanagedType.FunctionPtr)] ApciDef.LogInternalErrorCallbackDelegate internalErrorCallback);

            /// <summary>
            /// CharSet.Ansi converts comPort and system, and the version buffer coming back, as
            /// single-byte ANSI text.
            /// </summary>
            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCIOpenCommunication(string comPort, string system, uint[] password, StringBuilder dllVersion);

            /// <summary>
            /// The export name differs from the C# name only in letter case. Export lookup is
            /// case-sensitive, so the EntryPoint is what makes the binding work.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "APCIOpenRP1210Communication", CharSet = CharSet.Ansi)]
            public static extern byte APCIOpenRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath,
                string additional, uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion,
                StringBuilder rp1210ApiVersion, StringBuilder currentFwVersion, StringBuilder recommendedFwVersion);

            [DllImport("apci.dll")]
            public static extern byte APCICloseCommunication();

            [DllImport("apci.dll")]
            public static extern byte APCIGetCommunicationStatus(byte clear, ref ApciDef.ComStatus comStatus);

            [DllImport("apci.dll")]
            public static extern byte APCIClearFaultCodes(byte mid, ref ApciDef.ComProps comProps);

            [DllImport("apci.dll")]
            public static extern byte APCIClearSingleFaultCode(byte mid, ApciDef.FaultCode faultCode, ref ApciDef.ComProps comProps);

            [DllImport("apci.dll")]
            public static extern byte APCIClearSingleExtendedFaultCode(byte mid, ApciDef.FaultCode faultCode, ref ApciDef.ComProps comProps);

            [DllImport("apci.dll")]
            public static extern byte APCIGetReasonForNoDSR(ref uint pulReason, ref uint pulComProvider, StringBuilder pszReasonText);

            [DllImport("apci.dll")]
            public static extern byte APCIGetLastUnknownError(StringBuilder szErrorString);

            /// <summary>
            /// [Out] tells the marshaler to copy what the native side writes back into the passed
            /// managed object.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "APCIGetSingleMID")]
            public static extern byte APCIGetSingleMid(byte mid, ref ApciDef.ComProps comProps, [Out] ApciDef.MidInfo midInfo);

            /// <summary>
            /// Returns the first record together with the count; GetAllMids relies on that pairing.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "APCIGetFirstMID")]
            public static extern byte APCIGetFirstMid(ref ApciDef.ComProps comProps, [Out] ApciDef.MidInfo midInfo, out int count);

            /// <summary>
            /// ecuDetectionTimeout corresponds to nodeDetectionTimeMs in the wrapper method:
            /// arguments are matched by position, not by name.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "APCIGetFirstMIDExcl")]
            public static extern byte APCIGetFirstMidExcl(ref ApciDef.ComProps comProps,
                uint ecuDetectionTimeout, uint pid243Timeout, [Out] ApciDef.MidInfo midInfo, uint noOfMIDsToExclude, uint[] MIDsToExclude, out int count);

            [DllImport("apci.dll", EntryPoint = "APCIGetNextMID")]
            public static extern byte APCIGetNextMid([Out] ApciDef.MidInfo midInfo);

            [DllImport("apci.dll")]
            public static extern byte APCIReadNumericParameter
                ([MarshalAs(UnmanagedType.LPStruct)] ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, ref double dValue, ref uint ulTime, ApciDef.Fingerprint fingerPrint);

            /// <summary>
            /// Both this and the next import take the struct as [In, Out], so the native result
            /// replaces its contents in place, and take the password array as [In] only.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "Internal14")]
            public static extern byte ScrambleParameterStruct([In, Out] ApciDb.ParameterStruct param, [In] uint[] password);

            [DllImport("apci.dll", EntryPoint = "Internal13")]
            public static extern byte DescrambleParameterStruct([In, Out] ApciDb.ParameterStruct param, [In] uint[] password);

            /// <summary>
            /// [In, Out] on param means changes the native side makes to the struct are copied back
            /// into the object that was passed.
            /// </summary>
            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCIReadStringParameter
                ([In, Out] ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, StringBuilder sValue, ref uint ulTime, ApciDef.Fingerprint fingerPrint);

            [DllImport("apci.dll")]
            public static extern byte APCIWriteNumericParameter
                (ApciDb.ParameterStruct param, [In] ref ApciDef.ComProps comStruct, [In] ref double dValue, [In] ApciDef.Fingerprint newFingerPrint, ApciDef.Fingerprint oldFingerPrint);

            [DllImport("apci.dll")]
            public static extern byte APCIWriteStringParameter
                (ApciDb.ParameterStruct param, [In] ref ApciDef.ComProps comStruct, [In] StringBuilder sValue, [In] ApciDef.Fingerprint newFingerPrint, ApciDef.Fingerprint oldFingerPrint);

            [DllImport("apci.dll")]
            public static extern byte APCIReadNumericPID
                (byte mid, ApciDb.PIDStruct param, ref ApciDef.ComProps comStruct, byte accessMethod, ref double dValue);

            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCIReadStringPID
                (byte mid, ApciDb.PIDStruct param, ref ApciDef.ComProps comStruct, byte accessMethod, StringBuilder value, out byte length);

            [DllImport("apci.dll")]
            public static extern byte APCIReadNumericPPID
                (byte mid, ApciDb.PPIDStruct param, ref ApciDef.ComProps comStruct, ref double dValue);

            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCIReadStringPPID
                (byte mid, ApciDb.PPIDStruct param, ref ApciDef.ComProps comStruct, StringBuilder value, out byte length);

            [DllImport("apci.dll")]
            public static extern byte APCIStartMonitoring(byte mid, short pid);

            /// <summary>
            /// Each count comes before its array; the wrapper derives both counts from List.Count.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCIStartMonitoringEx(byte mid, short noOfPids, short[] psPidArray, short noOfPpids, short[] psPpidArray);

            [DllImport("apci.dll")]
            public static extern byte APCIStopMonitoring(byte mid);

            [DllImport("apci.dll")]
            public static extern byte APCICheckMonitoredPID(byte mid, short pid, out int p1Time);

            [DllImport("apci.dll")]
            public static extern byte APCICheckMonitoredNumericPID(byte mid, ApciDb.PIDStruct param, out int p1Time, ref double dValue);

            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCICheckMonitoredStringPID(byte mid, ApciDb.PIDStruct param, out int p1Time, StringBuilder value, out byte length);

            [DllImport("apci.dll")]
            public static extern byte APCICheckMonitoredPPID(byte mid, short ppid, out int p1Time);

            [DllImport("apci.dll")]
            public static extern byte APCICheckMonitoredNumericPPID(byte mid, ApciDb.PPIDStruct param, out int p1Time, ref double dValue);

            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCICheckMonitoredStringPPID(byte mid, ApciDb.PPIDStruct param, out int p1Time, StringBuilder value, out byte length);

            [DllImport("apci.dll")]
            public static extern byte APCISendRequestForPID(byte mid, short pid, ref ApciDef.ComProps comProps);

            [DllImport("apci.dll")]
            public static extern byte APCISendRequestForPPID(byte mid, short ppid, ref ApciDef.ComProps comProps);

            /// <summary>
            /// The managed name is what the rest of the code calls; the export is found through the
            /// EntryPoint string.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "G3")]
            public static extern byte APCISendReceive(MailboxFilter.mailboxFilter[] pFilter, byte uchNumberOfFilters, byte[] puchInData, byte uchInDataLength,
                byte uchPriority, ref ApciDef.ComProps comProps, byte[] puchOutData, ref byte puchOutDataLength);

            [DllImport("apci.dll", EntryPoint = "G4")]
            public static extern byte APCISendMessage(byte[] puchInData, byte uchInDataLength, byte uchPriority,
                uint ulTimesToSend, uint ulTransmissionUpdatePeriod, ref ApciDef.ComProps comProps);

            [DllImport("apci.dll", EntryPoint = "G5")]
            public static extern byte APCICreateMailbox(uint maxNoOfMessages, byte rawMailbox, out byte mailbox);

            [DllImport("apci.dll", EntryPoint = "G6")]
            public static extern byte APCIDeleteMailbox(byte mailbox);

            [DllImport("apci.dll", EntryPoint = "G7")]
            public static extern byte APCIAddMailboxFilter(byte uchMailbox, ref MailboxFilter.mailboxFilter pFilter);

            [DllImport("apci.dll", EntryPoint = "G8")]
            public static extern byte APCIClearMailboxFilters(byte mailbox);

            [DllImport("apci.dll", EntryPoint = "G9")]
            public static extern byte APCIGetNextMessage(byte mailbox, byte[] message, out byte length, out uint time, out byte csOk);

            [DllImport("apci.dll", EntryPoint = "G10")]
            public static extern byte APCISetMailboxCount(byte mailbox, uint count);

            [DllImport("apci.dll")]
            public static extern byte APCIResetTripData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number);

            [DllImport("apci.dll", EntryPoint = "APCIResetSASData")]
            public static extern byte APCIResetSASData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number);

            [DllImport("apci.dll", EntryPoint = "APCISetModeForCode")]
            public static extern byte APCISetModeForCode(byte mid, byte code, byte mode);

            [DllImport("apci.dll", EntryPoint = "APCIResetAllCodes")]
            public static extern byte APCIResetAllCodes();

            /// <summary>
            /// CharSet.Ansi applies to both part-number buffers.
            /// </summary>
            [DllImport("apci.dll", EntryPoint = "APCICreatePatchBlock", CharSet = CharSet.Ansi)]
            public static extern byte APCICreatePatchBlock(byte[] block, int size, StringBuilder mswPartNumber, StringBuilder dst1Partnumber);

            [DllImport("apci.dll", EntryPoint = "APCIClearPatchBlock")]
            public static extern byte APCIClearPatchBlock();

            [DllImport("apci.dll", EntryPoint = "APCIPatchNumericParameter")]
            public static extern byte APCIPatchNumericParameter(ApciDb.ParameterStruct pParameterStruct, [In] ref double dValue);

            [DllImport("apci.dll", EntryPoint = "APCIPatchStringParameter", CharSet = CharSet.Ansi)]
            public static extern byte APCIPatchStringParameter(ApciDb.ParameterStruct pParameterStruct, StringBuilder sValue);

            [DllImport("apci.dll", EntryPoint = "APCIWritePatchBlockEx")]
            public static extern byte APCIWritePatchBlockEx(ref ApciDef.ComProps comProps, ApciDef.Fingerprint fingerprint, uint maxBaudrate);

            [DllImport("apci.dll", EntryPoint = "APCIWriteBlockEx")]
            public static extern byte APCIWriteBlockEx(byte[] block, int size, ref ApciDef.ComProps comProps,
                ApciDef.Fingerprint fingerprint, uint maxBaudrate);

            [DllImport("apci.dll")]
            public static extern byte APCIGetWriteBlockFailureInfo(ApciDef.StatsFailureStruct statsFailureStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIClearBlock([In, Out] byte[] data);

            [DllImport("apci.dll")]
            public static extern byte APCICheckWriteBlockProgress(out byte percentWorkDone, out uint perThousandWorkDone);

            [DllImport("apci.dll")]
            public static extern byte APCICheckWriteBlockProgressEx(out byte percentWorkDone, out uint perThousandWorkDone, ApciDef.ProgressStruct progressStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIGetFingerprintDateAndBlockingtime(byte uchMid, byte uchType, byte uchId, ref ApciDef.ComProps pComStruct, ApciDef.Fingerprint pFingerPrint, out byte puchBlockingTime, out byte puchResponseCode);

            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCIReadSubAssemblyPartNumber(byte uchMID, byte uchType, byte uchNumber, ref ApciDef.ComProps pComStruct, ref byte puchTotal, StringBuilder pszPartNumber);

            [DllImport("apci.dll", CharSet = CharSet.Ansi)]
            public static extern byte APCIReadSubCSWPartNumber(byte uchMID, byte uchCSWNumber, byte uchSubCSWNumber, ref ApciDef.ComProps pComStruct, ref byte puchTotal, StringBuilder pszPartNumber);

            [DllImport("apci.dll")]
            public static extern byte APCIDisableBroadcast(byte uchMID, ref ApciDef.ComProps pComStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIEnableBroadcast(byte uchMID, ref ApciDef.ComProps pComStruct);

            /// <summary>
            /// [Out] lets the native result reach the PackageInfo object that the wrapper
            /// allocates.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCICheckBlockEx(byte[] data, [Out] ApciDef.PackageInfo packageInfo);

            [DllImport("apci.dll")]
            public static extern byte APCIEnterEOLMode();

            [DllImport("apci.dll")]
            public static extern byte APCILeaveEOLMode();

            [DllImport("apci.dll", EntryPoint = "APCIGetWriteBlockStatistics")]
            public static extern byte APCIGetWriteBlockStatistics(ApciDef.StatsTotalStruct statsTotalStruct, ApciDef.StatsDswStruct statsDswStruct, ApciDef.StatsMswStruct statsMswStruct, ApciDef.StatsDstStruct statsDstStruct,
                out byte cswCount);

            [DllImport("apci.dll")]
            public static extern byte APCIGetNextWriteBlockStatisticsCSW(ApciDef.StatsCswStruct statsCswStruct);

            [DllImport("apci.dll", EntryPoint = "APCIProgramNumericPPID")]
            public static extern byte APCIProgramNumericPPID(byte uchMID, ApciDb.PPIDStruct ppidStruct, byte numberOfBytes, double[] value, ref ApciDef.ComProps pComStruct);

            [DllImport("apci.dll", EntryPoint = "APCIProgramStringPPID", CharSet = CharSet.Ansi)]
            public static extern byte APCIProgramStringPPID(byte uchMID, ApciDb.PPIDStruct ppidStruct, StringBuilder value, byte length, ref ApciDef.ComProps pComStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIStartMonitoringMIDs();

            [DllImport("apci.dll")]
            public static extern byte APCIStopMonitoringMIDs();

            [DllImport("apci.dll")]
            public static extern byte APCIGetMonitoredMIDs(ApciDef.MidMonitorStruct midMonitorStruct);

            [DllImport("apci.dll")]
            public static extern byte APCISoftReset(byte uchMid, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, ref ApciDef.ComProps pComStruct);

            [DllImport("apci.dll")]
            public static extern byte APCISetCacheProperties(byte mid, ref ApciDef.CacheProperties cachePropertiesStruct);

            [DllImport("apci.dll")]
            public static extern byte APCISetCacheMode(byte mid, byte mode);

            [DllImport("apci.dll")]
            public static extern byte APCIClearCache(byte mid);

            [DllImport("apci.dll")]
            public static extern byte APCIClearCachedParameter(ApciDb.ParameterStruct parameterStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIClearCacheMap(byte mid);

            [DllImport("apci.dll")]
            public static extern byte APCIAppendToCacheMap(ApciDb.ParameterStruct parameterStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIFreeCache(byte mid);

            /// <summary>
            /// The first and next forms, standard and extended alike, mark faultCode [Out], so each
            /// call's FaultCode object receives its record.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCIReadFirstFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, [Out] ApciDef.FaultCode faultCode, out int count);

            [DllImport("apci.dll")]
            public static extern byte APCIReadNextFaultCode([Out] ApciDef.FaultCode faultCode);

            [DllImport("apci.dll")]
            public static extern byte APCIReadFirstExtendedFaultCode(byte mid, ref ApciDef.ComProps comProps, byte wantTimes, [Out] ApciDef.FaultCode faultCode, out int count);

            [DllImport("apci.dll")]
            public static extern byte APCIReadNextExtendedFaultCode([Out] ApciDef.FaultCode faultCode);

            /// <summary>
            /// puchInData is [In] and only sent. puchOutData is [Out] and receives the reply, while
            /// puchOutDataLength is ref, so the caller's value also goes in.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCITestExecuteTest(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, [In] byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, [Out] byte[] puchOutData, ref byte puchOutDataLength);

            [DllImport("apci.dll")]
            public static extern byte APCITestGetTestResult(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, ref byte puchResponseCode, [Out] byte[] puchOutData, ref byte puchOutDataLength);

            [DllImport("apci.dll")]
            public static extern byte APCITestExchangeData(byte uchMID, ref ApciDef.ComProps pComStruct, [In] byte[] puchInData, byte uchInDataLength, [Out] byte[] puchOutData, ref byte puchOutDataLength);

            [DllImport("apci.dll")]
            public static extern byte APCITestControlOutput(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, [In] byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, [Out] byte[] puchOutData, ref byte puchOutDataLength);

            [DllImport("apci.dll")]
            public static extern byte APCITestGetStatusInput(byte uchMID, ref ApciDef.ComProps pComStruct, ApciDb.TestInfo pTestInfo, ApciDef.Fingerprint pInFingerPrintStruct, [In] byte[] puchInData, byte uchInDataLength, ref byte puchResponseCode, [Out] byte[] puchOutData, ref byte puchOutDataLength);

            [DllImport("apci.dll")]
            public static extern byte APCISetECUInNormalMode(byte uchMID, ref ApciDef.ComProps pComStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIVCEGetSingleLogMID(byte uchMID, ref ApciDef.VceMidStruct pVCEMIDStr, ref ApciDef.ComProps pComStruct);

            [DllImport("apci.dll")]
            public static extern byte APCIVCEGetFirstLogMID(ref ApciDef.VceMidStruct pVCEMIDStr, ref ApciDef.ComProps pComStruct, ref byte puchCount);

            [DllImport("apci.dll")]
            public static extern byte APCIVCEGetNextLogMID(ref ApciDef.VceMidStruct pVCEMIDStr);

            /// <summary>
            /// An [Out] buffer with no length parameter beside it; the wrapper sizes it with
            /// MAX_MESSAGE_LENGTH_MAILBOX.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCIVCEResetLogData(byte uchMID, ref ApciDef.ComProps pComStruct, [Out] byte[] puchRespondingMIDs);

            /// <summary>
            /// ulArraySize is passed along with the [Out] buffer, and the wrapper allocates the
            /// buffer with exactly that many bytes.
            /// </summary>
            [DllImport("apci.dll")]
            public static extern byte APCIVCEGetFirstLogData(byte uchMID, ref ApciDef.ComProps pComStruct, uint ulArraySize, ref ApciDef.VceLogXStruct pLogDataInfo, [Out] byte[] puchLogData);

            [DllImport("apci.dll")]
            public static extern byte APCIVCEGetNextLogData(ref ApciDef.ComProps pComStruct, uint ulArraySize, ref ApciDef.VceLogXStruct pLogDataInfo, [Out] byte[] puchLogData);
        }

    }

}
