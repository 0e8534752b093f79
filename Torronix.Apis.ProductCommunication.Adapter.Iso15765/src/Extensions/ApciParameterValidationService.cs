/*
 * Validates a value record tree. A top-level primitive is checked against the parameter context
 * under its parameter code. Arrays, structs and bit fields are walked recursively, and each nested
 * primitive is checked by its own IsValid. Validation stops at the first failing element and
 * reports that element's result.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    public class ApciParameterValidationService : IApciParameterValidationService
    {
        /// <summary>
        /// Only a top-level primitive uses parameterContext and parameterCode; nested values never
        /// see them.
        /// </summary>
        public bool IsValid(IValueRecord valueRecord, IParameterContext parameterContext, string parameterCode, out ValidationResult validationResult)
        {
            if (valueRecord is IPrimitiveRecord primitiveRecord)
            {
                return parameterContext.IsValid(parameterCode, primitiveRecord.Value, out validationResult);
            }

            return ValidateComplexRecord(valueRecord, out validationResult);
        }

        /// <summary>
        /// Recursive step for nested records, where a primitive validates its own value without the
        /// context.
        /// </summary>
        private bool IsValid(IValueRecord valueRecord, out ValidationResult validationResult)
        {
            if (valueRecord is IPrimitiveRecord primitiveRecord)
            {
                return primitiveRecord.IsValid(primitiveRecord.Value, out validationResult);
            }
            
            return ValidateComplexRecord(valueRecord, out validationResult);
        }

        private bool ValidateComplexRecord(IValueRecord valueRecord, out ValidationResult validationResult)
        {
            // Starts at NoValidation, so an empty container, or a record of none of the three
            // container kinds, returns true with that result.
            validationResult = ValidationResult.NoValidation;
            if (valueRecord is IArrayRecord arrayRecord)
            {
                return IsArrayRecordValid(ref validationResult, arrayRecord);
            }

            if (valueRecord is IStructRecord structRecord)
            {
                return IsStructRecordValid(ref validationResult, structRecord);
            }

            if (valueRecord is IBitFieldRecord bitFieldRecord)
            {
                return IsBitFieldRecordValid(ref validationResult, bitFieldRecord);
            }

            return true;
        }
        
        private bool IsArrayRecordValid(ref ValidationResult validationResult, IArrayRecord arrayRecord)
        {
            // Elements are checked in index order. After a full pass validationResult holds the
            // last element's result, and on failure it holds the failing element's result.
            for (int i = 0; i < arrayRecord.Size; i++)
            {
                var valueRecord = arrayRecord[i];
                if (!IsValid(valueRecord, out validationResult)) return false;
            }

            return true;
        }

        private bool IsStructRecordValid(ref ValidationResult validationResult, IStructRecord structRecord)
        {
            // Members are checked in the enumeration order of Members, with the same result
            // handling as arrays.
            foreach (KeyValuePair<string, IStructMemberRecord> memberRecordPair in structRecord.Members)
            {
                if (!IsValid(memberRecordPair.Value.ValueRecord, out validationResult))
                {
                    return false;
                }
            }
            return true;
        }
        
        private bool IsBitFieldRecordValid(ref ValidationResult validationResult, IBitFieldRecord bitFieldRecord)
        {
            foreach (KeyValuePair<string, IBitFieldMemberRecord> memberRecordPair in bitFieldRecord.Members)
            {
                // Each bit field member is validated only through its EnumRecord.
                if (!IsValid(memberRecordPair.Value.EnumRecord, out validationResult))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
