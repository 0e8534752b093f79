/*
 * Converts one dynamically typed JSON parameter object into a domain Parameter, taking the name
 * from its code field and building the value from whichever value field is present. CreateValue
 * tests the known fields in a fixed order and returns on the first non-null one. Array, matrix,
 * axis and struct values call CreateValue again for each element, so nesting can go as deep as the
 * input does. Bitfields map identifiers to segments built from integers, and an object with none
 * of the known fields throws.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using Torronix.Apis.Domain.Parameters.Values;
using JetBrains.Annotations;
using Torronix.Apis.Domain.Parameters;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    internal class ParameterParser
    {
        private readonly dynamic jsonParameter;

        internal ParameterParser(dynamic jsonParameter)
        {
            this.jsonParameter = jsonParameter;
        }

        internal Domain.Parameters.Parameter Parse()
        {
            string name = jsonParameter.code;
            IValue value = CreateValue(jsonParameter.value);
            // Only the name and value come from the JSON; the other constructor arguments are
            // fixed, so every parsed parameter is read-write.
            return new Domain.Parameters.Parameter(name, null, null, value, AccessModeType.ReadWrite);
        }

        [CanBeNull]
        private IValue CreateValue(dynamic jsonValue)
        {
            // Field order decides the kind: an object carrying both numeric and text becomes a
            // ScalarValue, because numeric is checked first.
            if (jsonValue.numeric != null)
            {
                return new ScalarValue<double>((double)jsonValue.numeric, jsonValue.unit.ToString(), jsonValue.unitReference.ToString());
            }
            else if (jsonValue.text != null)
            {
                return new StringValue(jsonValue.text.ToString());
            }
            else if (jsonValue.blob != null)
            {
                // The blob text is stored as its UTF-8 bytes as written; no further decoding
                // happens here.
                return new BlobValue(Encoding.UTF8.GetBytes(jsonValue.blob.ToString()));
            }
            else if (jsonValue["bool"] != null)
            {
                return new BoolValue((bool)jsonValue["bool"]);
            }
            else if (jsonValue.enumVal != null)
            {
                return new EnumValue((long)jsonValue.enumVal);
            }
            else if (jsonValue.bitField != null)
            {
                return CreateBitFieldValue(jsonValue.bitField);
            }
            else if (jsonValue.elements != null)
            {
                return CreateStructValue(jsonValue.elements);
            }
            else if (jsonValue.array != null)
            {
                return CreateArrayValue(jsonValue.array);
            }
            else if (jsonValue.matrix != null)
            {
                return CreateMatrixValue(jsonValue.matrix);
            }
            else if (jsonValue.axis != null)
            {
                return CreateAxisValue(jsonValue.axis);
            }
            else 
            {
                // Unrecognised values fail the whole parse rather than producing a null value, and
                // the message includes the JSON text.
                throw new Exception($"Parsing failed. Given object: {jsonValue.ToString()}");
            }
            
        }

        private AxisValue CreateAxisValue(dynamic axisJson)
        {
            List<IValue> elements = new List<IValue>();
            // Elements are added in input order, so positions in the JSON carry over to the
            // resulting list.
            foreach (var element in axisJson)
            {
                elements.Add(CreateValue(element));
            }
            return new AxisValue(elements);
        }

        private ArrayValue CreateArrayValue(dynamic arrayJson)
        {
            List<IValue> elements = new List<IValue>();
            foreach (var element in arrayJson)
            {
                elements.Add(CreateValue(element));
            }
            return new ArrayValue(elements);
        }

        private MatrixValue CreateMatrixValue(dynamic matrixJson)
        {
            List<IValue> elements = new List<IValue>();
            foreach (var element in matrixJson)
            {
                elements.Add(CreateValue(element));
            }
            return new MatrixValue(elements);
        }

        private StructValue CreateStructValue(dynamic structJson)
        {
            Dictionary<string, IValue> elements = new Dictionary<string, IValue>();
            foreach (var element in structJson)
            {
                // Each entry's key sits at name.name and its value at value.value; a repeated key
                // makes Dictionary.Add throw.
                elements.Add(element.name.name.ToString(), CreateValue(element.value.value));
            }
            return new StructValue(elements);
        }

        private BitfieldValue CreateBitFieldValue(dynamic bitfieldJson)
        {
            Dictionary<string, BitSegment> elements = new Dictionary<string, BitSegment>();
            foreach (var element in bitfieldJson)
            {
                // Each segment is built from the integer in enumVal, keyed by the identifier
                // string; duplicate identifiers throw on Add.
                elements.Add((string)element.name["identifier"], new BitSegment((int)element.value["enumVal"]));
            }
            return new BitfieldValue(elements);
        }
    }
}
