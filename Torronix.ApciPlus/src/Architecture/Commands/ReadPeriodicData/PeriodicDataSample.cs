/*
 * Holds one periodic data sample: its timestamp, its one-byte dddid and the raw data record, which
 * is kept as the same array reference the caller passed in.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ReadPeriodicData
{
  public class PeriodicDataSample
  {
    private readonly uint timeStamp;
    private readonly byte dddid;
    private readonly byte[] dataRecord;

    public PeriodicDataSample(uint timeStamp, byte dddid, byte[] dataRecord)
    {
      this.timeStamp = timeStamp;
      this.dddid = dddid;
      this.dataRecord = dataRecord;
    }

    public byte[] DataRecord => dataRecord;
    public byte Dddid => dddid;
    public uint TimeStamp => timeStamp;
  }
}
