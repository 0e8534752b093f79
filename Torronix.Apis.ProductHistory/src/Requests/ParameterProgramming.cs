/*
 * Holds the outcome of one parameter programming operation: whether it passed, its name, its UTC
 * start and end times, the parameter lists from before and after programming, and an optional part
 * number. Every property is get-only and set once by the constructor, which rejects null lists but
 * accepts all other values unchecked, including an end time earlier than the start.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.Domain;

namespace Torronix.Apis.ProductHistory.Requests
{
    public class ParameterProgramming
    {
        public bool Passed { get; }
        public string Name { get; }
        public DateTime StartUtc { get; }
        public DateTime EndUtc { get; }
        public List<Domain.Parameters.Parameter> BeforeParameters { get; }
        public List<Domain.Parameters.Parameter> AfterParameters { get; }
        /// <summary>
        /// Stays null when the constructor's optional partNumber argument is omitted.
        /// </summary>
        public string PartNumber { get; } = null;

        public ParameterProgramming(bool passed, string name, DateTime startUtc, DateTime endUtc, List<Domain.Parameters.Parameter> beforeParameters, List<Domain.Parameters.Parameter> afterParameters, string partNumber = null)
        {
            Passed = passed;
            Name = name;
            StartUtc = startUtc;
            EndUtc = endUtc;
            // Both lists must be non-null but may be empty; the references are stored as given, so
            // later changes to them show here.
            BeforeParameters = beforeParameters ?? throw new ArgumentNullException(nameof(beforeParameters));
            AfterParameters = afterParameters ?? throw new ArgumentNullException(nameof(afterParameters));
            PartNumber = partNumber;
        }
        /// <summary>
        /// Summarizes only Passed and Name, leaving out times, parameters and part number.
        /// </summary>
        public override string ToString()
        {
            return $"Parameter programming operation: Passed = {Passed}, Name = {Name}";
        }
    }
}
