/*
 * Checks the value semantics of domain types. Chassis ids built from two parts or parsed from one
 * text compare and hash equal. Malformed chassis texts are refused by IsValid, TryParse and Parse
 * alike. Nested parameter values and metadata built twice compare and hash equal.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters.MetaData;
using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class DomainTests
    {
        [Fact]
        public void ChassisIdIsNormalizedAndCompared()
        {
            // From "ab1" and "42" the series is upper-cased and the number zero-padded to six
            // digits, giving the same text as the joined form, "AB1  000042".
            var split = new ChassisId("ab1", "42");
            var joined = new ChassisId("AB1  000042");

            Assert.Equal("AB1  000042", split.ToString());
            Assert.Equal(split, joined);
            Assert.Equal(split.GetHashCode(), joined.GetHashCode());
        }

        [Theory]
        [InlineData("AB1  000000")]
        [InlineData("AB-1 000042")]
        [InlineData("AB1 000042")]
        [InlineData("   ")]
        public void ChassisIdRejectsZeroNumbersBadSeriesAndWrongLengths(string text)
        {
            // Each case breaks a different rule: a number of zeros, a hyphen in the series, one
            // space instead of two, and blanks only.
            Assert.False(ChassisId.IsValid(text));
            Assert.False(ChassisId.TryParse(text, out var parsed));
            // A failed TryParse leaves the out value null.
            Assert.Null(parsed);
            Assert.Throws<InvalidChassisIdException>(() => ChassisId.Parse(text));
        }

        [Fact]
        public void ParameterValuesAndMetaDataBuiltTwiceAreEqualAndHashAlike()
        {
            // The local functions build a fresh object graph on every call, so the assertions
            // compare separate instances, never one reference with itself.
            IValue Value() => new StructValue(new Dictionary<string, IValue>
            {
                ["blob"] = new BlobValue(new byte[] { 1, 2 }),
                ["list"] = new ArrayValue(new List<IValue> { new EnumValue(3) }),
                ["bits"] = new BitfieldValue(new Dictionary<string, BitSegment> { ["low"] = new BitSegment(1) }),
                ["cells"] = new MatrixValue(new List<IValue> { new BoolValue(true) })
            });
            IMetaData MetaData() => new StructMetaData(new Dictionary<string, IMetaData>
            {
                ["mode"] = new EnumMetaData(new Dictionary<long, string> { [0] = "off" }),
                ["bits"] = new BitfieldMetaData(new Dictionary<string, BitSegmentMetaData>
                {
                    ["low"] = new BitSegmentMetaData(new Dictionary<int, string> { [1] = "on" }, 0, 1)
                })
            });

            Assert.Equal(Value(), Value());
            Assert.Equal(Value().GetHashCode(), Value().GetHashCode());
            Assert.Equal(MetaData(), MetaData());
            Assert.Equal(MetaData().GetHashCode(), MetaData().GetHashCode());
        }
    }
}
