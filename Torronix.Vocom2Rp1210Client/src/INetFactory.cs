/*
 * Abstract factory for UDP clients, TCP clients, sockets and tagged log objects.
 */
namespace Torronix.Vocom2Rp1210Client
{
  public interface INetFactory
  {
    IUdpClient CreateUdpClient(int port);
    ITcpClient CreateTcpClient();
    ITcpSocket CreateSocket();
    IDebugLog CreateLog(string tag);
  }
}
