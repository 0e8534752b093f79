namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// A ValueRecord is a description of a data layout in memory (or in a data-object)
    /// </summary>
    /// <example>
    /// Here are how you can describe the following C structs:
    /// <para><code>
    /// struct MyStruct
    /// {
    ///     float floatField;
    ///     struct
    ///     {
    ///         unsigned char charArray[4];
    ///     } StructField;
    /// };
    /// 
    /// In an ELF-context, 'MyStruct' would be of 'struct' debug info type.
    /// 'floatField' would be a 'member',
    /// 'charArray[4]' an 'array' and
    /// 'StructField' a 'member' of 'struct' debug info type.
    /// </code></para>
    /// <para>This is how 'MyStruct' can be constructed with ValueRecords:</para>
    /// <para><code>
    /// Tea2PlusValueRecordBuilder floatRecord = new Tea2PlusValueRecordBuilder(TEAMemoryType.Float);
    /// // Adding memory field to a memory type doesn't make it a member of another type
    /// floatRecord.AddField("floatField", TEAMemoryField.PhysicalFloatValue);
    /// // Here how you can get a builder representing a member of a struct to build the floatField of MyStruct
    /// var floatFieldBuilder = floatRecord.Finalize(globalStructInfo).AsValueRecordFieldBuilder(globalStructInfo);
    /// 
    /// Tea2PlusValueRecordBuilder charRecord = new Tea2PlusValueRecordBuilder(TEAMemoryType.UInt8);
    /// // Add fields
    /// charRecord.AddField("PhysicalValue", TEAMemoryField.PhysicalUInt32Value);
    /// charRecord.AddField("RawValue", TEAMemoryField.RawUInt32Value);
    /// // create an array builder with the desired outer dimension and the above 'charRecord' as the array element type.
    /// var arrayBuilder = charRecord.AsArrayBuilder(globalStructInfo).SetOuterDimension(4);
    /// 
    /// // Create a builder to create a struct type
    /// Tea2PlusValueRecordBuilder structRecord = new Tea2PlusValueRecordBuilder(TEAMemoryType.Struct);
    /// // Take the builder of the array as the type of a struct member
    /// structRecord.AddField("charArray", arrayBuilder);
    /// 
    /// // Build 'MyStruct'
    /// Tea2PlusValueRecordBuilder record = new Tea2PlusValueRecordBuilder(TEAMemoryType.Struct);
    /// // As before the floatFieldBuilder is a builder referring to the floatField inside a struct.
    /// record.AddField("floatField", floatFieldBuilder);
    /// // When adding a subtype the out-going Builder/ValueRecord will be a 'member'
    /// record.AddField("StructField", structRecord);
    /// 
    /// // No let start using the described structure:
    /// // Get a reference to a ValueRecord representing the known MyStruct at address 0x10 (e.g. StdMemory)
    /// Tea2PlusValueRecord myStructRecord = record.Finalize(0x100000010ul, globalStructInfo);
    /// 
    /// // Get a loaded memory block
    /// UInt32[] memoryBuffer = memoryManager.GetFrameData(0x100000010ul);
    /// 
    /// // Get the values of 'myStructRecord' as described above:
    /// UInt32 floatValue = myStructRecord["floatField"].As&lt;UInt32&gt;(memoryBuffer);
    /// UInt32 charRecordValue = myStructRecord["StructField"]["charArray"][3]["PhysicalValue"].As&lt;UInt32&gt;(memoryBuffer);
    /// </code></para>
    /// 
    /// </example>
    internal class NamespaceDoc
    {
    }
}
