/*
 * Declares the freeze frame data request service with two Request overloads, the second taking an
 * extra Action.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
  public interface IRequestPowertrainFreezeFrameData : IServiceBase
  {
    void Request(RequestPowertrainFreezeFrameData.RequestParams request);
    void Request(RequestPowertrainFreezeFrameData.RequestParams request, Action beforeSendingRequest);
  }
}
