/*
 * Socket abstraction combining synchronous connect and send with the Begin/End asynchronous
 * receive pattern, where each BeginReceive is completed by a matching EndReceive.
 */
using System;

namespace Torronix.Vocom2Rp1210Client
{
  public interface ITcpSocket
  {
    bool Connected { get; }
    Endpoint Endpoint { get; }

    void Connect(Endpoint endpoint);
    void ShutdownBoth();
    void Close();
    IAsyncResult BeginReceive(byte[] buffer, int offset, int size, AsyncCallback callback, object state);
    int EndReceive(IAsyncResult asyncResult);
    int send(byte[] data);
  }
}
