/*
 * Declares the managed data shapes for a native adapter interface. Classes and structs are laid
 * out sequentially with 4-byte packing so the interop marshaler can copy them to and from native
 * memory, and delegates give the callback signatures. Enums hold the function, return, step and
 * reason codes. Most classes compare all their fields, mix them into a 397 multiply-xor hash, and
 * send == and != through object.Equals so null operands are settled first. SaeJ1587Timing wraps a
 * ComProps value and turns it into a 9-byte little-endian blob and back. Several enums give extra
 * names to existing numbers, so turning a number back into a name is not unique.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Torronix.ApciPlus.ApciWrapper
{
    public static partial class ApciDef
    {
        /// <summary>
        /// Because this is a const, its value is copied into every assembly that reads it at
        /// compile time, so a change reaches those assemblies only when they are rebuilt; its byte
        /// type lets it go into a byte field without a cast.
        /// </summary>
        public const byte CacheFramesizeStandard = 21;

        /// <summary>
        /// Holds a retry count and two timeouts for one communication setup. The values live in a
        /// ComProps struct so the same numbers can be handed on unchanged through comProps, and
        /// they can be stored as bytes through Serialize and Deserialize.
        /// </summary>
        public class SaeJ1587Timing
        {
            /// <summary>
            /// ComProps is a struct, so this field holds the three values directly and each
            /// instance owns its own copy; the property setters below can change single members in
            /// place only because this is a field and not a property.
            /// </summary>
            private ComProps timing;

            /// <summary>
            /// Stores the arguments as given, with no range check: zero retries or zero timeouts
            /// are kept as they are, and the order of the parameters differs from the order of the
            /// ComProps members.
            /// </summary>
            public SaeJ1587Timing(byte numberOfRetries, uint sendTimeout, uint receiveTimeout)
            {
                timing.numberOfRetries = numberOfRetries;
                timing.sendTimeout = sendTimeout;
                timing.receiveTimeout = receiveTimeout;
            }

            /// <summary>
            /// Assigning the struct copies all three values, so changing a property on the new
            /// instance later leaves the source unchanged. A null argument throws
            /// NullReferenceException when its field is read.
            /// </summary>
            public SaeJ1587Timing(SaeJ1587Timing saeJ1587Timing)
            {
                timing = saeJ1587Timing.timing;
            }

            public uint SendTimeout
            {
                get { return timing.sendTimeout; }
                set { timing.sendTimeout = value; }
            }

            public uint ReceiveTimeout
            {
                get { return timing.receiveTimeout; }
                set { timing.receiveTimeout = value; }
            }

            public byte NumberOfRetries
            {
                get { return timing.numberOfRetries; }
                set { timing.numberOfRetries = value; }
            }

            /// <summary>
            /// Returns a copy of the struct, since value types are copied on return; changing the
            /// members of the result does not alter this instance, so use the public setters to
            /// change the timing.
            /// </summary>
            internal ComProps comProps
            {
                get { return timing; }
            }

            /// <summary>
            /// Built once when the class is first used, with 2 retries and 1000 for each timeout.
            /// </summary>
            private static SaeJ1587Timing defaultTiming = new SaeJ1587Timing(2, 1000, 1000);

            /// <summary>
            /// Every call returns the same instance, so setting a property on Default changes what
            /// all later readers of Default see; use the copy constructor to get an independent
            /// value to adjust.
            /// </summary>
            public static SaeJ1587Timing Default
            {
                get { return defaultTiming; }
            }

            /// <summary>
            /// Writes 9 bytes with no padding: retries at offset 0, send timeout at 1 to 4 and
            /// receive timeout at 5 to 8, each uint little-endian. For Default (2, 1000, 1000) the
            /// result is 02 E8 03 00 00 E8 03 00 00, since 1000 is 0x3E8. This differs from the
            /// 12-byte marshaled layout of ComProps, which pads after the byte.
            /// </summary>
            public byte[] Serialize()
            {
                var ms = new MemoryStream();
                // The encoding affects only strings, and none are written here, so the bytes
                // depend only on the three numbers.
                using (var writer = new BinaryWriter(ms, Encoding.UTF8))
                {
                    // The write order here fixes the byte order that Deserialize reads back, so
                    // the two methods must be changed together.
                    writer.Write(NumberOfRetries);
                    writer.Write(SendTimeout);
                    writer.Write(ReceiveTimeout);

                    // The array is taken inside the using block, while the writer still wraps the
                    // stream, and it holds exactly the bytes written so far.
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// Reads the layout that Serialize writes. Fewer than 9 bytes makes BinaryReader throw
            /// EndOfStreamException, bytes after the ninth are ignored, and a null array makes the
            /// MemoryStream constructor throw.
            /// </summary>
            public static SaeJ1587Timing Deserialize(byte[] data)
            {
                using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                {
                    // The reads follow the write order, a byte and then two uints, so the 9-byte
                    // example from Serialize yields retries 2 and both timeouts 1000.
                    byte numberOfRetries = reader.ReadByte();
                    uint sendTimeout = reader.ReadUInt32();
                    uint receiveTimeout = reader.ReadUInt32();

                    return new SaeJ1587Timing(numberOfRetries, sendTimeout, receiveTimeout);
                }
            }
        }

        /// <summary>
        /// Marshaled as a fixed 8-character string followed by three bytes. Under the default ANSI
        /// character set the bytes sit at offsets 8, 9 and 10, and 4-byte packing pads the size to
        /// 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class Fingerprint
        {
            /// <summary>
            /// SizeConst counts the terminating null, so at most 7 characters survive marshaling to
            /// native memory; longer strings are cut. A null value is compared and hashed like any
            /// other value below.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)] public string value;

            public byte year;
            public byte month;
            public byte day;

            /// <summary>
            /// Compares the string ordinally and then the three bytes. It assumes other is not
            /// null; that is checked by the public override, its only caller here.
            /// </summary>
            protected bool Equals(Fingerprint other)
            {
                return string.Equals(value, other.value) && year == other.year && month == other.month && day == other.day;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Comparing exact runtime types means an instance of a derived class never equals
                // a plain Fingerprint, even when every field matches, which keeps Equals
                // symmetric.
                if (obj.GetType() != this.GetType()) return false;
                return Equals((Fingerprint) obj);
            }

            /// <summary>
            /// Starts from the string hash, or 0 for null, and then repeats h = h * 397 ^ field for
            /// each byte; a byte hashes to its own value. With a null value, year 1, month 2 and
            /// day 3: 0*397^1 = 1, 1*397^2 = 399, 399*397 = 158403 and 158403^3 = 158400. Equal
            /// instances always give equal hashes, because the same fields feed both methods.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (value != null ? value.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ year.GetHashCode();
                    hashCode = (hashCode * 397) ^ month.GetHashCode();
                    hashCode = (hashCode * 397) ^ day.GetHashCode();
                    return hashCode;
                }
            }

            /// <summary>
            /// object.Equals(left, right) returns true when both are null and false when only one
            /// is, and calls the override only when both are set, so == never throws on null.
            /// </summary>
            public static bool operator ==(Fingerprint left, Fingerprint right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(Fingerprint left, Fingerprint right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// With 4-byte packing the offsets are: stepCount 0, noOfSteps 4, the four step bytes 8 to
        /// 11, retry 12, then 3 bytes of padding, baudrate 16, percentWorkDone 20, 3 bytes of
        /// padding, and perThousandWorkDone 24, for a total of 28 bytes. Reordering or retyping a
        /// field moves every later offset, and the native side would then read the wrong bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class ProgressStruct
        {
            public uint stepCount;
            public uint noOfSteps;

            public byte stepType;
            public byte stepTypeCount;
            public byte noOfStepType;
            public byte stepTypeId;

            public byte retry;
            /// <summary>
            /// This uint is aligned to 4, so it starts at offset 16 and not at 13, directly after
            /// retry.
            /// </summary>
            public uint baudrate;

            public byte percentWorkDone;
            public uint perThousandWorkDone;

            /// <summary>
            /// Compares all ten fields, so two progress reports are equal only when every counter,
            /// the baud rate and both completion figures match.
            /// </summary>
            protected bool Equals(ProgressStruct other)
            {
                return stepCount == other.stepCount && noOfSteps == other.noOfSteps && stepType == other.stepType && stepTypeCount == other.stepTypeCount && noOfStepType == other.noOfStepType && stepTypeId == other.stepTypeId && retry == other.retry && baudrate == other.baudrate && percentWorkDone == other.percentWorkDone && perThousandWorkDone == other.perThousandWorkDone;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((ProgressStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // The uint-to-int casts wrap inside unchecked instead of throwing; for
                    // example, 3000000000 becomes -1294967296. The hash stays deterministic
                    // because only the bit pattern matters.
                    int hashCode = (int) stepCount;
                    hashCode = (hashCode * 397) ^ (int) noOfSteps;
                    hashCode = (hashCode * 397) ^ stepType.GetHashCode();
                    hashCode = (hashCode * 397) ^ stepTypeCount.GetHashCode();
                    hashCode = (hashCode * 397) ^ noOfStepType.GetHashCode();
                    hashCode = (hashCode * 397) ^ stepTypeId.GetHashCode();
                    hashCode = (hashCode * 397) ^ retry.GetHashCode();
                    hashCode = (hashCode * 397) ^ (int) baudrate;
                    hashCode = (hashCode * 397) ^ percentWorkDone.GetHashCode();
                    hashCode = (hashCode * 397) ^ (int) perThousandWorkDone;
                    return hashCode;
                }
            }

            public static bool operator ==(ProgressStruct left, ProgressStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(ProgressStruct left, ProgressStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Four bytes fill offsets 0 to 3, so lastSentByteChunkAddress sits at 4 with no padding,
        /// and the marshaled size is 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class StatsFailureStruct
        {
            public byte reason;

            public byte stepType;
            public byte stepTypeId;
            public byte lastSentCommand;

            public uint lastSentByteChunkAddress;

            protected bool Equals(StatsFailureStruct other)
            {
                // All five fields take part, so two failure reports that differ only in the chunk
                // address are not equal.
                return reason == other.reason && stepType == other.stepType && stepTypeId == other.stepTypeId && lastSentCommand == other.lastSentCommand && lastSentByteChunkAddress == other.lastSentByteChunkAddress;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((StatsFailureStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = reason.GetHashCode();
                    hashCode = (hashCode * 397) ^ stepType.GetHashCode();
                    hashCode = (hashCode * 397) ^ stepTypeId.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastSentCommand.GetHashCode();
                    hashCode = (hashCode * 397) ^ (int) lastSentByteChunkAddress;
                    return hashCode;
                }
            }

            public static bool operator ==(StatsFailureStruct left, StatsFailureStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(StatsFailureStruct left, StatsFailureStruct right)
            {
                return !Equals(left, right);
            }
        }


        /// <summary>
        /// Three consecutive uints at offsets 0, 4 and 8 give 12 bytes with no padding. Equality
        /// and the hash use all three.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class StatsTotalStruct
        {
            public uint noOfMsgsSent;
            public uint noOfResends;
            public uint time;

            protected bool Equals(StatsTotalStruct other)
            {
                return noOfMsgsSent == other.noOfMsgsSent && noOfResends == other.noOfResends && time == other.time;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((StatsTotalStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (int) noOfMsgsSent;
                    hashCode = (hashCode * 397) ^ (int) noOfResends;
                    hashCode = (hashCode * 397) ^ (int) time;
                    return hashCode;
                }
            }

            public static bool operator ==(StatsTotalStruct left, StatsTotalStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(StatsTotalStruct left, StatsTotalStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Seven uints give a 28-byte block with no padding, in the order the native side has to
        /// use. The hash folds them in the same order as they are declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class StatsDswStruct
        {
            public uint noOfBytesToWrite;
            public uint noOfBytesWritten;
            public uint baudrate;

            public uint noOfMsgsSent;

            public uint noOfResends;

            public uint writeTime;

            public uint flashChecksumCalculationTime;

            protected bool Equals(StatsDswStruct other)
            {
                return noOfBytesToWrite == other.noOfBytesToWrite && noOfBytesWritten == other.noOfBytesWritten && baudrate == other.baudrate && noOfMsgsSent == other.noOfMsgsSent && noOfResends == other.noOfResends && writeTime == other.writeTime && flashChecksumCalculationTime == other.flashChecksumCalculationTime;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((StatsDswStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (int) noOfBytesToWrite;
                    hashCode = (hashCode * 397) ^ (int) noOfBytesWritten;
                    hashCode = (hashCode * 397) ^ (int) baudrate;
                    hashCode = (hashCode * 397) ^ (int) noOfMsgsSent;
                    hashCode = (hashCode * 397) ^ (int) noOfResends;
                    hashCode = (hashCode * 397) ^ (int) writeTime;
                    hashCode = (hashCode * 397) ^ (int) flashChecksumCalculationTime;
                    return hashCode;
                }
            }

            public static bool operator ==(StatsDswStruct left, StatsDswStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(StatsDswStruct left, StatsDswStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Nine uints give 36 bytes. Compared with the DSW block, flashEraseTime comes before
        /// writeTime and flashRestartTime comes last, so the two classes cannot share one layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class StatsMswStruct
        {
            public uint noOfBytesToWrite;
            public uint noOfBytesWritten;
            public uint baudrate;

            public uint noOfMsgsSent;

            public uint noOfResends;

            public uint flashEraseTime;
            public uint writeTime;
            public uint flashChecksumCalculationTime;

            public uint flashRestartTime;

            protected bool Equals(StatsMswStruct other)
            {
                return noOfBytesToWrite == other.noOfBytesToWrite && noOfBytesWritten == other.noOfBytesWritten && baudrate == other.baudrate && noOfMsgsSent == other.noOfMsgsSent && noOfResends == other.noOfResends && flashEraseTime == other.flashEraseTime && writeTime == other.writeTime && flashChecksumCalculationTime == other.flashChecksumCalculationTime && flashRestartTime == other.flashRestartTime;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((StatsMswStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (int) noOfBytesToWrite;
                    hashCode = (hashCode * 397) ^ (int) noOfBytesWritten;
                    hashCode = (hashCode * 397) ^ (int) baudrate;
                    hashCode = (hashCode * 397) ^ (int) noOfMsgsSent;
                    hashCode = (hashCode * 397) ^ (int) noOfResends;
                    hashCode = (hashCode * 397) ^ (int) flashEraseTime;
                    hashCode = (hashCode * 397) ^ (int) writeTime;
                    hashCode = (hashCode * 397) ^ (int) flashChecksumCalculationTime;
                    hashCode = (hashCode * 397) ^ (int) flashRestartTime;
                    return hashCode;
                }
            }

            public static bool operator ==(StatsMswStruct left, StatsMswStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(StatsMswStruct left, StatsMswStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Six uints give 24 bytes; time sits at offset 20.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class StatsDstStruct
        {
            public uint noOfBytesToWrite;
            public uint noOfBytesWritten;
            public uint baudrate;

            public uint noOfMsgsSent;

            public uint noOfResends;

            public uint time;

            protected bool Equals(StatsDstStruct other)
            {
                return noOfBytesToWrite == other.noOfBytesToWrite && noOfBytesWritten == other.noOfBytesWritten && baudrate == other.baudrate && noOfMsgsSent == other.noOfMsgsSent && noOfResends == other.noOfResends && time == other.time;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((StatsDstStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (int) noOfBytesToWrite;
                    hashCode = (hashCode * 397) ^ (int) noOfBytesWritten;
                    hashCode = (hashCode * 397) ^ (int) baudrate;
                    hashCode = (hashCode * 397) ^ (int) noOfMsgsSent;
                    hashCode = (hashCode * 397) ^ (int) noOfResends;
                    hashCode = (hashCode * 397) ^ (int) time;
                    return hashCode;
                }
            }

            public static bool operator ==(StatsDstStruct left, StatsDstStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(StatsDstStruct left, StatsDstStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// The leading byte is followed by 3 bytes of padding, so noOfBytesToWrite starts at offset
        /// 4. The eight uints after it bring the size to 36 bytes, and cswNo takes part in equality
        /// and the hash like the other fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class StatsCswStruct
        {
            public byte cswNo;
            public uint noOfBytesToWrite;
            public uint noOfBytesWritten;
            public uint baudrate;

            public uint noOfMsgsSent;

            public uint noOfResends;

            public uint flashEraseTime;
            public uint writeTime;
            public uint flashChecksumCalculationTime;

            protected bool Equals(StatsCswStruct other)
            {
                return cswNo == other.cswNo && noOfBytesToWrite == other.noOfBytesToWrite && noOfBytesWritten == other.noOfBytesWritten && baudrate == other.baudrate && noOfMsgsSent == other.noOfMsgsSent && noOfResends == other.noOfResends && flashEraseTime == other.flashEraseTime && writeTime == other.writeTime && flashChecksumCalculationTime == other.flashChecksumCalculationTime;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((StatsCswStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = cswNo.GetHashCode();
                    hashCode = (hashCode * 397) ^ (int) noOfBytesToWrite;
                    hashCode = (hashCode * 397) ^ (int) noOfBytesWritten;
                    hashCode = (hashCode * 397) ^ (int) baudrate;
                    hashCode = (hashCode * 397) ^ (int) noOfMsgsSent;
                    hashCode = (hashCode * 397) ^ (int) noOfResends;
                    hashCode = (hashCode * 397) ^ (int) flashEraseTime;
                    hashCode = (hashCode * 397) ^ (int) writeTime;
                    hashCode = (hashCode * 397) ^ (int) flashChecksumCalculationTime;
                    return hashCode;
                }
            }

            public static bool operator ==(StatsCswStruct left, StatsCswStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(StatsCswStruct left, StatsCswStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// The array marshals inline as 256 uints, 1024 bytes, so ulMonitoredTime sits at offset
        /// 1024 and the block is 1028 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class MidMonitorStruct
        {
            /// <summary>
            /// The initializer gives exactly SizeConst elements, as many as a byte has values. Any
            /// array put here in its place must have 256 elements for the inline layout to line up.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public uint[] ulMIDMessageCount = new uint[256];
            
            public uint ulMonitoredTime;

            protected bool Equals(MidMonitorStruct other)
            {
                // The structural comparer checks the arrays element by element. Plain array
                // equality would compare references, and then two separately filled instances
                // would never be equal.
                return ulMonitoredTime == other.ulMonitoredTime && StructuralComparisons.StructuralEqualityComparer.Equals(ulMIDMessageCount, other.ulMIDMessageCount);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((MidMonitorStruct) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // The structural hash is taken over the array contents, which keeps it
                    // consistent with the element-wise Equals; a null array adds 0.
                    return ((int) ulMonitoredTime * 397) ^ (ulMIDMessageCount != null ? StructuralComparisons.StructuralEqualityComparer.GetHashCode(ulMIDMessageCount) : 0);
                }
            }

            public static bool operator ==(MidMonitorStruct left, MidMonitorStruct right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(MidMonitorStruct left, MidMonitorStruct right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Offsets: version 0 to 8, the three bytes 9 to 11, mswMaxMessageLength 12, the three
        /// part-number strings at 16, 25 and 34, then, after 1 byte of padding, the three 6-entry
        /// uint arrays at 44, 68 and 92, for 116 bytes in all. This class has no Equals override,
        /// so == compares references.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class PackageInfo
        {
            /// <summary>
            /// Each 9-character buffer keeps at most 8 characters plus the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string version;

            public byte mid;
            public byte mswIncluded;
            public byte diagnosticConnectorProgrammable;

            public uint mswMaxMessageLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string ecuPartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string mswPartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)] public string dst1PartNumber;

            /// <summary>
            /// The array fields start out null. Marshaling from native memory fills them with 6
            /// values each, and a caller that sends the class to native code has to assign
            /// 6-element arrays itself.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public uint[] supportedDswBaudrates;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public uint[] supportedMswBaudrates;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public uint[] supportedDstBaudrates;
        }

        /// <summary>
        /// Every member is a byte or a byte string, so there is no padding: mid 0, hwPartNumber 1,
        /// hwIssue 22, swPartNumber 26, swIssue 47, make 51, architecture 57, serialNumber 58, the
        /// date bytes 79 to 81, ds1PartNumber 82, ds1Issue 103, ds2PartNumber 107, ds2Issue 128,
        /// rawHwInfo 132 and rawSwInfo 386, for 642 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class MidInfo
        {
            public byte mid;

            /// <summary>
            /// With the terminator counted, buffers of 21, 4 and 6 hold at most 20, 3 and 5
            /// characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string hwPartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string hwIssue;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string swPartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string swIssue;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)] public string make;
            public byte architecture;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string serialNumber;
            public byte year;
            public byte month;
            public byte day;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string ds1PartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string ds1Issue;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] public string ds2PartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string ds2Issue;

            /// <summary>
            /// The two raw buffers have different sizes (254 and 256), and together they take up
            /// most of the 642 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 254)]
            public string rawHwInfo;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string rawSwInfo;

            protected bool Equals(MidInfo other)
            {
                // string.Equals(a, b) compares ordinally and treats two nulls as equal, so a field
                // that marshals as null on both sides does not block equality; the hash uses 0 for
                // null to match.
                return mid == other.mid && string.Equals(hwPartNumber, other.hwPartNumber) && string.Equals(hwIssue, other.hwIssue) && string.Equals(swPartNumber, other.swPartNumber) && string.Equals(swIssue, other.swIssue) && string.Equals(make, other.make) && architecture == other.architecture && string.Equals(serialNumber, other.serialNumber) && year == other.year && month == other.month && day == other.day && string.Equals(ds1PartNumber, other.ds1PartNumber) && string.Equals(ds1Issue, other.ds1Issue) && string.Equals(ds2PartNumber, other.ds2PartNumber) && string.Equals(ds2Issue, other.ds2Issue) && string.Equals(rawHwInfo, other.rawHwInfo) && string.Equals(rawSwInfo, other.rawSwInfo);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((MidInfo) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = mid.GetHashCode();
                    hashCode = (hashCode * 397) ^ (hwPartNumber != null ? hwPartNumber.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (hwIssue != null ? hwIssue.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (swPartNumber != null ? swPartNumber.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (swIssue != null ? swIssue.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (make != null ? make.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ architecture.GetHashCode();
                    hashCode = (hashCode * 397) ^ (serialNumber != null ? serialNumber.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ year.GetHashCode();
                    hashCode = (hashCode * 397) ^ month.GetHashCode();
                    hashCode = (hashCode * 397) ^ day.GetHashCode();
                    hashCode = (hashCode * 397) ^ (ds1PartNumber != null ? ds1PartNumber.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (ds1Issue != null ? ds1Issue.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (ds2PartNumber != null ? ds2PartNumber.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (ds2Issue != null ? ds2Issue.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (rawHwInfo != null ? rawHwInfo.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (rawSwInfo != null ? rawSwInfo.GetHashCode() : 0);
                    return hashCode;
                }
            }

            public static bool operator ==(MidInfo left, MidInfo right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(MidInfo left, MidInfo right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Offsets: type 0, 1 byte of padding, identifier 2, fmi to timesIncluded 4 to 8, 3 bytes
        /// of padding, firstTime 12, lastTime 20, the ten date bytes 28 to 37, make 38,
        /// architecture 44, diagnosticInfoLength 45, diagnosticInfo 46, for 294 bytes rounded up to
        /// 296.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public class FaultCode
        {
            public byte type;

            /// <summary>
            /// A short is aligned to 2, so it starts at offset 2 and not at 1.
            /// </summary>
            public short identifier;

            public byte fmi;
            public byte countIncluded;
            public byte counter;
            public byte active;
            public byte timesIncluded;

            /// <summary>
            /// Pack = 4 caps the alignment of double at 4, so firstTime starts at 12. With the
            /// default packing it would align to 8 and start at 16, shifting everything after it.
            /// </summary>
            public double firstTime;
            public double lastTime;

            public byte firstYear;
            public byte firstMonth;
            public byte firstDay;
            public byte firstHour;
            public byte firstMinute;
            public byte lastYear;
            public byte lastMonth;
            public byte lastDay;
            public byte lastHour;
            public byte lastMinute;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)] public string make;

            public byte architecture;
            public byte diagnosticInfoLength;

            /// <summary>
            /// Always marshals all 248 bytes, whatever diagnosticInfoLength says. The field starts
            /// out null, so it has to be given 248 bytes before the class is sent to native code.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 248)]
            public byte[] diagnosticInfo;

            protected bool Equals(FaultCode other)
            {
                // The structural comparison covers all 248 array bytes, including those past
                // diagnosticInfoLength, so leftover bytes there make otherwise matching codes
                // unequal. double.Equals counts two NaN times as equal, which keeps equality
                // reflexive.
                return type == other.type && identifier == other.identifier && fmi == other.fmi && countIncluded == other.countIncluded && counter == other.counter && active == other.active && timesIncluded == other.timesIncluded && firstTime.Equals(other.firstTime) && lastTime.Equals(other.lastTime) && firstYear == other.firstYear && firstMonth == other.firstMonth && firstDay == other.firstDay && firstHour == other.firstHour && firstMinute == other.firstMinute && lastYear == other.lastYear && lastMonth == other.lastMonth && lastDay == other.lastDay && lastHour == other.lastHour && lastMinute == other.lastMinute && string.Equals(make, other.make) && architecture == other.architecture && diagnosticInfoLength == other.diagnosticInfoLength && StructuralComparisons.StructuralEqualityComparer.Equals(diagnosticInfo, other.diagnosticInfo);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((FaultCode) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = type.GetHashCode();
                    hashCode = (hashCode * 397) ^ identifier.GetHashCode();
                    hashCode = (hashCode * 397) ^ fmi.GetHashCode();
                    hashCode = (hashCode * 397) ^ countIncluded.GetHashCode();
                    hashCode = (hashCode * 397) ^ counter.GetHashCode();
                    hashCode = (hashCode * 397) ^ active.GetHashCode();
                    hashCode = (hashCode * 397) ^ timesIncluded.GetHashCode();
                    hashCode = (hashCode * 397) ^ firstTime.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastTime.GetHashCode();
                    hashCode = (hashCode * 397) ^ firstYear.GetHashCode();
                    hashCode = (hashCode * 397) ^ firstMonth.GetHashCode();
                    hashCode = (hashCode * 397) ^ firstDay.GetHashCode();
                    hashCode = (hashCode * 397) ^ firstHour.GetHashCode();
                    hashCode = (hashCode * 397) ^ firstMinute.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastYear.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastMonth.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastDay.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastHour.GetHashCode();
                    hashCode = (hashCode * 397) ^ lastMinute.GetHashCode();
                    hashCode = (hashCode * 397) ^ (make != null ? make.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ architecture.GetHashCode();
                    hashCode = (hashCode * 397) ^ diagnosticInfoLength.GetHashCode();
                    hashCode = (hashCode * 397) ^ (diagnosticInfo != null ? StructuralComparisons.StructuralEqualityComparer.GetHashCode(diagnosticInfo) : 0);
                    return hashCode;
                }
            }

            public static bool operator ==(FaultCode left, FaultCode right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(FaultCode left, FaultCode right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Plain managed holder with no layout attribute, so it is not meant for direct marshaling.
        /// ComProvider is a bare uint and not a CommunicationProvider value.
        /// </summary>
        public class ReasonForNoDsr
        {
            public NoDsrReason Reason;
            public uint ComProvider;
            public string ReasonText;

            /// <summary>
            /// Leaves out the text part when ReasonText is null or empty: NoVehiclePower with no
            /// text prints "Reason: ApciNoDsrReasonNoVehiclePower", and with text "x" it adds ",
            /// ReasonText: x". A reason of 0 or 2 has two names, and enum formatting does not fix
            /// which of the two is printed.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Reason: {0}{1}", Reason, GetReasonText());
            }

            /// <summary>
            /// Both null and "" give an empty suffix, so the two cases print the same.
            /// </summary>
            private string GetReasonText()
            {
                if (string.IsNullOrEmpty(ReasonText))
                {
                    return string.Empty;
                }

                return string.Format(", ReasonText: {0}", ReasonText);
            }
        }


        /// <summary>
        /// The values 0 and 1 are given explicitly so they keep their numbers if members are added
        /// or reordered.
        /// </summary>
        public enum CacheMethod
        {
            Simple = 0,
            Optimized = 1,
        }

        public enum CacheMode
        {
            Off = 0,
            On = 1,
        }

        /// <summary>
        /// Two bytes with no padding before them; a struct is copied by value, so changing a
        /// received copy does not alter the sender's copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CacheProperties
        {
            public byte uchMethod;
            public byte uchFrameSize;
        }

        /// <summary>
        /// Marshaled as 12 bytes: numberOfRetries at 0, 3 bytes of padding, sendTimeout at 4 and
        /// receiveTimeout at 8. SaeJ1587Timing.Serialize writes the same values packed into 9
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct ComProps
        {
            public byte numberOfRetries;
            public uint sendTimeout;
            public uint receiveTimeout;
        }

        /// <summary>
        /// Two consecutive bytes with no padding between them, 2 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct ComStatus
        {
            public byte currentDsrStatus;
            public byte dsrHasBeenDown;
        }

        /// <summary>
        /// Each member carries an explicit hexadecimal value, so the numbers do not follow
        /// declaration order, and an int is needed to hold the largest of them.
        /// </summary>
        public enum CommunicationProvider
        {
            Generic = 0x0,
            RpciMackRp1210a = 0x12C,
            VaibActiaVci = 0x190,
            MatrisVce = 0x1F4,
            Apci88890020 = 0x54C5AA4,
        }

        /// <summary>
        /// NotDefined takes the next number, 3, after the three handling modes.
        /// </summary>
        public enum DsrHandling
        {
            CheckDsr = 0,
            IgnoreDsr = 1,
            TreatVehiclePowerAsDsr = 2,

            NotDefined = 3
        }

        /// <summary>
        /// Every member has an explicit number, and numbers that are not listed have no name:
        /// casting one gives a value that Enum.IsDefined rejects and that ToString prints as
        /// digits. The names with an Apci prefix share values with the earlier members, so ToString
        /// on a shared value may return either name.
        /// </summary>
        public enum Function
        {
            /// <summary>	An enum constant representing unknown function. Value = 0 </summary>
            Unknown = 0,

            OpenCommunication = 1,
            CloseCommunication = 2,
            GetCommunicationStatus = 3,
            EnterEOLMode = 4,
            LeaveEOLMode = 5,
            ReadFirstFaultCode = 7,
            ReadNextFaultCode = 8,
            ReadFirstExtendedFaultCode = 9,
            ReadNextExtendedFaultCode = 10,
            ClearFaultCodes = 11,
            GetFirstMid = 12,
            GetNextMid = 13,
            GetSingleMid = 14,
            ReadNumericParameter = 15,
            WriteNumericParameter = 16,
            ReadStringParameter = 17,
            WriteStringParameter = 18,
            ReadNumericPid = 19,
            ReadStringPid = 20,
            ReadNumericPpid = 21,
            ReadStringPpid = 22,
            CheckBlock = 23,

            CheckWriteBlockProgress = 25,
            DisableBroadcast = 26,
            EnableBroadcast = 27,
            ReadSubAssemblyPartNumber = 28,
            TestControlOutput = 29,
            TestGetStatusInput = 30,
            TestExecuteTest = 31,
            TestGetTestResult = 32,
            SetModeForCode = 33,
            ResetAllCodes = 34,
            ClearSingleFaultCode = 35,
            ClearSingleExtendedFaultCode = 36,
            GetFingerprintDateAndBlockingtime = 37,
            SetECUInNormalMode = 38,
            GetLastUnknownError = 41,
            GetInterfaceVersion = 42,
            ResetTripData = 43,
            ResetSASData = 44,
            ProgramNumericPpid = 45,
            ProgramStringPpid = 46,
            VCEGetSingleLogMID = 47,
            VCEGetFirstLogMID = 48,
            VCEGetNextLogMID = 49,
            VCEResetLogData = 50,
            VCEGetFirstLogData = 51,
            VCEGetNextLogData = 52,
            ClearBlock = 53,
            CheckWriteBlockProgressEx = 54,

            WriteBlockEx = 57,
            GetReasonForNoDsr = 58,
            SetCacheProperties = 59,
            SetCacheMode = 60,
            ClearCache = 61,
            ClearCachedParameter = 62,
            ClearCacheMap = 63,
            AppendToCacheMap = 64,
            FreeCache = 65,

            ReadSubCswPartNumber = 67,
            OpenRp1210Communication = 68,

            /// <summary>
            /// It is placed out of numeric order among the 6x and 7x codes, but since every member
            /// is explicit, its position has no effect on any number.
            /// </summary>
            TestExchangeData = 97,
            SoftReset = 70,
            StartMonitoring = 71,
            StopMonitoring = 72,
            CheckMonitoredPid = 73,


            StartMonitoingEx = 84,
            CheckMonitoredNumericPid = 85,
            CheckMonitoredStringPid = 86,
            CheckMonitoredNumericPpid = 87,
            CheckMonitoredStringPpid = 88,
            SendRequestForPid = 89,
            CheckMonitoredPpid = 90,
            SendRequestForPpid = 91,

            ClearPatchBlock = 102,
            CreatePatchBlock = 103,
            PatchNumericParameter = 104,
            PatchStringParameter = 105,

            WritePatchBlockEx = 107,

            CheckBlockEx = 112,
            StartMonitoringMIDs = 113,
            StopMonitoringMIDs = 114,
            GetMonitoredMIDs = 115,

            /// <summary>
            /// This block jumps to 1001 and counts up to 1012 without gaps, far above the other
            /// codes.
            /// </summary>
            CreateMailbox = 1001,
            DeleteMailbox = 1002,
            GetNextMessage = 1003,
            SetMailboxCount = 1004,
            GetWriteBlockStatistics = 1005,
            GetNextWriteBlockStatisticsCsw = 1006,
            SetLogCallbacks = 1007,
            UseRp1210Communication = 1008,
            SendReceive = 1009,
            SendMessage = 1010,
            AddMailboxFilter = 1011,
            ClearMailboxFilters = 1012,

            // Names the ported driver and its callers give the functions above.
            ApciAddMailboxFilter = AddMailboxFilter,
            ApciCheckBlockEx = CheckBlockEx,
            ApciCheckMonitoredNumericPid = CheckMonitoredNumericPid,
            ApciCheckMonitoredNumericPpid = CheckMonitoredNumericPpid,
            ApciCheckMonitoredStringPid = CheckMonitoredStringPid,
            ApciCheckMonitoredStringPpid = CheckMonitoredStringPpid,
            ApciCheckWriteBlockProgressEx = CheckWriteBlockProgressEx,
            ApciClearBlock = ClearBlock,
            ApciClearCache = ClearCache,
            ApciClearFaultCodes = ClearFaultCodes,
            ApciClearMailboxFilters = ClearMailboxFilters,
            ApciClearPatchBlock = ClearPatchBlock,
            ApciClearSingleExtendedFaultCode = ClearSingleExtendedFaultCode,
            ApciClearSingleFaultCode = ClearSingleFaultCode,
            ApciCloseCommunication = CloseCommunication,
            ApciCreateMailbox = CreateMailbox,
            ApciCreatePatchBlock = CreatePatchBlock,
            ApciDeleteMailbox = DeleteMailbox,
            ApciDiagTestControl = TestControlOutput,
            ApciDisableBroadcast = DisableBroadcast,
            ApciEnableBroadcast = EnableBroadcast,
            ApciEnterEolMode = EnterEOLMode,
            ApciExchangeData = TestExchangeData,
            ApciExecuteTest = TestExecuteTest,
            ApciFreeCache = FreeCache,
            /// <summary>
            /// Shares its value with GetFirstMid, so it names the same code and not a separate
            /// request; the same holds for ApciReadAllActiveFaults and ApciReadAllExtendedFaults.
            /// </summary>
            ApciGetAllMids = GetFirstMid,
            ApciGetCommunicationStatus = GetCommunicationStatus,
            ApciGetFingerprintDateAndBlockingtime = GetFingerprintDateAndBlockingtime,
            ApciGetMonitoredMids = GetMonitoredMIDs,
            ApciGetNextMessage = GetNextMessage,
            ApciGetNextMid = GetNextMid,
            ApciGetNextWriteBlockStatisticsCsw = GetNextWriteBlockStatisticsCsw,
            ApciGetReasonForNoDsr = GetReasonForNoDsr,
            ApciGetSingleMid = GetSingleMid,
            ApciGetStatusInput = TestGetStatusInput,
            ApciGetTestResult = TestGetTestResult,
            ApciGetWriteBlockStatistics = GetWriteBlockStatistics,
            ApciLeaveEolMode = LeaveEOLMode,
            ApciOpenCommunication = OpenCommunication,
            ApciPatchNumericParameter = PatchNumericParameter,
            ApciPatchStringParameter = PatchStringParameter,
            ApciProgNumericPpid = ProgramNumericPpid,
            ApciProgStringPpid = ProgramStringPpid,
            ApciReadAllActiveFaults = ReadFirstFaultCode,
            ApciReadAllExtendedFaults = ReadFirstExtendedFaultCode,
            ApciReadNextExtendedFaultCode = ReadNextExtendedFaultCode,
            ApciReadNextFaultCode = ReadNextFaultCode,
            ApciReadNumericParameter = ReadNumericParameter,
            ApciReadNumericPid = ReadNumericPid,
            ApciReadNumericPpid = ReadNumericPpid,
            ApciReadStringParameter = ReadStringParameter,
            ApciReadStringPid = ReadStringPid,
            ApciReadStringPpid = ReadStringPpid,
            ApciReadSubAssemblyPartNumber = ReadSubAssemblyPartNumber,
            ApciReadSubCswPartNumber = ReadSubCswPartNumber,
            ApciResetAllCodes = ResetAllCodes,
            ApciResetSASData = ResetSASData,
            ApciResetTripData = ResetTripData,
            ApciSendReceive = SendReceive,
            ApciSendRequestForPid = SendRequestForPid,
            ApciSendRequestForPpid = SendRequestForPpid,
            ApciSetCacheMode = SetCacheMode,
            ApciSetCacheProperties = SetCacheProperties,
            ApciSetEcuNormalMode = SetECUInNormalMode,
            ApciSetLogcallbacks = SetLogCallbacks,
            ApciSetMailboxCount = SetMailboxCount,
            ApciSetModeForCode = SetModeForCode,
            ApciSoftReset = SoftReset,
            /// <summary>
            /// Takes its value from StartMonitoingEx as spelled there, so renaming that member
            /// means updating this line too.
            /// </summary>
            ApciStartMonitoringEx = StartMonitoingEx,
            ApciStartMonitoringMids = StartMonitoringMIDs,
            ApciStopMonitoring = StopMonitoring,
            ApciStopMonitoringMids = StopMonitoringMIDs,
            ApciUseRp1210Communication = UseRp1210Communication,
            ApciVceGetFirstLogData = VCEGetFirstLogData,
            ApciVceGetFirstLogMid = VCEGetFirstLogMID,
            ApciVceGetNextLogData = VCEGetNextLogData,
            ApciVceGetNextLogMid = VCEGetNextLogMID,
            ApciWriteBlockEx = WriteBlockEx,
            ApciWriteNumericParameter = WriteNumericParameter,
            ApciWritePatchBlockEx = WritePatchBlockEx,
            ApciWriteStringParameter = WriteStringParameter,
            /// <summary>
            /// This last member has no trailing comma and shares its value, 68, with
            /// OpenRp1210Communication.
            /// </summary>
            OpenCommunicationRp1210 = OpenRp1210Communication
        }

        /// <summary>
        /// LPStr makes the marshaler read a null-terminated ANSI string from the native pointer.
        /// When an instance is given to native code as a callback, a managed reference has to be
        /// held for as long as native code may call it, or the garbage collector may reclaim it.
        /// </summary>
        public delegate void LogInternalErrorCallbackDelegate
        (
            [MarshalAs(UnmanagedType.LPStr)] string message
        );

        /// <summary>
        /// The array marshals from a native pointer with 255 elements. messageLength is a byte, so
        /// it can never exceed that size.
        /// </summary>
        public delegate void LogMsgCallbackDelegate
        (
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 255)] byte[] message,
            byte messageLength,
            uint startTime,
            byte csOk
        );

        public delegate void LogUnexpectedErrorCallbackDelegate
        (
            [MarshalAs(UnmanagedType.LPStr)] string message
        );

        /// <summary>
        /// The first four values are given explicitly, and 0 is also the default of any field of
        /// this type.
        /// </summary>
        public enum NoDsrReason
        {
            ApciNoDsrReasonKeyOff = 0,
            ApciNoDsrReasonAxciNotOpen = 1,
            ApciNoDsrReasonHwNotResponding = 2,
            ApciNoDsrReasonNoVehiclePower = 3,

            // Names the ported adapter ports record the same reasons under; Unknown is no reason.
            DEF_ReasonForNoDsr_OFF = ApciNoDsrReasonKeyOff,
            DEF_ReasonForNoDsr_COM = ApciNoDsrReasonHwNotResponding,
            /// <summary>
            /// The explicit 4 is required. An implicit member after the alias at 2 would take 3,
            /// the same number as ApciNoDsrReasonNoVehiclePower.
            /// </summary>
            Unknown = 4
        }


        /// <summary>
        /// Has no layout attribute, but C# structs are sequential by default: the int-sized state
        /// at 0 and perThousandWorkDone at 4, 8 bytes in all.
        /// </summary>
        public struct Progress
        {
            public State state;
            public uint perThousandWorkDone;
        }

        /// <summary>
        /// The first three values are explicit, and Completed adds no new number.
        /// </summary>
        public enum ResponseCode
        {
            NoInfoAvailable = 0,
            OnlyBlockingTimeAvailable = 1,
            AllinfoAvailable = 2,

            // The reply holds the whole fingerprint.
            Completed = AllinfoAvailable
        }

        /// <summary>
        /// The numeric values are the codes exchanged with the adapter layer, so keep each member's
        /// number when editing. The codes the ported driver names take the numbers the adapter codes
        /// leave free (4, 7, 41-49, 63-69 and others), then go on above 255.
        /// </summary>
        public enum ReturnCode
        {
            Success = 0,
            NoDSR = 1,
            SendTimeout = 2,
            ReceiveTimeout = 3,
            AccessDenied = 5,
            CommunicationNotOpen = 6,

            NoMoreData = 8,
            InProgress = 9,
            DSRHasBeenDown = 10,
            WriteblockexNotCalled = 11,

            /// <summary>
            /// From here the members count on from 11 without explicit values, so
            /// NoAdapterConnected is 12 and the run ends at WrongAnswerFromEcu11 = 40.
            /// </summary>
            NoAdapterConnected,
            WrongVersionAdapter,
            OldVersionRp1210Dll,
            UsbPowerSurge,
            NoMonitoring,
            AdapterInSession,

            /// <summary>
            /// ErrFailure is 18. Inserting an unnumbered member anywhere from NoAdapterConnected to
            /// WrongAnswerFromEcu11 would push WrongAnswerFromEcu11 to 41, onto
            /// APCI_ERR_MISSING_CONVERSION, and would silently renumber everything in between.
            /// </summary>
            ErrFailure,

            NotInIniFile,
            PortOpenError1,
            PortOpenError2,
            PortOpenError3,
            PortOpenError4,
            PortOpenError5,
            PortOpenError6,
            PortOpenError7,
            PortOpenError8,
            PortOpenError9,
            PortOpenError10,

            WrongAnswerFromEcu1,
            WrongAnswerFromEcu2,
            WrongAnswerFromEcu3,
            WrongAnswerFromEcu4,
            WrongAnswerFromEcu5,
            WrongAnswerFromEcu6,
            WrongAnswerFromEcu7,
            WrongAnswerFromEcu8,
            WrongAnswerFromEcu9,
            WrongAnswerFromEcu10,
            WrongAnswerFromEcu11,

            /// <summary>
            /// Explicit 50 restarts numbering after WrongAnswerFromEcu11 (40).
            /// </summary>
            RtPrepngEcuAck = 50,
            RtPrepngBadEcuMsg = 51,
            DummyNotUsed2 = 52,
            NotEnoughMemory = 53,

            ErrWlan = 54,
            ErrTcpip = 55,
            ErrWzc = 56,

            DummyNotUsed3 = 57,
            DummyNotUsed4 = 58,
            ModuleInitializationError = 59,

            ErrMessageTooLong = 60,
            ErrTxQueueFull = 61,
            NotSupported = 62,

            /// <summary>
            /// Only the first member of each run has a number: this one covers 70 to 79, and the
            /// alias block uses 80 right after it.
            /// </summary>
            CommunicationError1 = 70,
            CommunicationError2,
            CommunicationError3,
            CommunicationError4,
            CommunicationError5,
            CommunicationError6,
            CommunicationError7,
            CommunicationError8,
            CommunicationError9,
            CommunicationError10,

            ModuleNotFoundUnkantSys = 101,
            ModuleNotFoundRp1210 = 102,
            NoPatchableProgblock = 103,
            ParameterNotPatchable = 104,
            InvalidBaudrate = 105,
            RequestKeyCycling = 106,

            WrongVersionUnkantSys = 131,

            /// <summary>
            /// Counts 150 to 159, between the alias runs that end at 149 and start at 160.
            /// </summary>
            WindowsError1 = 150,
            WindowsError2,
            WindowsError3,
            WindowsError4,
            WindowsError5,
            WindowsError6,
            WindowsError7,
            WindowsError8,
            WindowsError9,
            WindowsError10,

            /// <summary>
            /// Counts 180 to 184, and the alias run starts again at 185.
            /// </summary>
            Error1 = 180,
            Error2,
            Error3,
            Error4,
            Error5,

            /// <summary>
            /// Counts 200 to 233, and the aliases start again at 234.
            /// </summary>
            InvalidParameter1 = 200,
            InvalidParameter2,
            InvalidParameter3,
            InvalidParameter4,
            InvalidParameter5,
            InvalidParameter6,
            InvalidParameter7,
            InvalidParameter8,
            InvalidParameter9,
            InvalidParameter10,
            InvalidParameter11,
            InvalidParameter12,
            InvalidParameter13,
            InvalidParameter14,
            InvalidParameter15,
            InvalidParameter16,
            InvalidParameter17,
            InvalidParameter18,
            InvalidParameter19,
            InvalidParameter20,
            InvalidParameter21,
            InvalidParameter22,
            InvalidParameter23,
            InvalidParameter24,
            InvalidParameter25,
            InvalidParameter26,
            InvalidParameter27,
            InvalidParameter28,
            InvalidParameter29,
            InvalidParameter30,
            InvalidParameter31,
            InvalidParameter32,
            InvalidParameter33,
            InvalidParameter34,

            /// <summary>
            /// 255 is the largest value a byte holds, so every code up to here fits in one byte,
            /// while the codes from 256 upward do not.
            /// </summary>
            SomeUnknownError = 0xFF,

            // Names the ported driver and its callers use for the return codes; the names for success share its value.
            APCIDLL_RESULT_OK = Success,
            APCI_OK = Success,
            ERROR_OK = Success,
            NOERROR = Success,
            NO_ERRORS = Success,
            NoError = Success,
            OK = Success,
            Ok = Success,
            RC_GOOD = Success,
            RETURNCODE_OK = Success,
            RET_OK = Success,
            RTN_SUCCESS = Success,
            SUCCESS = Success,
            /// <summary>
            /// Apart from the names for success, each alias has its own explicit number that no
            /// earlier member uses. Besides the ranges named above, the runs are 80 to 100, 107 to
            /// 130, 132 to 149, 160 to 179, 185 to 199 and 234 to 254.
            /// </summary>
            ACCESS_VIOLATION = 4,
            APCI_ERR_ANSWERED_REQUEST_NOT_FOUND = 7,
            APCI_ERR_MISSING_CONVERSION = 41,
            APCI_ERR_NOT_ALLOWED = 42,
            APCI_ERR_NO_ANSWER = 43,
            APCI_ERR_NO_MORE_MIDS = 44,
            APCI_ERR_NO_PENDING_SUBASSEMBLY = 45,
            APCI_ERR_PENDING = 46,
            APCI_ERR_PROTOCOL_VIOLATION = 47,
            APCI_ERR_UNINITIALIZED = 48,
            APCI_INFO_UNEXPECTED_ERROR = 49,
            APPLICATION_ERROR = 63,
            BAUDRATE_UNSUPPORTED = 64,
            COULD_NOT_PERFORM_ACTION = 65,
            ComIsBusy = 66,
            CommunicationTimeOut = 67,
            ENTER_EOL_FAILED = 68,
            ERR = 69,
            /// <summary>
            /// Starts directly after CommunicationError10 (79) and runs to 100, just before
            /// ModuleNotFoundUnkantSys at 101.
            /// </summary>
            ERROR_ADD_AREA_FAIL = 80,
            ERROR_ECU_NAK = 81,
            ERROR_ECU_NO_RESPONSE = 82,
            ERROR_ECU_RESPONSE_IGNORED = 83,
            ERROR_INVALID_AREA_NUMBER = 84,
            ERROR_J1587_NO_RESPONSE = 85,
            ERROR_J1587_RESPONSE_IGNORED = 86,
            ERROR_MALLOC_AREA_FAILED = 87,
            ERROR_MEMORY_OUT_OF_RANGE = 88,
            ERROR_SEND_PROBLEM = 89,
            ERROR_SEQUENCE_NOT_ALLOWED = 90,
            ERROR_TIMEOUT = 91,
            ERROR_UNKNOWN_AREA = 92,
            ERROR_WRONG_BAUD_RATE = 93,
            ERROR_WriteBlock_BadIntelHex_DL = 94,
            ERROR_WriteBlock_BadIntelHex_Software = 95,
            ERROR_WriteBlock_Bad_CPI_Data = 96,
            ERROR_WriteBlock_Bad_ECU = 97,
            ERROR_WriteBlock_Bad_EOF = 98,
            ERROR_WriteBlock_CSW_And_No_SyncErase = 99,
            ERROR_WriteBlock_CSW_Overlapping = 100,
            /// <summary>
            /// Carries on after RequestKeyCycling (106) and runs to 130, stopping before
            /// WrongVersionUnkantSys at 131.
            /// </summary>
            ERROR_WriteBlock_Csum = 107,
            ERROR_WriteBlock_ECU_Internal_Error = 108,
            ERROR_WriteBlock_Erase_Rejected = 109,
            ERROR_WriteBlock_InternalError = 110,
            ERROR_WriteBlock_Invalid_Baudrate = 111,
            ERROR_WriteBlock_Multiple_CPI1 = 112,
            ERROR_WriteBlock_Multiple_CPI2 = 113,
            ERROR_WriteBlock_Multiple_DLs = 114,
            ERROR_WriteBlock_Multiple_SWs = 115,
            ERROR_WriteBlock_Out_Of_Range = 116,
            ERROR_WriteBlock_SW_Id_Duplicate = 117,
            ERROR_WriteBlock_SW_Id_Range = 118,
            ERROR_WriteBlock_SW_Order = 119,
            ERROR_WriteBlock_SW_Overlapping = 120,
            ERROR_WriteBlock_WriteBlockThreadNotRunning = 121,
            ERR_BEYOND_LIMIT = 122,
            ERR_CAN_INSUFFICIENT_SYSTEM_RESOURCES = 123,
            ERR_COMMAND_NO_FUNCTION = 124,
            ERR_CONDITION_ALREADY_CLOSED = 125,
            ERR_DATA_NOT_ACCEPTED = 126,
            ERR_FCT_NOT_SUPPORTED = 127,
            ERR_FUNCTION_CALL_ACTIVE = 128,
            ERR_FUNCTION_TIMEOUT = 129,
            ERR_INSUFFICIENT_MEMORY = 130,
            /// <summary>
            /// Skips 131 and runs to IgnrInvalidMidFile at 149, just before the WindowsError run.
            /// </summary>
            ERR_INTERNAL = 132,
            ERR_NO_REASON_AVAILABLE = 133,
            ERR_PID_NUMERIC = 134,
            ERR_VAD_KEY_ON_FAILED = 135,
            ErrorInvalidArguments = 136,
            ErrorInvalidHandle = 137,
            ErrorInvalidSwdlBlockBaudrate = 138,
            ErrorLicense = 139,
            ErrorNotConnected = 140,
            ErrorPatchInputData = 141,
            ErrorPatchInputSoftware = 142,
            ErrorPatchOrClearNeeded = 143,
            General = 144,
            GeneralError = 145,
            INVALID_APCI_DATA_REQUEST = 146,
            INVALID_MESSAGE_LENGTH = 147,
            INVALID_PARAMETER = 148,
            IgnrInvalidMidFile = 149,
            /// <summary>
            /// Fills 160 to 179, between the WindowsError and Error runs.
            /// </summary>
            InvalidData = 160,
            InvalidParam = 161,
            InvalidParameter = 162,
            LEAVE_EOL_FAILED = 163,
            MessageNotSupported = 164,
            MessageOutputLengthError = 165,
            MiscError = 166,
            MonitorNoMonitor = 167,
            NAK = 168,
            NEGATIVE_RESPONSE_IN_SPDU = 169,
            NOT_AUTHORIZED = 170,
            NOT_CONNECTED = 171,
            NO_MORE_FAULT_CODES = 172,
            NegativeResponse = 173,
            NoAccess = 174,
            NoFileLoaded = 175,
            NoInit = 176,
            NoP2Detected = 177,
            NotImplemented = 178,
            PARAMETER_ERROR = 179,
            /// <summary>
            /// Fills 185 to 199, up to InvalidParameter1 at 200.
            /// </summary>
            PORT_NOT_OPEN = 185,
            PortAlreadyClosed = 186,
            ProgrammingProcessAlreadyExist = 187,
            RC_OTHERERROR = 188,
            REQUEST_NOT_SUPPORTED = 189,
            REQUEST_REJECTED = 190,
            RETURNCODE_ALREADY_LOGGED_IN = 191,
            RETURNCODE_BAD_MSG = 192,
            RETURNCODE_DIFFERENT_LOGIN_EEPROM_READ = 193,
            RETURNCODE_DIFFERENT_LOGIN_EEPROM_READWRITE = 194,
            RETURNCODE_DIFFERENT_LOGIN_FLASH = 195,
            RETURNCODE_DIFFERENT_LOGIN_FLASH_READ = 196,
            RETURNCODE_DIFFERENT_LOGIN_OFF_VEHICLE_TEST = 197,
            RETURNCODE_DIFFERENT_LOGIN_ON_VEHICLE_TEST = 198,
            RETURNCODE_DIFFERENT_LOGIN_RAM = 199,
            /// <summary>
            /// Fills 234 to 254, up to SomeUnknownError at 255.
            /// </summary>
            RETURNCODE_ERROR = 234,
            RETURNCODE_ERROR_NO_COMUNICATION = 235,
            RETURNCODE_INVALID_LOGIN_TYPE = 236,
            RETURNCODE_INVALID_PARAMETERS = 237,
            RETURNCODE_LOGIN_IN_PROGRESS = 238,
            RETURNCODE_SECURITY_VIOLATION = 239,
            RETURNCODE_TIMEOUT_ECU = 240,
            RETURNCODE_WRONG_LOGIN_AREA = 241,
            RETURN_VALUE_ERROR = 242,
            RET_APCI_BUSY = 243,
            RTN_EEPROM_UNKNOWN_MEMORY_TYPE = 244,
            RTN_INCORRECT_DATA_LENGTH = 245,
            RTN_INVALID_LEVEL = 246,
            RTN_INVALID_PARAMETER = 247,
            RTN_INVALID_PARAMETER_FORMAT = 248,
            RTN_NO_CONNECTION = 249,
            RTN_NO_LEVEL_ACCESS = 250,
            RTN_SENDMSG_H_CHECKSUM_ERROR = 251,
            RTN_SENDMSG_H_NO_RESPONSE = 252,
            RTN_UNIT_COMM = 253,
            RTN_WRONG_PASSWORD = 254,
            /// <summary>
            /// These last ten codes, 256 to 265, do not fit in a byte and so cannot come from a
            /// byte-sized result without widening.
            /// </summary>
            ReEstablishOfUnlockFailed = 256,
            Rp1210CommunicationTypeIsNotSelected = 257,
            SEND_FAILED = 258,
            SET_KEYON_FAILED = 259,
            SystemBlockedByUser = 260,
            TIMEOUT = 261,
            Timeout = 262,
            UNEXPECTED_ERROR = 263,
            UNKNOWN_ERROR = 264,
            UnknownMid = 265
        }

        /// <summary>
        /// The byte and the short are passed by value. As with the other callbacks, the delegate
        /// instance has to stay referenced while native code holds it.
        /// </summary>
        public delegate void Rp1210ConnectionCallbackDelegate(byte connectionEvent, short newClientId);

        /// <summary>
        /// The values 0 to 5 are explicit. Done, at 0, is the value any unset State field has,
        /// including the state member of a default Progress.
        /// </summary>
        public enum State
        {
            Done = 0,
            InProgress = 1,

            Ok = 2,
            Busy = 3,
            Idle = 4,
            AlreadyProgrammed = 5
        }

        /// <summary>
        /// Every value fits in a byte (0 to 10 and 255). ApciStepNone is listed first but set to
        /// 255, so an unset StepType reads as ApciStepPreparation (0) and not as ApciStepNone.
        /// </summary>
        public enum StepType
        {
            ApciStepNone = 255,

            ApciStepPreparation = 0,

            ApciStepWritingDsw = 1,
            ApciStepCompletingDsw = 2,

            ApciStepFlashEraseMsw = 3,
            ApciStepWritingMsw = 4,
            ApciStepCompletingMsw = 5,

            ApciStepFlashEraseCsw = 6,
            ApciStepWritingCsw = 7,
            ApciStepCompletingCsw = 8,

            ApciStepRestartingMsw = 9,

            ApciStepWritingDst = 10,

            /// <summary>
            /// Names the ported software download gives the same steps: the image written in a
            /// writing step, the writing steps whose bytes make up the work, and the first and last
            /// step (WBS_LOGON..WBS_LOGOFF) of the erase, write and complete sequence that each CSW
            /// runs as a group.
            /// </summary>
            Downloader = ApciStepWritingDsw,
            Software_MSW = ApciStepWritingMsw,
            Software_CSW = ApciStepWritingCsw,
            DstWriteBlock = ApciStepWritingDst,
            /// <summary>
            /// Shares 1 with ApciStepWritingDsw and Downloader, so three names map to one number,
            /// and formatting that value may show any of them.
            /// </summary>
            WBS_TRANSFER_DATA = ApciStepWritingDsw,
            WBS_TRANSFER_APPDATA = ApciStepWritingMsw,
            WBS_TRANSFER_CSW = ApciStepWritingCsw,
            WBS_PATCH = ApciStepWritingDst,
            WBS_LOGON = ApciStepFlashEraseCsw,
            WBS_LOGOFF = ApciStepCompletingCsw
        }

        /// <summary>
        /// The three bytes fill offsets 0 to 2, 1 byte of padding follows, and ulNumberOfData sits
        /// at 4, for 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct VceLogXStruct
        {
            public byte uchType;
            public byte uchLogIdLow;
            public byte uchLogIdHigh;
            public uint ulNumberOfData;
        }

        /// <summary>
        /// Four bytes at 0 to 3, ulNumberOfLog_X at 4 and uchReadingNumber at 8, padded to 12 bytes
        /// because the struct is aligned to 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct VceMidStruct
        {
            public byte uchMID;
            public byte uchVersionHigh;
            public byte uchVersionLow;
            public byte uchType;
            public uint ulNumberOfLog_X;
            public byte uchReadingNumber;
        }
    }
}
