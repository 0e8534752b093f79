/*
 * The filters that select Tea2 parameters for a parameter request: by PID or by PPID number in
 * the given nodes, or by parameter code or access level in the nodes with the given MSW and data
 * set. The data
 * source answers for the filter, so the filters are plain, serializable lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class PidFilter : IParameterFilter
    {
        public PidFilter(List<short> pids, List<byte> mids)
        {
            Pids = pids;
            Mids = mids;
        }

        public List<short> Pids { get; }

        public List<byte> Mids { get; }

        public object Clone()
        {
            return new PidFilter(Pids?.ToList(), Mids?.ToList());
        }
    }

    [Serializable]
    public class PpidFilter : IParameterFilter
    {
        public PpidFilter(List<short> ppids, List<MidMswDst1Tuple> midMswDst1Tuples)
        {
            Ppids = ppids;
            MidMswDst1Tuples = midMswDst1Tuples;
        }

        public List<short> Ppids { get; }

        public List<MidMswDst1Tuple> MidMswDst1Tuples { get; }

        public object Clone()
        {
            return new PpidFilter(Ppids?.ToList(), MidMswDst1Tuples?.Select(t => (MidMswDst1Tuple)t.Clone()).ToList());
        }
    }

    [Serializable]
    public class ParameterFilter : IParameterFilter
    {
        public ParameterFilter(List<MidMswDst1Tuple> midMswDst1Tuples, List<string> parameterCodes)
        {
            MidMswDst1Tuples = midMswDst1Tuples;
            ParameterCodes = parameterCodes;
        }

        /// <summary>
        /// The parameters of the given access levels.
        /// </summary>
        public ParameterFilter(List<MidMswDst1Tuple> midMswDst1Tuples, List<byte> levels)
        {
            MidMswDst1Tuples = midMswDst1Tuples;
            Levels = levels;
        }

        public List<MidMswDst1Tuple> MidMswDst1Tuples { get; }

        public List<string> ParameterCodes { get; private set; }

        public List<byte> Levels { get; private set; }

        public object Clone()
        {
            return new ParameterFilter(MidMswDst1Tuples?.Select(t => (MidMswDst1Tuple)t.Clone()).ToList(), ParameterCodes?.ToList())
            {
                Levels = Levels?.ToList()
            };
        }
    }
}
