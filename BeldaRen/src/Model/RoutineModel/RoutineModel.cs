/*
 * Holds a routine's numeric status, progress and state, together with its identifiers and its
 * creation and execution times.
 */
using System;

namespace BeldaRen.Model.RoutineModel
{
    public class RoutineModel
    {      
       public int RoutineStatus { get; set; }
       public int Progress { get; set; }       
       public int State { get; set; }
       public string Identifier { get; set; }
       public string CorrelationId { get; set; }
       /// <summary>
       /// Unset DateTime fields read as DateTime.MinValue.
       /// </summary>
       public DateTime CreationTime { get; set; }
       public DateTime ExecutionTime { get; set;}

    }

}
