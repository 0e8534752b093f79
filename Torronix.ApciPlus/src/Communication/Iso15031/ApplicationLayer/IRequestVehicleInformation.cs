/*
 * Declares the vehicle information request service with two Request overloads, the second taking
 * an extra Action.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
  public interface IRequestVehicleInformation : IServiceBase
  {
    void Request(RequestVehicleInformation.RequestParams request);
    void Request(RequestVehicleInformation.RequestParams request, Action beforeSendingRequest);
  }
}
