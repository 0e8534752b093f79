// Stands in for the app's backend's flash records of a job-card session (analyze/job-card-session/{id}/flash-record/): kept in the RecordStore and written to the server's log.
using Microsoft.AspNetCore.Routing;

namespace Backend.AppBackend
{
    public static class FlashRecordsApi
    {
        /// <summary>
        /// Maps POST (store one flashing of the session: flash_duration, status, the software part
        /// numbers before and after, chassis_id, ecu, vehicle_model, sub_model, model_year) and GET
        /// (the session's records, oldest first).
        /// </summary>
        public static void Map(IEndpointRouteBuilder api, RecordStore records)
        {
            records.Map(api, "flash-record", "status", status => !string.IsNullOrEmpty((string)status), (body, session, number) =>
            {
                var record = body.DeepClone().AsObject();
                record["id"] = number;
                record["job_card_session"] = session.Id;
                System.Console.WriteLine($"Flash record of session {session.SessionId}: {record.ToJsonString()}");
                return record;
            });
        }
    }
}
