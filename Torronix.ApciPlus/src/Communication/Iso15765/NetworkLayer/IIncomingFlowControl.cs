/*
 * Edits the incoming flow-control address set: clear, add or remove one address, or add all.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
  public interface IIncomingFlowControl
  {
    void ClearIncoming();
    void AddIncoming(byte ta);
    void RemoveIncoming(byte ta);
    void AddAllIncoming();
  }
}
