using Torronix.Apis.Domain.Products;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class DomainTests
    {
        [Fact]
        public void ChassisIdIsNormalizedAndCompared()
        {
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
            Assert.False(ChassisId.IsValid(text));
            Assert.False(ChassisId.TryParse(text, out var parsed));
            Assert.Null(parsed);
            Assert.Throws<InvalidChassisIdException>(() => ChassisId.Parse(text));
        }
    }
}
