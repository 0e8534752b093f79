/*
 * Turns a list of parameter strings into one tea2 parameter filter expression for a given vehicle.
 * GetFilter first classifies the whole list as PID, PPID or plain parameter codes by their
 * prefixes, then builds the matching filter. Each filter is built from the entries and from the
 * vehicle's Tea2Node nodes only. Every call builds a new expression from the list stored at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Class that takes list param filter and makes tea2 filter out of it.
    /// </summary>
    internal class ParametersFilter : IParametersFilter
    { 
        private readonly List<string> parameterFilter;

        public ParametersFilter(List<string> parameterFilter)
        {
            this.parameterFilter = parameterFilter;
        }

        /// <summary>
        /// Prefix checks ignore case. A PPID entry never passes the PID check because its second
        /// letter is P, not I. An empty list satisfies the first All and is classed as Pid.
        /// </summary>
        private ParameterFilterType GetFilterType(List<string> parameterFilter)
        {
            if (parameterFilter.All(p => p.ToUpperInvariant().StartsWith("PID")))
                return ParameterFilterType.Pid;

            if (parameterFilter.All(p => p.ToUpperInvariant().StartsWith("PPID")))
                return ParameterFilterType.Ppid;

            if (parameterFilter.All(p => !p.ToUpperInvariant().StartsWith("PID") && !p.ToUpperInvariant().StartsWith("PPID")))
                return ParameterFilterType.ParameterCode;

            // Reached when prefixes are mixed, for example ["PID84", "PPID12"] or ["PID84",
            // "EngineSpeed"].
            throw new ArgumentException("Can't mix PID, PPID and parameter codes. List can only contain one type. List contents: [" + string.Join(", ", parameterFilter) + "]");
        }

        public IFilterExpression<IParameterFilter> GetFilter(IVehicle vehicle)
        {
            switch (GetFilterType(parameterFilter))
            {
                case ParameterFilterType.ParameterCode:
                    return GetTea2ParameterFilter(parameterFilter, vehicle.Nodes);
                case ParameterFilterType.Pid:
                    return GetTea2PidFilter(parameterFilter, vehicle.Nodes);
                case ParameterFilterType.Ppid:
                    return GetTea2PpidFilter(parameterFilter, vehicle.Nodes);
                default:
                    throw new ArgumentException("Cannot create filter from strings in array.", nameof(parameterFilter));
            }
        }

        private enum ParameterFilterType
        {
            ParameterCode,
            Pid,
            Ppid
        }

        private IFilterExpression<IParameterFilter> GetTea2PpidFilter(IEnumerable<string> parameterFilter, IList<INode> vehicleNodes)
        {
            // Nodes of other types are left out; each Tea2Node contributes its MID together with
            // its MSW and DS1 part numbers.
            var midPartNumbersTuples = vehicleNodes.OfType<Tea2Node>().Select(n => new MidMswDst1Tuple(n.Mid, n.MswPartnumber, n.Ds1Partnumber)).ToList();
            // Drops the four-character prefix and parses the rest, so "ppid12" gives 12. A
            // non-numeric rest throws FormatException, and values above 32767 throw
            // OverflowException.
            var expression = new SingleExpression<IParameterFilter>(new PpidFilter(parameterFilter.Select(p => short.Parse(p.Substring(4))).ToList(), midPartNumbersTuples));

            return expression;
        }

        private IFilterExpression<IParameterFilter> GetTea2PidFilter(IEnumerable<string> parameterFilter, IList<INode> vehicleNodes)
        {
            // Same parsing after the three-character prefix, so "PID190" gives 190. Only the MIDs
            // of Tea2Node nodes are passed.
            var expression = new SingleExpression<IParameterFilter>(
                new PidFilter(
                    parameterFilter.Select(p => short.Parse(p.Substring(3))).ToList(),
                    vehicleNodes.OfType<Tea2Node>().Select(n => n.Mid).ToList()
                )
            );

            return expression;
        }

        private SingleExpression<IParameterFilter> GetTea2ParameterFilter(List<string> parameterFilter, IList<INode> vehicleNodes)
        {
            // Parameter codes are passed through unchanged, in their original case.
            var expression = new SingleExpression<IParameterFilter>(
                new ParameterFilter(
                    vehicleNodes.OfType<Tea2Node>().Select(n => new MidMswDst1Tuple(n.Mid, n.MswPartnumber, n.Ds1Partnumber)).ToList(),
                    parameterFilter
                )
            );

            return expression;
        }
    }
}
