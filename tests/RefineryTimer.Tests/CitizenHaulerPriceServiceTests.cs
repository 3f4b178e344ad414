/*
 * Checks both outcomes of LoadPricesFromCache: the average of sell prices above zero, and null for
 * input it can't use.
 */
using System.IO;
using RefineryTimer.Services;
using Xunit;

namespace RefineryTimer.Tests
{
    public class CitizenHaulerPriceServiceTests
    {
        [Fact]
        public void LoadPricesFromCache_AveragesSellPricesAboveZero()
        {
            string path = Path.GetTempFileName();
            // Gold's 0 is dropped, so its average is (100 + 200) / 2 = 150; Iron has only 0 and is
            // left out.
            File.WriteAllText(path, "[{\"commodity_name\":\"Gold\",\"price_sell\":100},{\"commodity_name\":\"Gold\",\"price_sell\":0},"
                + "{\"commodity_name\":\"Gold\",\"price_sell\":200},{\"commodity_name\":\"Iron\",\"price_sell\":0}]");

            var prices = new CitizenHaulerPriceService().LoadPricesFromCache(path);

            Assert.Equal(new[] { "Gold" }, prices.Keys);
            Assert.Equal(150, prices["Gold"].AveragePrice);
        }

        [Fact]
        public void LoadPricesFromCache_GivesNullForAFileItCannotReadOrParse()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{ not json");
            var service = new CitizenHaulerPriceService();

            Assert.Null(service.LoadPricesFromCache(path));
            // A missing file throws inside the try as well and so also gives null.
            Assert.Null(service.LoadPricesFromCache(path + ".missing"));
        }
    }
}
