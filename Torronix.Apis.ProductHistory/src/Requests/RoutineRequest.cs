/*
 * Builds a product history request that reports one routine execution for a session. The
 * constructor passes the product and device to the Request base, and the BuildRequest override
 * writes the session id and a JSON copy of the execution into the request. Each routine's
 * ToJsonObject output is added in list order.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductHistory.Requests
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    class RoutineRequest : Request
    {
        private readonly RoutineExecution routineExecution;
        private readonly string sessionId;

        public RoutineRequest(RoutineExecution routineExecution, string sessionId, Product product, string deviceId)
            : base(product, deviceId)
        {
            this.routineExecution = routineExecution;
            this.sessionId = sessionId;
        }

        protected override void BuildRequest(dynamic request)
        {
            request.sessionId = this.sessionId;
            request.RoutineExecution = BuildRoutine();
        }

        /// <summary>
        /// The local variable hides the field of the same name, so this. is needed to read the
        /// stored execution.
        /// </summary>
        private dynamic BuildRoutine()
        {
            dynamic routineExecution = new JObject();
            routineExecution.OperationIdentity = this.routineExecution.OperationIdentity;
            routineExecution.StartUtc = this.routineExecution.StartUtc;
            routineExecution.EndUtc = this.routineExecution.EndUtc;
            // The array is created before the loop, so an execution with no routines still gets an
            // empty Routines array rather than a missing key.
            routineExecution.Routines = new JArray();
            foreach (var routine in this.routineExecution.Routines)
            {
                routineExecution.Routines.Add(routine.ToJsonObject());
            }

            return routineExecution;
        }
    }
}
