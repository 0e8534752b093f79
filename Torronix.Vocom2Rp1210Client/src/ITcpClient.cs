/*
 * Minimal TCP client abstraction exposing connection state, a data stream and its underlying
 * socket.
 */
using System.IO;

namespace Torronix.Vocom2Rp1210Client
{
  public interface ITcpClient
  {
    void Connect(Endpoint ep);
    Stream GetStream();
    bool Connected { get; }
    void Close();

    ITcpSocket Client { get; }
  }
}
