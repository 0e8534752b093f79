using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class VehicleConnectTests
    {
        [Fact]
        public void ConnectingIdentifiesTheVehicleAndOpensItsEcuPage()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[] { "show" }).ToArray());

            Assert.Contains("=== <- (ReadDataFromVehiclePage) ===", screen);
            Assert.Contains("MDE12-061234", screen);
        }
    }
}
