/*
 * TCP-side DoIP control: starts routing activation, sends authentication requests and raises
 * events with the parsed responses. IsActivated and TcpActivated report when routing is active.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400
{
  public delegate void RoutingActivationResponseDelegate(Messages.IRoutingActivationResponse response);
  public delegate void AuthenticationResponseDelegate(Messages.IAuthenticationResponse response);

  public interface IIso13400Tcp
  {
    /// <summary>
    /// Takes only the initial activation type; SendRoutingActivation sends one with any type.
    /// </summary>
    void StartRoutingActivator(Messages.RoutingActivationType initialRoutingActivationType);

    /// <summary>
    /// securityData is passed as raw bytes together with the access type.
    /// </summary>
    void SendAuthenticationRequest(Messages.SecurityAccessType securityAccessType, byte[] securityData);

    event RoutingActivationResponseDelegate RoutingResponse;
    event AuthenticationResponseDelegate AuthenticationResponse;
    bool IsActivated { get; }
    event System.Action TcpActivated;
    void SendRoutingActivation(Messages.RoutingActivationType routingActivationType);
  }
}
