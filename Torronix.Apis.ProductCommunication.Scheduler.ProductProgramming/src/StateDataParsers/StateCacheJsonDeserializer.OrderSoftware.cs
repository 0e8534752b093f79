/*
 * Turns a dynamic order-software object into OrderSoftwareData: jobId is copied over, and the
 * other three members are converted by helper methods of this class. Content references arrive as
 * objects and are reduced to plain strings.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    using ProgrammingStates;
    using System.Collections.Generic;

    internal partial class StateCacheJsonDeserializer
    {
        public OrderSoftwareData GetOrderSoftware(dynamic orderSoftwareData)
        {
            return new OrderSoftwareData
            {
                ContentReferences = GetContentReferences(orderSoftwareData.contentReferences),
                JobId = orderSoftwareData.jobId,
                Parameters = this.GetParameters(orderSoftwareData.parameters),
                SoftwarePackages = this.GetSoftwarePackages(orderSoftwareData.softwarePackages)
            };
        }

        private static IEnumerable<string> GetContentReferences(dynamic contentReferences)
        {
            var contentReferenceList = new List<string>();

            foreach (dynamic contentReference in contentReferences)
            {
                // Each element wraps its value under contentReference; calling ToString means a
                // non-string value is stored as its text form.
                contentReferenceList.Add(contentReference.contentReference.ToString());
            }

            // Input order is kept, and an empty input yields an empty list.
            return contentReferenceList;
        }
    }
}
