/*
 * Holds a byte pattern and a FilterType for a DoIP entity request, and gives the filter value
 * equality: two filters are equal when their bytes match in order and their types are equal, with
 * a hash code that agrees.
 */
using System.Linq;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
    internal class DoipFilter : IDoipFilter
    {
        public DoipFilter(byte[] filterData, FilterType filterType)
        {
            FilterData = filterData;
            FilterType = filterType;
        }

        /// <summary>
        /// Changing FilterData or FilterType after the filter is stored in a hash-based collection
        /// changes its hash code.
        /// </summary>
        public byte[] FilterData { get; internal set; }

        public FilterType FilterType { get; internal set; }

        #region IEquatable<DoipFilter> Members

        public bool Equals(DoipFilter other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Compares the array contents, but a null FilterData on either side throws.
            return FilterData.SequenceEqual(other.FilterData) && Equals(other.FilterType, FilterType);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type check means an instance of a subclass is never equal to a DoipFilter
            // through this overload.
            if (obj.GetType() != typeof (DoipFilter))
            {
                return false;
            }
            return Equals((DoipFilter) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing; for bytes
            // {1,2} the fold gives 17*31+1=528, then 528*31+2=16370, which is multiplied by 397
            // and XORed with the FilterType hash.
            unchecked
            {
                // Hashes the array contents, so two filters that are equal
                // by content hash the same.
                return ((FilterData != null ? FilterData.Aggregate(17, (h, b) => h*31 + b) : 0)*397) ^ FilterType.GetHashCode();
            }
        }

        #endregion
    }
}
