/*
 * Groups the routines run under one operation identity with the UTC start and end of the run, and
 * gives a one-line text summary of each routine's result.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Torronix.Apis.ProductHistory.Requests
{
    public class RoutineExecution
    {
        public string OperationIdentity { get; }
        public DateTime StartUtc { get; }
        public DateTime EndUtc { get; }
        public List<Routine> Routines { get; }
        
        /// <summary>
        /// The list is stored as given, not copied, so later changes by the caller show through
        /// Routines. Null is accepted here but makes ToString throw.
        /// </summary>
        public RoutineExecution(string operationIdentity, DateTime startUtc, DateTime endUtc, List<Routine> routines)
        {
            OperationIdentity = operationIdentity;
            StartUtc = startUtc;
            EndUtc = endUtc;
            Routines = routines;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("RoutineExecution: OperationIdentity: " + OperationIdentity + ", ");
            foreach (var routine in Routines)
            {
                // Each routine adds its id and pass flag and then a space, so the text ends in a
                // space, or in ", " when there are no routines.
                builder.Append($"RoutineId: {routine.RoutineId}, Passed:{routine.Passed} ");
            }
            return builder.ToString();
        }
    }
}
