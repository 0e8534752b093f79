/*
 * Groups parameter definitions into four separate lists, one per electronic unit: EMS, IECU, ACM
 * and TGW.
 */
using System.Collections.Generic;

namespace BeldaRen.Model.LiveParameter
{
    public class LiveParameterModel
    {
        public List<ParameterDetailModel> EMS { get; set; }
        public List<ParameterDetailModel> IECU { get; set; }
        public List<ParameterDetailModel> ACM { get; set; }
        public List<ParameterDetailModel> TGW { get; set; }
    }
}
