/*
 * UDP client abstraction with blocking and Begin/End asynchronous receive; receive calls report
 * the sender through the ref endpoint.
 */
using System;

namespace Torronix.Vocom2Rp1210Client
{
  public interface IUdpClient
  {
    int Send(byte[] dgram, int bytes, Endpoint endPoint);
    byte[] Receive(ref Endpoint remoteEndpoint);
    IAsyncResult BeginReceive(AsyncCallback callback, object state);
    byte[] EndReceive(IAsyncResult asyncResult, ref Endpoint endpoint);
  }
}
