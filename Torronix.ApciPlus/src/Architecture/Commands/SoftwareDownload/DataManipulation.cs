using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
  /// <summary>
  /// Base class for data processing with optional compression and encryption.
  /// </summary>
  public class DataManipulationBase
  {
    /// <summary>
    /// Constructs a data processing instance.
    /// </summary>
    public DataManipulationBase(byte compressionMethod, byte encryptionMethod)
    {
      DataFormatIdentifier = (byte)((compressionMethod << 4) | encryptionMethod);
    }

    internal byte DataFormatIdentifier { get; private set; }
    public byte CompressionMethod => (byte)(DataFormatIdentifier >> 4);
    public byte EncryptionMethod => (byte)(DataFormatIdentifier & 0x0F);
  }


  /// <summary>
  /// Used to store block infos for data manipulations to be performed. 
  /// </summary>
  public class DataManipulation : DataManipulationBase, IEnumerable<KeyValuePair<uint, long>>
  { 
    private Dictionary<uint, long> blockInfos = new Dictionary<uint, long>();

    /// <summary>
    /// Constructs a new instance of the DataManipulation class.
    /// </summary>

    public DataManipulation(byte compressionMethod, byte encryptionMethod) : base(compressionMethod, encryptionMethod)
    { }

    /// <summary>
    /// Returns original size for a specified address.
    /// </summary>
    public long this[uint startAddress] => blockInfos[startAddress];

    /// <summary>
    /// Returns number of data blocks.
    /// </summary>
    public int Count => blockInfos.Count;

    /// <summary>
    /// Returns a value indicating if BlockInfos contains a block for specified start address.
    /// </summary>
    public bool ContainsAddress(uint startAddress)
    {
      return blockInfos.ContainsKey(startAddress);
    }

    /// <summary>
    /// Adds information construction of a RequestTransferExit request.
    /// </summary>
    public void AddBlockInfo(uint startAddress, long originalSize)
    {
      blockInfos.Add(startAddress, originalSize);
    }

    /// <summary>
    /// Enumerates block infos.
    /// </summary>
    public IEnumerator<KeyValuePair<uint, long>> GetEnumerator()
    {
      return blockInfos.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    internal long TotalOriginalSize => blockInfos.Select(b => b.Value).Sum();
  }

  /// <summary>
  /// Helper class to build a RequestTransferExit with manipulationParameter containing manipulation parameters
  /// for blocks to be decompressed and / or decrypted by hardware.
  /// </summary>
  public class DataManipulationEntry
  {
    public DataManipulationEntry(uint startAddress, long originalSize)
    {
      StartAddress = startAddress;
      OriginalSize = originalSize;
    }

    public uint StartAddress { get; }
    public long OriginalSize { get; }
  }


  /// <summary>
  /// Used to build the manipulationParameter used in a RequestTransferExit request for manipulating ECU binary content
  /// using compression and optional encryption.
  /// </summary>
  public class BinaryContent : DataManipulationBase
  {
    private Dictionary<string, DataManipulationEntry> blockInfos = new Dictionary<string, DataManipulationEntry>();

    public BinaryContent(byte compressionMethod, byte encryptionMethod) : base(compressionMethod, encryptionMethod)
    { }

    public void AddBlockInfo(string name, uint startAddress, long originalSize)
    {
      blockInfos.Add(name, new DataManipulationEntry(startAddress,originalSize));
    }

    public IReadOnlyDictionary<string, DataManipulationEntry> Blocks => blockInfos;
  }

  /// <summary>
  /// Structure describing a logic that selects one or more target values from the MetaInfoRecord and 
  /// should belong to one of the 'level 1' classification groups.
  /// </summary>
  public struct TargetNodeInfo
  {
    ///<COMPLIANCE>N002 10.1.2.3.3</COMPLIANCE>
    /// <summary>
    /// Structure describing the NodeFamily for the ECU
    /// </summary>
    public int? NodeFamily { get; set; }

    ///<COMPLIANCE>N002 10.1.2.3.3</COMPLIANCE>
    /// <summary>
    /// Structure describing the NodeType for the ECU
    /// </summary>
    public int? NodeType { get; set; }

    ///<COMPLIANCE>N002 10.1.2.3.3</COMPLIANCE>
    /// <summary>
    /// Structure describing the ECU NodePosition
    /// </summary>
    public int? NodePosition { get; set; }

    ///<COMPLIANCE>PTS_1_9_5_6</COMPLIANCE>
    /// <summary>
    /// Compatibility filter on the ECU Part Number 
    /// </summary>
    public string HardwarePartNumber { get; set; }
  }


  /// <summary>
  /// Hardware specific waiting times.
  /// </summary>
  public class PackageProgrammingTimeouts
  {
    /// <summary>
    /// Maximum time to wait for an ECU to be ready after a hard reset by the Calibration Tool.
    /// A hard reset is when the power is turned off and later on again.
    /// The tool waits for the specified time before checking the programming dependencies.
    /// </summary>
    public uint MaximumHardResetMs { get; set; }

    ///<COMPLIANCE>N002 ChangeProgrammingDependencies limitation (See Implementation Guide, section 5.1.12.1.4)</COMPLIANCE>
    /// <summary>
    /// Maximum time for the Calibration Tool to wait for the ECU to answer a CheckProgrammingDependencies request.
    /// Some ECUs handle a diagnostic session change by rebooting and the only way to make ResetProgrammingDependencies
    /// work is to run getModuleEntries and check programming dependencies last.  The tool can then not check the result
    /// since it takes the ECU some time to reboot after the getModuleEntries, but the ECU does not reply with a negative
    /// response to the pending CheckProgrammingDependencies message.  This timeout makes the TP remove the old requests from
    /// the queue and get ready to receive new ones. 
    /// </summary>
    public uint MaximumCheckProgrammingDependenciesMs { get; set; }

  }
}
