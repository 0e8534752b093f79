/*
 * Holds the parameter histories of one monitoring run and lets callers find a history by parameter
 * code or enumerate the histories as IParameterHistory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
    public class ParameterMonitoringResult: GenericResults<ParameterHistory>, 
        IParameterMonitoringResult, 
        IEnumerable<IParameterHistory>

    {
        public ParameterMonitoringResult(IList<ParameterHistory> histories):
            base(histories)
        {
        }

        public ParameterHistory this[String code]
        {
            get
            {
                // Returns null when no history has this code and throws InvalidOperationException
                // when more than one does.
                return list.SingleOrDefault(h => h.Parameter.Id.Code == code);
            }
        }

        #region IEnumerable Members

        public IEnumerator<IParameterHistory> GetEnumerator()
        {
            return list.Cast<IParameterHistory>().GetEnumerator();
        }
        #endregion
        
    }
}
