/*
 * Describes an opaque binary parameter by its data size alone; two blobs are equal exactly when
 * their sizes match, and the hash folds only that size into a fixed seed.
 */
namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class BlobMetaData : IMetaData
    {
        public int DataSize { get; }

        public BlobMetaData(int dataSize)
        {
            this.DataSize = dataSize;
        }

        public override bool Equals(object obj)
        {
            if (obj is BlobMetaData blob)
            {
                return blob.DataSize == this.DataSize;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 979200524;
            hashCode = hashCode * -1521134295 + DataSize.GetHashCode();
            return hashCode;
        }
    }
}
