// Stands in for the app's backend's job cards and job-card sessions: kept in memory, seeded from Data/job-cards.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend.AppBackend
{
    public class JobCard
    {
        public string Id { get; set; }
        public string JobCardName { get; set; }
        public string Status { get; set; }
        public string FertCode { get; set; }
        public string VehicleSegment { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleModelId { get; set; }
        public string ChasisId { get; set; }
        public string EngineNo { get; set; }
        public string RegistrationNo { get; set; }
        public int KmCovered { get; set; }
        public string Complaints { get; set; }
        public int CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class JobCardSession
    {
        public string Id { get; set; }
        public string SessionId { get; set; }
        public string Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Source { get; set; }
        public string SessionType { get; set; }
        public int User { get; set; }
        public string Device { get; set; }
        public JsonNode DeviceDongle { get; set; }
        public JsonNode AutomatedSession { get; set; }
        public JsonNode JobCardRemoteSession { get; set; }
        public JobCard JobCard { get; set; }
        public JsonObject VehicleModel { get; set; }
        public string BatteryName { get; set; }
        public string BatteryVoltage { get; set; }
        public string BatteryPosition { get; set; }
        public string BatteryType { get; set; }
        public string BatteryStandard { get; set; }
        public string RatedValue { get; set; }
        public string IsBatteryAnalyzer { get; set; }
    }

    /// <summary>A job card with its sessions, as analyze/job-card/ answers a created one.</summary>
    public class JobCardWithSessions : JobCard
    {
        public List<JobCardSession> JobCardSession { get; set; }
    }

    public class JobCardStore
    {
        private readonly object gate = new object();
        private readonly ReferenceData data;
        private readonly List<JobCard> jobCards = new List<JobCard>();
        private readonly List<JobCardSession> sessions = new List<JobCardSession>();
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        private int sessionNumber;

        public JobCardStore(ReferenceData data)
        {
            this.data = data;
            foreach (var seed in data.JobCards.Deserialize<List<JobCardWithSessions>>(Options))
            {
                var jobCard = JsonSerializer.SerializeToNode<JobCard>(seed, Options).Deserialize<JobCard>(Options);
                jobCards.Add(jobCard);
                foreach (var session in seed.JobCardSession ?? new List<JobCardSession>())
                {
                    session.JobCard = jobCard;
                    session.VehicleModel = data.VehicleModelOfSubModel(jobCard.VehicleModelId, out _);
                    sessions.Add(session);
                    sessionNumber++;
                }
            }
        }

        /// <summary>The job card with the given sessions, as the app reads a created job card.</summary>
        public static JobCardWithSessions WithSessions(JobCard jobCard, List<JobCardSession> jobCardSessions)
        {
            var answer = JsonSerializer.SerializeToNode(jobCard, Options).Deserialize<JobCardWithSessions>(Options);
            answer.JobCardSession = jobCardSessions;
            return answer;
        }

        /// <summary>The sessions of the user's job cards that are not closed, newest first.</summary>
        public List<JobCardSession> OpenSessionsOf(int userId)
        {
            lock (gate)
            {
                return sessions.Where(s => s.User == userId && s.Status != "closed").OrderByDescending(s => s.StartDate).ToList();
            }
        }

        public List<JobCard> JobCardsNamed(string name)
        {
            lock (gate)
            {
                return jobCards.Where(j => name == null || j.JobCardName == name).ToList();
            }
        }

        public JsonObject VehicleModelOf(string subModelId, out string modelName)
        {
            return data.VehicleModelOfSubModel(subModelId, out modelName);
        }

        public JobCard FindJobCard(string id)
        {
            lock (gate)
            {
                return jobCards.FirstOrDefault(j => j.Id == id);
            }
        }

        public List<JobCardSession> SessionsOf(JobCard jobCard)
        {
            lock (gate)
            {
                return sessions.Where(s => s.JobCard == jobCard).OrderBy(s => s.StartDate).ToList();
            }
        }

        /// <summary>
        /// The session with this id; for the id of a job card, that job card's latest session (the app
        /// goes on with the job card's id as its session id after it created a job card).
        /// </summary>
        public JobCardSession ResolveSession(string id)
        {
            lock (gate)
            {
                return sessions.FirstOrDefault(s => s.Id == id)
                       ?? sessions.Where(s => s.JobCard.Id == id).OrderByDescending(s => s.StartDate).FirstOrDefault();
            }
        }

        /// <summary>Adds the job card unless one with its name exists; false when the name is taken.</summary>
        public bool TryAddJobCard(JobCard jobCard)
        {
            lock (gate)
            {
                if (jobCards.Any(j => j.JobCardName == jobCard.JobCardName))
                {
                    return false;
                }

                jobCard.Id = Guid.NewGuid().ToString();
                jobCard.Created = jobCard.Modified = DateTime.UtcNow;
                jobCards.Add(jobCard);
                return true;
            }
        }

        /// <summary>Opens a session on the job card: gives it its ids, start date, job card and vehicle model.</summary>
        public JobCardSession AddSession(JobCard jobCard, JobCardSession session, string vehicleModelId)
        {
            lock (gate)
            {
                var now = DateTime.UtcNow;
                sessionNumber++;
                session.Id = Guid.NewGuid().ToString();
                session.SessionId = $"{session.Source}/{now:yyyy-MM-dd}/{jobCard.JobCardName}/{sessionNumber:D6}";
                session.StartDate = now;
                session.JobCard = jobCard;
                session.VehicleModel = data.VehicleModelOfSubModel(vehicleModelId, out _) ?? data.VehicleModelOfSubModel(jobCard.VehicleModelId, out _);
                jobCard.Modified = now;
                sessions.Add(session);
                return session;
            }
        }

        public void Close(JobCardSession session, string status)
        {
            lock (gate)
            {
                session.Status = status;
                session.EndDate = status == "closed" ? DateTime.UtcNow : (DateTime?)null;
                session.JobCard.Modified = DateTime.UtcNow;
            }
        }
    }
}
