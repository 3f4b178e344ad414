/*
 * Runs the add-on through a TestHost host on a settings file and checks what ends up stored and in
 * the menu: unparsable stored values, jobs read back by a second host, a walk through the add-on's
 * menus, and a price load from a cache file that may not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RefineryTimer.Data;
using RefineryTimer.Services;
using Xunit;

namespace RefineryTimer.Tests
{
    /// <summary>
    /// The add-on as the host stand-in loads it: its settings, its store and its menu.
    /// </summary>
    public class AddonTests
    {
        /// <summary>
        /// Two price tables that can't load as a name-to-price map, a JSON array and JSON cut off
        /// midway; each is expected to be replaced by an empty object.
        /// </summary>
        [Theory]
        [InlineData("[\"Gold\"]")]
        [InlineData("{\"Gold\":{\"Pri")]
        public void Initialize_FallsBackToDefaultsAndRewritesUnreadablePrices(string storedPrices)
        {
            string path = TestHost.NewSettingsPath();
            // Written before the host exists, since HostForm reads its settings file only in its
            // constructor; "soon" and an empty string parse as no number.
            File.WriteAllText(path, JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["RefineryTimer_PreNotificationMinutes"] = "soon",
                ["RefineryTimer_NotificationDurationSeconds"] = "",
                ["RefineryTimer_MaterialPrices"] = storedPrices
            }));
            using (var host = TestHost.Create(path))
            {
                // Show raises Load, which loads and initializes the add-on; only from then on are
                // the rewritten prices there to check.
                host.Show();
                Assert.Equal("{}", host.GetSetting("RefineryTimer_MaterialPrices", null));

                TestHost.Click(host, "RefineryTimerRoot");
                TestHost.Click(host, "RefineryTimerSettings");
                // The bad minute count is expected to read as 5 and the empty duration as 10 s.
                Assert.Equal($"{host.T("refinery.settings.preNotify")}: 5 min", TestHost.ButtonNamed(host, "RefineryTimerCyclePreNotify").Text);
                Assert.Equal($"{host.T("refinery.settings.duration")}: 10s", TestHost.ButtonNamed(host, "RefineryTimerCycleDuration").Text);
                host.Close();
            }
        }

        [Fact]
        public void SavedJobs_LoadThroughANewHostOnTheSameFile()
        {
            string path = TestHost.NewSettingsPath();
            var end = new DateTime(2026, 12, 24, 18, 0, 0, DateTimeKind.Utc);
            using (var host = TestHost.Create(path))
            {
                // With no jobs key stored, GetSetting gives the default "[]", which loads as an
                // empty list.
                Assert.Empty(new JobDataService(host).LoadJobs());
                var job = new RefineryJob { JobName = "Run", Location = "CRU-L1", EndTime = end, NotificationEnabled = true, PreNotificationShown = true };
                job.Materials.Add(new MaterialItem { Name = "Gold", QuantityCscu = 250 });
                // SetSetting writes the whole settings dictionary to the file on each call, so the
                // jobs outlive this host.
                new JobDataService(host).SaveJobs(new List<RefineryJob> { job });
            }
            using (var host = TestHost.Create(path))
            {
                var loaded = Assert.Single(new JobDataService(host).LoadJobs());
                // ToUniversalTime brings the loaded time to UTC before it is compared with end,
                // whatever kind the deserializer gave it.
                Assert.Equal(("Run", "CRU-L1", end, true, true), (loaded.JobName, loaded.Location, loaded.EndTime.ToUniversalTime(), loaded.NotificationEnabled, loaded.PreNotificationShown));
                var material = Assert.Single(loaded.Materials);
                Assert.Equal(("Gold", 250.0), (material.Name, material.QuantityCscu));

                // A stored "null" gives a null list, which LoadJobs turns into an empty one.
                host.SetSetting("RefineryTimer_Jobs", "null");
                Assert.Empty(new JobDataService(host).LoadJobs());
            }
        }

        [Fact]
        public void Menu_WalksIntoSettingsAndBackToTheHostsMenu()
        {
            using (var host = TestHost.Create())
            {
                host.Show();
                TestHost.Click(host, "RefineryTimerRoot");
                Assert.NotNull(TestHost.ButtonNamed(host, "RefineryTimerOpen"));
                TestHost.Click(host, "RefineryTimerSettings");

                // One click moves the lead time from the default 5 to 10 minutes and stores "10"
                // at once.
                TestHost.Click(host, "RefineryTimerCyclePreNotify");
                Assert.Equal($"{host.T("refinery.settings.preNotify")}: 10 min", TestHost.ButtonNamed(host, "RefineryTimerCyclePreNotify").Text);
                Assert.Equal("10", host.GetSetting("RefineryTimer_PreNotificationMinutes", null));

                // The first Back leads to the add-on's own menu, the second to the host's main
                // menu, where ShowMenu adds no Back button because no add-on owns the menu.
                TestHost.Click(host, "Back");
                Assert.NotNull(TestHost.ButtonNamed(host, "RefineryTimerOpen"));
                TestHost.Click(host, "Back");
                Assert.NotNull(TestHost.ButtonNamed(host, "RefineryTimerRoot"));
                Assert.Null(TestHost.ButtonNamed(host, "Back"));
                host.Close();
            }
        }

        [Fact]
        public async Task UpdateMaterialPrices_StoresCachePricesOnlyWhenTheFileExists()
        {
            foreach (bool cacheWritten in new[] { true, false })
            {
                string cachePath = TestHost.NewSettingsPath();
                using (var host = TestHost.Create())
                {
                    host.SetSetting("RefineryTimer_CitizenHaulerCachePath", cachePath);
                    host.LoadAddons();
                    // Written after initialize, so with the file the prices must come from the
                    // update call below; without it no Gold price and no from-cache flag are
                    // expected.
                    if (cacheWritten) File.WriteAllText(cachePath, "[{\"commodity_name\":\"Gold\",\"price_sell\":4000}]");
                    var addon = (RefineryTimerAddon)host.Addons.Single();
                    await addon.UpdateMaterialPricesAsync(true);

                    string pricesJson = host.GetSetting("RefineryTimer_MaterialPrices", "{}");
                    var prices = JsonConvert.DeserializeObject<Dictionary<string, PriceInfo>>(pricesJson);
                    // One record at 4000 averages to 4000.
                    Assert.Equal(cacheWritten ? 4000 : (double?)null, prices.TryGetValue("Gold", out var gold) ? gold.AveragePrice : (double?)null);
                    Assert.Equal(cacheWritten ? "true" : null, host.GetSetting("RefineryTimer_PricesAreFromApi", null));
                    // The host is never shown, so the add-on is shut down here.
                    addon.Shutdown();
                }
            }
        }
    }
}
