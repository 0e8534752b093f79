/*
 * Builds, reads and writes Tea2 (J1587) parameters through the driver. A parameter's value record
 * follows its binding: a string (format 1), else a number of the binding's size (1, 2 or 4 bytes),
 * or a table of them when the binding has an X axis; its limits are the raw range of that size
 * scaled as the driver scales it ((raw + pre-offset) * resolution + offset). A parameter in the ECU
 * memory is an AddressParameter; PIDs and PPIDs are read from what the node sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.ApciWrapper.ApciDb;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2.DataSource;
using Torronix.ApciPlus.Tea2.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Turns a parameter's binding into a Tea2Parameter with a matching value record, and moves
    /// values between that record and the driver. Every method looks at the binding in the same
    /// order: ParameterStruct, then PidStruct, then PpidStruct.
    /// </summary>
    internal static class Tea2Parameters
    {
        /// <summary>
        /// The bFormat value that marks a text parameter in any of the three binding structs; every
        /// other format is handled as a number.
        /// </summary>
        private const byte StringFormat = 1;

        /// <summary>
        /// data.ParameterBinding must be a ParameterBinding or the cast throws. Only a binding with
        /// a ParameterStruct gives a writable AddressParameter. PID, PPID and empty bindings give a
        /// read-only Tea2Parameter, whose value is null when the binding has no struct.
        /// </summary>
        public static Tea2Parameter Create(string code, IParameterData data)
        {
            var binding = (ParameterBinding)data.ParameterBinding;
            IValueRecord value = CreateValue(binding);
            return binding.ParameterStruct != null
                       ? new AddressParameter(code, binding, value, data.Caption, data.Description, AccessModeType.ReadWrite)
                       : new Tea2Parameter(code, binding, value, data.Caption, data.Description, AccessModeType.ReadOnly);
        }

        private static IValueRecord CreateValue(ParameterBinding binding)
        {
            byte format;
            byte dataSize;
            bool signed;
            float preOffset;
            float resolution;
            float offset;
            // PIDs and PPIDs keep this size of 1, so their number is always a scalar.
            short size = 1;
            if (binding.ParameterStruct != null)
            {
                ParameterStruct ps = binding.ParameterStruct;
                format = ps.bFormat;
                dataSize = ps.bDataSize;
                signed = ps.uchSigned != 0;
                preOffset = ps.fPreOffset;
                resolution = ps.fResolution;
                offset = ps.fOffset;
                // A zero or negative X axis count still gives one value, so the X axis makes a
                // table only when it has two or more points.
                size = Math.Max((short)1, ps.sXAxisNumberOfData);
            }
            else if (binding.PidStruct != null)
            {
                PIDStruct pid = binding.PidStruct;
                format = pid.bFormat;
                // The number size is fixed at 4 bytes for PIDs, and likewise for PPIDs below.
                dataSize = 4;
                signed = pid.uchSigned != 0;
                preOffset = pid.fPreOffset;
                resolution = pid.fResolution;
                offset = pid.fOffset;
            }
            else if (binding.PpidStruct != null)
            {
                PPIDStruct ppid = binding.PpidStruct;
                format = ppid.bFormat;
                dataSize = 4;
                signed = ppid.uchSigned != 0;
                preOffset = ppid.fPreOffset;
                resolution = ppid.fResolution;
                offset = ppid.fOffset;
            }
            else
            {
                // With no struct to read from, the parameter gets no value record.
                return null;
            }

            if (format == StringFormat)
            {
                // The text length comes from the binding's data size and is at least 1 character,
                // even when that size is 0.
                var text = new Tea2PlusStringRecordBuilder { DataType = PrimitiveDataType.iso8859_1, DataSize = Math.Max((int)dataSize, 1) };
                text.Record.BuildParameterDefinition();
                return text.Record;
            }

            // Any other size, such as 0, 3 or 8, is handled as 4 bytes, so the raw range below is
            // always that of 1, 2 or 4 bytes.
            if (dataSize != 1 && dataSize != 2)
            {
                dataSize = 4;
            }

            // For example, 2 bytes signed gives rawMax 32767 and rawMin -32768, while 1 byte
            // unsigned gives 0 to 255.
            double rawMax = signed ? Math.Pow(2, dataSize * 8 - 1) - 1 : Math.Pow(2, dataSize * 8) - 1;
            double rawMin = signed ? -rawMax - 1 : 0;
            // A resolution of 0 would collapse the range to a single point, so it counts as 1.
            double scale = resolution == 0 ? 1 : resolution;
            // For example, with 1 byte unsigned, pre-offset 0, resolution 0.5 and offset -40:
            // first = 0 * 0.5 - 40 = -40 and last = 255 * 0.5 - 40 = 87.5.
            double first = (rawMin + preOffset) * scale + offset;
            double last = (rawMax + preOffset) * scale + offset;
            var unit = new Unit("0", new TextPropertyValue("N/A"), new PhysicalDimension("0", new TextPropertyValue("N/A"), true), true);
            // A negative resolution makes first greater than last, so Min and Max put the bounds
            // in order before the record gets them.
            return size > 1
                       ? (IValueRecord)new ArrayRecord(Math.Min(first, last), Math.Max(first, last), size, unit, dataSize, 2)
                       : new ScalarRecord(Math.Min(first, last), Math.Max(first, last), dataSize, unit, 2);
        }

        /// <summary>
        /// Reads the value of a parameter from the node into its value record.
        /// </summary>
        public static void Read(IApciService service, ApciDef.ComProps comProps, byte mid, Tea2Parameter parameter)
        {
            ParameterBinding binding = parameter.ParameterBinding;
            // A null struct never equals the format, so only the struct that is present decides
            // whether the value is text.
            bool isText = binding.ParameterStruct?.bFormat == StringFormat || binding.PidStruct?.bFormat == StringFormat || binding.PpidStruct?.bFormat == StringFormat;
            // The branch order matches CreateValue, so SetText and SetNumbers cast the record to
            // the kind that was built from this same struct.
            if (binding.ParameterStruct != null)
            {
                // The driver fills in time and fingerprint through ref, but neither is used
                // afterwards.
                uint time = 0;
                var fingerprint = new ApciDef.Fingerprint();
                if (isText)
                {
                    SetText(parameter.Value, service.ReadStringParameter(binding.ParameterStruct, comProps, ref time, ref fingerprint));
                }
                else
                {
                    SetNumbers(parameter.Value, service.ReadNumericParameter(binding.ParameterStruct, comProps, ref time, ref fingerprint));
                }
            }
            else if (binding.PidStruct != null)
            {
                if (isText)
                {
                    SetText(parameter.Value, service.ReadStringPid(mid, binding.PidStruct, comProps, 0));
                }
                else
                {
                    SetNumbers(parameter.Value, service.ReadNumericPid(mid, binding.PidStruct, comProps, 0));
                }
            }
            else if (binding.PpidStruct != null)
            {
                if (isText)
                {
                    SetText(parameter.Value, service.ReadStringPpid(mid, binding.PpidStruct, comProps));
                }
                else
                {
                    SetNumbers(parameter.Value, service.ReadNumericPpid(mid, binding.PpidStruct, comProps));
                }
            }
            else
            {
                // This is the same case that left the value record null in CreateValue.
                throw new InvalidOperationException($"Parameter {parameter.Id} has no binding.");
            }
        }

        /// <summary>
        /// Writes the value of a parameter into the node: an address parameter into the ECU memory
        /// (with the fingerprint of the change), a PPID by programming it.
        /// </summary>
        public static void Write(IApciService service, ApciDef.ComProps comProps, byte mid, Tea2Parameter parameter, IFingerprint fingerprint)
        {
            ParameterBinding binding = parameter.ParameterBinding;
            if (binding.ParameterStruct != null)
            {
                // The fingerprint is converted before the write; the driver may change it through
                // ref, but the changed value is dropped.
                ApciDef.Fingerprint newFingerprint = ToApciFingerprint(fingerprint);
                // Here the kind of record, not the binding's format, decides between a numeric
                // write and a text write.
                if (parameter.Value is IHaveStorage numbers)
                {
                    service.WriteNumericParameter(binding.ParameterStruct, ref comProps, numbers.DataArray, ref newFingerprint, out _);
                }
                else
                {
                    // A null value gives an empty StringBuilder, so an empty text is written.
                    service.WriteStringParameter(binding.ParameterStruct, ref comProps, new StringBuilder(((IPrimitiveRecord)parameter.Value).Value?.ToString()), ref newFingerprint, out _);
                }
            }
            else if (binding.PpidStruct != null)
            {
                if (parameter.Value is IHaveStorage numbers)
                {
                    // The record's data size (1, 2 or 4 from CreateValue) tells the driver how
                    // many bytes each number takes.
                    service.ProgramNumericPpid(mid, binding.PpidStruct, (byte)parameter.Value.DataSize, numbers.DataArray, comProps);
                }
                else
                {
                    string text = ((IPrimitiveRecord)parameter.Value).Value?.ToString() ?? string.Empty;
                    // The length passed is the number of characters, cut down to a byte.
                    service.ProgramStringPpid(mid, binding.PpidStruct, new StringBuilder(text), (byte)text.Length, comProps);
                }
            }
            else
            {
                // PIDs and bindings with no struct end up here; they can be read but not written.
                throw new InvalidOperationException($"Parameter {parameter.Id} cannot be written: it is not in the ECU memory nor a PPID.");
            }
        }

        /// <summary>
        /// The fingerprint as the driver takes it: tester identity and date (year within the
        /// century).
        /// </summary>
        public static ApciDef.Fingerprint ToApciFingerprint(IFingerprint fingerprint)
        {
            // Anything that is not a Tea2 Fingerprint, null included, gives a null tester identity
            // and today's date.
            var tea2Fingerprint = fingerprint as Fingerprint;
            DateTime date = tea2Fingerprint?.Date ?? DateTime.Today;
            return new ApciDef.Fingerprint
            {
                value = tea2Fingerprint?.TesterIdentity,
                year = (byte)(date.Year % 100),
                month = (byte)date.Month,
                day = (byte)date.Day
            };
        }

        private static void SetNumbers(IValueRecord value, double[] numbers)
        {
            ((IHaveStorage)value).SetValue(numbers);
        }

        private static void SetText(IValueRecord value, string text)
        {
            ((IPrimitiveRecord)value).Value = text;
        }
    }
}
