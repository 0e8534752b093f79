/*
 * Declares the request service for emission-related trouble codes with permanent status, as two
 * Request overloads on top of IServiceBase.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
  public interface IRequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus : IServiceBase
  {
    void Request(RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus.RequestParams request);
    /// <summary>
    /// Same as the first overload, but also takes an Action passed as beforeSendingRequest.
    /// </summary>
    void Request(RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus.RequestParams request, Action beforeSendingRequest);
  }
}
