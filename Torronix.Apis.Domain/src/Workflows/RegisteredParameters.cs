using System;
using System.Collections.Generic;
using System.Threading;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Domain.Workflows
{
    /// <summary>
    /// The fault whose registered parameters are asked for.
    /// </summary>
    public class FaultCode
    {
        public string FaultCodeId { get; set; }
    }

    /// <summary>
    /// Which registered parameter values a query returns.
    /// </summary>
    [Flags]
    public enum ReadOptions
    {
        AfterClearConfirmedDtcs = 1,
        ReviewDetails = 2,
        SystemRegistered = 4
    }

    /// <summary>
    /// Who the answer of a query is for.
    /// </summary>
    public enum DeliveryDetails
    {
        HumanAndMachine
    }

    /// <summary>
    /// Hands out the token of a query that the caller may cancel.
    /// </summary>
    public class CancellationTokenAdapter
    {
        private readonly CancellationTokenSource source = new CancellationTokenSource();

        public CancellationToken Token => source.Token;
    }

    /// <summary>
    /// The registered values of the parameters a query asked for, by parameter.
    /// </summary>
    public class RegisteredParameters
    {
        public Dictionary<string, RegisteredParameter> Result { get; set; } = new Dictionary<string, RegisteredParameter>();
    }

    /// <summary>
    /// One registered parameter value, with the activities that registered it.
    /// </summary>
    public class RegisteredParameter
    {
        public ParameterId ParameterId { get; set; }

        public object Value { get; set; }

        public Dictionary<string, Activity> Activities { get; set; } = new Dictionary<string, Activity>();
    }

    public class ParameterId
    {
        public string Id { get; set; }

        public Node Node { get; set; }
    }

    public class Activity
    {
        public ActivityId ActivityId { get; set; }
    }

    public class ActivityId
    {
        public string Id { get; set; }
    }
}
