/*
 * Declares the request service for on-board monitoring test results, as two Request overloads on
 * top of IServiceBase.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;


namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
  public interface IRequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems : IServiceBase
  {
    void Request(RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems.RequestParams request);
    /// <summary>
    /// Same as the first overload, but also takes an Action passed as beforeSendingRequest.
    /// </summary>
    void Request(RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems.RequestParams request, Action beforeSendingRequest);
  }
}
