/*
 * A physical dimension (quantity) such as length or temperature. Its caption is its text, so the
 * text members delegate to the caption. Dimensions are equal when they have the same id in the
 * same database.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    [Serializable]
    public class PhysicalDimension : IPhysicalDimension
    {
        private readonly ITextPropertyValue caption;

        /// <param name="id">Global identifier of the dimension.</param>
        /// <param name="caption">Caption text of the dimension.</param>
        /// <param name="isApcidbQuantity">Whether the dimension is an APCIDB quantity.</param>
        public PhysicalDimension(string id, ITextPropertyValue caption, bool isApcidbQuantity)
        {
            Id = id;
            this.caption = caption;
            IsApcidbQuantity = isApcidbQuantity;
        }

        public string Caption => caption?.ToString(false);

        public string Id { get; }

        public bool IsApcidbQuantity { get; set; }

        public string DefaultValue => caption?.DefaultValue;

        public string TranslatedValue => caption?.TranslatedValue;

        public uint CaptionRef => caption?.CaptionRef ?? 0;

        public bool Equals(string other)
        {
            return caption != null && caption.Equals(other);
        }

        public ITextPropertyValue Clone()
        {
            return new PhysicalDimension(Id, caption?.Clone(), IsApcidbQuantity);
        }

        public string ToString(bool useDefaultCaptions)
        {
            return caption?.ToString(useDefaultCaptions);
        }

        public bool Equals(IPhysicalDimension other)
        {
            return other != null && other.Id == Id && other.IsApcidbQuantity == IsApcidbQuantity;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IPhysicalDimension);
        }

        public override int GetHashCode()
        {
            return (Id ?? string.Empty).GetHashCode() ^ IsApcidbQuantity.GetHashCode();
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}
