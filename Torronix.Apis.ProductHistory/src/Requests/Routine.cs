/*
 * Holds the facts about one routine run: its id, name, UTC start time and whether it passed. It
 * can turn itself into a Json.NET object for a request.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.ProductHistory.Requests
{
    public class Routine
    {
        public string RoutineId { get;  }
        public string Name { get;  }
        public DateTime StartUtc { get; }
        public bool Passed { get;  }

        public Routine(string routineId, string name, DateTime startUtc, bool passed)
        {
            RoutineId = routineId;
            Name = name;
            StartUtc = startUtc;
            Passed = passed;
        }

        /// <summary>
        /// Assigning through dynamic adds one property per value, keyed by the C# property name, so
        /// the keys are RoutineId, Name, StartUtc and Passed.
        /// </summary>
        public JObject ToJsonObject()
        {
            dynamic jObject = new JObject();
            jObject.RoutineId = RoutineId;
            jObject.Name = Name;
            jObject.StartUtc = StartUtc;
            jObject.Passed = Passed;
            return jObject;
        }
    }
}
