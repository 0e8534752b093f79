/*
 * Keeps routing activation going on one ISO 13400 connection. Start replaces any earlier activator
 * for that connection, and the new one subscribes to routing responses and sends a request at
 * once. Each accepted or retry-worthy response arms a one-shot timer that sends the next request.
 * After the first activation, requests use central security authentication, and a seed/key
 * exchange may run before the next request is scheduled. A send failure, a refused response or a
 * failed authentication stops it for good. syncObject serialises responses, timer callbacks and
 * Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.DoIP.Iso13400.Messages;
using Torronix.ApciPlus.Tea2Plus;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class RoutingActivator
    {
        private readonly AuthenticationCondition authenticationCondition;
        private readonly IIso13400Tcp iso13400Tcp;
        private RoutingActivationType routingActivationType;
        private bool isStopped;
        /// <summary>
        /// Holds one activator per connection; entries are removed only when Start replaces them.
        /// </summary>
        private static readonly Dictionary<IIso13400Tcp, RoutingActivator> Activators = new Dictionary<IIso13400Tcp, RoutingActivator>();
        private Timer timer;
        private readonly object syncObject = new object();
        private const int InitialRetryIntervalMs = 100;
        private const int MaxNoOfInitialRetries = 100;
        private const int LongerRetryIntervalMs = 2000;
        /// <summary>
        /// Counts the short retries used so far and is never reset, so an activator uses the 100 ms
        /// interval at most 100 times in its life.
        /// </summary>
        private int retryCounter;

        public static RoutingActivator Start(IIso13400Tcp iso13400Tcp, RoutingActivationType routingActivationType, AuthenticationCondition authenticationCondition)
        {
            lock (Activators)
            {
                if (Activators.ContainsKey(iso13400Tcp))
                {
                    // The old activator is stopped before it is removed, so its timer and event
                    // handler can no longer send requests on the shared connection.
                    Activators[iso13400Tcp].Stop();
                    Activators.Remove(iso13400Tcp);
                }
                RoutingActivator activator = new RoutingActivator(iso13400Tcp, routingActivationType, authenticationCondition);
                Activators.Add(iso13400Tcp, activator);
                return activator;
            }
        }

        private RoutingActivator(IIso13400Tcp iso13400Tcp, RoutingActivationType routingActivationType, AuthenticationCondition authenticationCondition)
        {
            lock (syncObject)
            {
                this.iso13400Tcp = iso13400Tcp;
                this.routingActivationType = routingActivationType;
                this.authenticationCondition = authenticationCondition;

                iso13400Tcp.RoutingResponse += RoutingResponse;
                SendRequest();
            }
        }

        public void Stop()
        {
            lock (syncObject)
            {
                if (isStopped)
                {
                    return;
                }
                // Setting the flag under the lock means a timer callback or response already
                // waiting on the lock does nothing once Stop returns.
                isStopped = true;
                DisposeTimer();
                iso13400Tcp.RoutingResponse -= RoutingResponse;
                iso13400Tcp.AuthenticationResponse -= AuthenticationResponse;
            }
        }

        private int GetNextRetryInterval()
        {
            // Example: the first 100 schedules wait 100 ms each, about 10 seconds in all, and
            // every later one waits 2,000 ms.
            if (retryCounter < MaxNoOfInitialRetries)
            {
                retryCounter++;
                return InitialRetryIntervalMs;
            }
            return LongerRetryIntervalMs;
        }

        private void SendRequest()
        {
            try
            {
                iso13400Tcp.SendRoutingActivation(routingActivationType);
            }
            catch (Exception)
            {
                // A failed send ends the activator rather than retrying, and the exception is not
                // passed on to the caller.
                Stop();
            }
        }

        private void RoutingResponse(IRoutingActivationResponse response)
        {
            lock (syncObject)
            {
                if (isStopped)
                {
                    return;
                }
                if (response.ResponseCode == RoutingActivationResponseCode.RoutingSuccessfullyActivated)
                {
                    // Every later request, including the retries scheduled below, asks for central
                    // security authentication.
                    routingActivationType = RoutingActivationType.CentralSecurity;
                    if (authenticationCondition != AuthenticationCondition.Never)
                    {
                        // Authentication runs when the condition is Always, or when it is not
                        // Never and the first reserved OEM byte of the response is 1; a null
                        // reserved field means no authentication.
                        if (authenticationCondition == AuthenticationCondition.Always || (response.ReservedOem != null && response.ReservedOem[0] == 1))
                        {
                            StartAuthenticationProcedure();
                            return;
                        }
                    }
                }
                else if (response.ResponseCode != RoutingActivationResponseCode.WillBeActivatedConfirmationRequired)
                {
                    // Any response other than activated or confirmation-required ends the
                    // activator, while confirmation-required falls through to another request.
                    Stop();
                    return;
                }

                // Scheduling replaces any pending timer, so at most one request is ever waiting.
                ScheduleNewRequest();
            }
        }

        private void StartAuthenticationProcedure()
        {
            // Authentication replies arrive through this handler, which moves from the seed step
            // to the key step.
            iso13400Tcp.AuthenticationResponse -= AuthenticationResponse;
            iso13400Tcp.AuthenticationResponse += AuthenticationResponse;
            iso13400Tcp.SendAuthenticationRequest(SecurityAccessType.RequestSeed, null);
        }

        private void AuthenticationResponse(IAuthenticationResponse response)
        {
            lock (syncObject)
            {
                if (isStopped)
                {
                    return;
                }
                if (response.AuthenticationResult != AuthenticationResult.Ok)
                {
                    Stop();
                    return;
                }
                if (response.SecurityAccessType == SecurityAccessType.RequestSeed)
                {
                    // An all-zero or empty seed skips the key step and goes straight to the next
                    // routing request.
                    if (AreAllBytesZero(response.SecuritySeed))
                    {
                        ScheduleNewRequest();
                        return;
                    }
                    // The key comes from DevelopmentSecurityData with access type 1 and
                    // OnesComplement, and the reply to it is handled in the SendKey branch below.
                    byte[] key = CalculateKey(response.SecuritySeed);
                    iso13400Tcp.SendAuthenticationRequest(SecurityAccessType.SendKey, key);
                }
                else
                {
                    if (response.SecurityAccessType == SecurityAccessType.SendKey)
                    {
                        // A successful key reply leads to another routing request on the timer.
                        ScheduleNewRequest();
                    }
                }
            }
        }

        private static bool AreAllBytesZero(IEnumerable<byte> data)
        {
            return data.All(b => b == 0x00);
        }

        private byte[] CalculateKey(byte[] securitySeed)
        {
            DevelopmentSecurityData dsd = new DevelopmentSecurityData(securityAccessType: 1, operatingState: null, developmentKeyCalculation: DevelopmentKeyCalculation.OnesComplement);
            return dsd.CalculateKey(securitySeed);
        }

        private void ScheduleNewRequest()
        {
            DisposeTimer();
            ActivateTimer();
        }


        private void ActivateTimer()
        {
            // A period of Timeout.Infinite makes the timer fire once; the next timer is created by
            // the next ScheduleNewRequest.
            timer = new Timer(TimerCallback, null, GetNextRetryInterval(), Timeout.Infinite);
        }

        private void DisposeTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void TimerCallback(object state)
        {
            lock (syncObject)
            {
                // A callback can already be queued when Stop disposes the timer, so it checks
                // isStopped under the lock before sending.
                if (isStopped)
                {
                    return;
                }
                SendRequest();
            }
        }
    }
}
