/*
 * Walks a guided troubleshooting session. The user signs in, updates the GD data, opens a job card
 * and connects to the dongle at the loopback address. After reading faults, fault P0087-00 is
 * followed through its info page, one step of its tree, and its image list to the zoom page.
 */
using System;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class GuidedDiagnosticsTests
    {
        [Fact]
        public void TroubleshootingAFaultLeadsThroughItsInfoTreeAndImages()
        {
            // This test spells out its own connection steps instead of using AppSession.Connect,
            // because the GD data is updated and a specific job card is picked before the dongle
            // is found.
            var screen = AppSession.RunOnVehicle(null,
                "type txtUserId TX1001", "tap Sign In", "tap menu", "tap Update Gd Data", "tap OK", "tap My Jobcards",
                "pick gen/2026-12-15/151226061234/000001", "wait 2", "tap BtnDiscoverDongle", "wait 12", "tap OK",
                "type txtIpAddress 127.0.0.1", "tap BtnConnectDongle", "wait 5", "tap BS6", "tap Fault", "wait 10",
                "pick P0087-00", "tap Start", "pick Check the fuel level and the fuel filter", "back", "tap ic_gdimage.png", "pick Fuel rail pressure sensor");

            // Each page is checked on the text after its own command, so a page that opens at the
            // wrong step fails its assertion.
            var info = AppSession.After(screen, "> pick P0087-00");
            Assert.Contains("(InfoPage)", info);
            Assert.Contains("Clogged fuel filter, air in the low-pressure circuit", info);
            Assert.Contains("Check the feed pump delivery pressure", AppSession.After(screen, "> tap Start"));
            Assert.Contains("Filter clogged: replace the filter and bleed the system", AppSession.After(screen, "> pick Check the fuel level and the fuel filter"));
            Assert.Contains("gd_p0087_fuel_rail.png | Fuel rail pressure sensor and relief valve", AppSession.After(screen, "> tap ic_gdimage.png"));
            Assert.Contains("(ImageZoomingPage)", AppSession.After(screen, "> pick Fuel rail pressure sensor"));
        }
    }
}
