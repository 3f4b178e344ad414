/*
 * Builds each of the add-on's forms directly on a TestHost host, drives its grid, fields and
 * buttons in code, and checks the job, labels, stored prices or screen position that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RefineryTimer.Data;
using RefineryTimer.UI;
using Xunit;

namespace RefineryTimer.Tests
{
    /// <summary>
    /// The add-on's forms, shown on the host stand-in's IAddonHost.
    /// </summary>
    public class FormTests
    {
        [Fact]
        public void JobsForm_ListsActiveJobsSoonestFirstAndArchivesTheSelectedOne()
        {
            var later = new RefineryJob { JobName = "Later", Location = "A", EndTime = DateTime.UtcNow.AddHours(2) };
            var sooner = new RefineryJob { JobName = "Sooner", Location = "B", EndTime = DateTime.UtcNow.AddHours(1) };
            var archived = new RefineryJob { JobName = "Old", Location = "C", EndTime = DateTime.UtcNow.AddMinutes(30), IsArchived = true };
            // The archived job, though it ends soonest, is expected not to be listed.
            var jobs = new List<RefineryJob> { later, sooner, archived };
            List<RefineryJob> saved = null;
            using (var host = TestHost.Create())
            using (var form = new JobsForm(host, jobs, new Settings(), updated => saved = updated, _ => Task.CompletedTask))
            {
                form.Show();
                var grid = TestHost.Find<DataGridView>(form, g => true);
                // Rows carry their job in Tag; the job ending in 1 h comes before the one ending
                // in 2 h.
                Assert.Equal(new[] { sooner, later }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Tag));

                grid.ClearSelection();
                // After sorting, row 1 holds the later job.
                grid.Rows[1].Selected = true;
                TestHost.Find<Button>(form, b => b.Text == "Archivieren (-)").PerformClick();
                Assert.True(later.IsArchived);
                // The save callback gets the very list passed in, with the archive mark set on its
                // job.
                Assert.Same(jobs, saved);
                Assert.Equal(new[] { sooner }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Tag));
                form.Close();
            }
        }

        [Fact]
        public void AddJobForm_RefusesAnEmptyNameAndBuildsAJobFromTheFilledForm()
        {
            using (var host = TestHost.Create())
            using (var form = new AddJobForm(host))
            {
                form.Show();
                // Form and test both take the label from host.T, so they match whether or not the
                // key is translated.
                var addButton = TestHost.Find<Button>(form, b => b.Text == host.T("refinery.add.addButton"));
                TestHost.DismissingMessageBoxes(form, addButton.PerformClick);
                // A click with the name left empty is expected to build no job.
                Assert.Null(form.NewJob);

                // Only text boxes placed on the form itself; the first is taken as the name, the
                // second as the location.
                var textBoxes = TestHost.AllControls(form).OfType<TextBox>().Where(t => t.Parent == form).ToList();
                textBoxes[0].Text = "Gold Run";
                textBoxes[1].Text = "CRU-L1";
                var numerics = TestHost.AllControls(form).OfType<NumericUpDown>().ToList();
                // 2 h and 30 min give the 150 minutes checked below; the upper bound leaves 0.6 s
                // of slack.
                numerics[0].Value = 2;
                numerics[1].Value = 30;
                var grid = TestHost.Find<DataGridView>(form, g => true);
                foreach (DataGridViewRow row in grid.Rows)
                {
                    string name = (string)row.Cells["MaterialName"].Value;
                    // Iron is unselected though it has 250, and every other selected row has 0, so
                    // only Gold is expected in the job.
                    row.Cells["Selected"].Value = name != "Iron";
                    row.Cells["Quantity"].Value = name == "Gold" || name == "Iron" ? "250" : "0";
                }
                addButton.PerformClick();

                var job = form.NewJob;
                Assert.Equal(("Gold Run", "CRU-L1", true), (job.JobName, job.Location, job.NotificationEnabled));
                Assert.InRange(job.EndTime - job.StartTime, TimeSpan.FromMinutes(150), TimeSpan.FromMinutes(150.01));
                var material = Assert.Single(job.Materials);
                Assert.Equal(("Gold", 250.0), (material.Name, material.QuantityCscu));
                form.Close();
            }
        }

        [Fact]
        public void JobDetailsForm_SumsAllQuantitiesAndValuesThePricedOnes()
        {
            var job = new RefineryJob { JobName = "Run", Location = "CRU-L1", EndTime = DateTime.UtcNow };
            job.Materials.Add(new MaterialItem { Name = "Gold", QuantityCscu = 250 });
            job.Materials.Add(new MaterialItem { Name = "Iron", QuantityCscu = 100 });
            // Only Gold has a price, 4000 aUEC per SCU.
            var settings = new Settings { MaterialPrices = { ["Gold"] = new PriceInfo { AveragePrice = 4000 } } };
            using (var host = TestHost.Create())
            {
                // HostForm.T looks keys up in the loaded add-ons, so the add-on is loaded first
                // for its translations.
                host.LoadAddons();
                var form = new JobDetailsForm(host, job, settings);
                var texts = TestHost.AllControls(form).OfType<Label>().Select(l => l.Text).ToList();
                // 250 + 100 = 350 cSCU, which is 3.5 SCU at 100 cSCU per SCU.
                Assert.Contains(texts, t => t.Contains($"{350.0:F2} cSCU ({3.5:F2} SCU)"));
                // Only Gold is valued: 250 cSCU = 2.5 SCU, times 4000 gives 10000; Iron without a
                // price adds nothing.
                Assert.Contains($"Geschätzter Wert: {10000:N0} aUEc", texts);
                form.Dispose();
                host.Addons.Single().Shutdown();
            }
        }

        [Fact]
        public void PriceSettingsForm_SavesTheGridAsManualPrices()
        {
            // The from-cache flag starts true so the save is seen to clear it.
            var settings = new Settings { PricesAreFromApi = true, MaterialPrices = { ["Gold"] = new PriceInfo { AveragePrice = 4000 } } };
            using (var host = TestHost.Create())
            using (var form = new PriceSettingsForm(host, settings, _ => Task.CompletedTask))
            {
                form.Show();
                var grid = TestHost.Find<DataGridView>(form, g => true);
                grid.Rows.Add("Iron", "12");
                // Save rebuilds the table from every named row; Gold comes back from its "4000.00"
                // cell as 4000.
                TestHost.Find<Button>(form, b => b.Text == "Speichern").PerformClick();

                // Sorted because a dictionary's order is not to be relied on.
                Assert.Equal(new[] { ("Gold", 4000.0), ("Iron", 12.0) }, settings.MaterialPrices.Select(p => (p.Key, p.Value.AveragePrice)).OrderBy(p => p.Key));
                Assert.False(settings.PricesAreFromApi);
                Assert.Equal("false", host.GetSetting("RefineryTimer_PricesAreFromApi", null));
                Assert.Contains("Iron", host.GetSetting("RefineryTimer_MaterialPrices", null));
                form.Close();
            }
        }

        [Fact]
        public void NotificationForm_SitsAtTheTopRightOfTheWorkingArea()
        {
            var screen = Screen.PrimaryScreen;
            var area = screen.WorkingArea;
            var form = new NotificationForm();
            form.ShowNotification("Ready", 5, screen, "TopRight", false);
            // TopRight puts the form 10 px from the working area's right edge and 10 px below its
            // top, inside both 20 px ranges.
            Assert.InRange(form.Right, area.Right - 20, area.Right);
            Assert.InRange(form.Top, area.Top, area.Top + 20);
            form.Close();
        }
    }
}
