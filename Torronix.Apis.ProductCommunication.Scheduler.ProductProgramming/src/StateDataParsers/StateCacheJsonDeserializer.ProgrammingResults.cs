/*
 * Turns dynamic JSON state-cache data into domain objects: a dictionary from each parsed node to
 * its parameters, and a list of programming error reports. Both methods loop over the dynamic
 * collection and read named members at runtime.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using ProgrammingErrorSeverity = Torronix.Apis.Nams.ReportProgrammingChanges.ProgrammingErrorSeverity;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
  partial class StateCacheJsonDeserializer
  {
    public Dictionary<Node, List<Parameter>> GetTransferableParameters(dynamic jsonResponseObject)
    {
      var transferableParameters = new Dictionary<Node, List<Parameter>>();
      // A null input returns an empty dictionary instead of throwing.
      if (jsonResponseObject == null)
        return transferableParameters;
      foreach (var obj in jsonResponseObject)
      {
        // Dictionary.Add throws when two entries parse to equal nodes, so a duplicate node fails
        // the whole call.
        transferableParameters.Add(NodeParser.ParseJsonToNode(obj.node), GetParameters(obj.parameters));
      }


      return transferableParameters;
    }
    public List<ProgrammingErrorReport> GetProgrammingErrorReport(dynamic programmingErrorReports)
    {
      var errors = new List<ProgrammingErrorReport>();

      foreach (var obj in programmingErrorReports)
      {
        // The parse ignores case, and severity text that matches no enum name throws.
        var sev = (ProgrammingErrorSeverity)Enum.Parse(typeof(ProgrammingErrorSeverity), obj.severity.ToString(),true);
        errors.Add(new ProgrammingErrorReport(sev, obj.message.ToString(),
          (int)obj.resultCode));
      }

      return errors;
    }
  }

}
