/*
 * Builds a fixed-size, always-on-top dialog that shows one refinery job as read-only data: its
 * name, location, start and end times, a grid of its materials sorted by name, and the summed
 * quantity and estimated value. All the work happens in the constructor. The value counts only
 * materials that have an entry in settings.MaterialPrices, and the prices are read once, when the
 * form is created. Labels sit at fixed pixel positions, so moving one means adjusting the ones
 * below it.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RefineryTimer.Data;
using SCOverlay.API;

namespace RefineryTimer.UI
{
    public class JobDetailsForm : Form
    {
        public JobDetailsForm(IAddonHost host, RefineryJob job, Settings settings)
        {
            this.Text = host.T("refinery.details.title");
            this.Size = new Size(500, 550);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.BackColor = Color.FromArgb(45, 45, 48);
            this.ForeColor = Color.Gainsboro;
            this.StartPosition = FormStartPosition.CenterParent;
            this.TopMost = true;

            var lblJobName = new Label { Text = host.T("refinery.add.nameLabel") + " " + job.JobName, Location = new Point(15, 20), AutoSize = true, Font = new Font("Segoe UI", 10, FontStyle.Bold) };
            var lblLocation = new Label { Text = host.T("refinery.add.locationLabel") + " " + job.Location, Location = new Point(15, 50), AutoSize = true };
            // Both times go through ToLocalTime and the culture's short general "g" pattern, so
            // they show a local date and time without seconds.
            var lblStartTime = new Label { Text = $"Gestartet am: {job.StartTime.ToLocalTime():g}", Location = new Point(15, 80), AutoSize = true };
            var lblEndTime = new Label { Text = $"{host.T("refinery.grid.endTime")}: {job.EndTime.ToLocalTime():g}", Location = new Point(15, 100), AutoSize = true };

            var lblMaterials = new Label { Text = host.T("refinery.details.materials"), Location = new Point(15, 140), AutoSize = true, Font = new Font("Segoe UI", 9, FontStyle.Bold) };
            
            var dgvMaterials = new DataGridView
            {
                Location = new Point(15, 160),
                Size = new Size(450, 220),
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                BackgroundColor = Color.FromArgb(55, 55, 58),
                GridColor = Color.FromArgb(60, 60, 60),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                EnableHeadersVisualStyles = false
            };
            dgvMaterials.Columns.Add("MaterialName", host.T("refinery.grid.material"));
            dgvMaterials.Columns.Add("Quantity", host.T("refinery.grid.quantity"));
            dgvMaterials.DefaultCellStyle.BackColor = Color.FromArgb(55, 55, 58);
            dgvMaterials.DefaultCellStyle.ForeColor = Color.Gainsboro;
            dgvMaterials.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(65, 65, 68);
            dgvMaterials.ColumnHeadersDefaultCellStyle.ForeColor = Color.Gainsboro;

            double totalQuantity = 0;
            double totalValue = 0;

            // Every material adds to the quantity total, but only materials with a price entry add
            // to the value.
            foreach (var material in job.Materials.OrderBy(m => m.Name))
            {
                dgvMaterials.Rows.Add(material.Name, material.QuantityCscu.ToString("F2"));
                totalQuantity += material.QuantityCscu;

                if (settings.MaterialPrices.TryGetValue(material.Name, out var priceInfo))
                {
                    // Prices are applied to the quantity divided by 100. For example, 250 becomes
                    // 2.5, and at an average price of 1,200 it adds 3,000 to totalValue.
                    double quantityInScu = material.QuantityCscu / 100.0;
                    totalValue += quantityInScu * priceInfo.AveragePrice;
                }
            }

            double totalScu = totalQuantity / 100.0;
            // The translated text is used as a composite format string, with the raw sum as {0}
            // and the sum divided by 100 as {1}, for example 1250 and 12.5.
            var totalQuantityText = string.Format(host.T("refinery.details.totalQuantity"), totalQuantity, totalScu);
            var lblTotalQty = new Label { Text = totalQuantityText, Location = new Point(15, 400), AutoSize = true, Font = new Font("Segoe UI", 12, FontStyle.Bold) };
            // N0 rounds to a whole number and adds the culture's group separators.
            var lblTotalValue = new Label { Text = $"Geschätzter Wert: {totalValue:N0} aUEc", Location = new Point(15, 430), AutoSize = true, Font = new Font("Segoe UI", 12, FontStyle.Bold), ForeColor = Color.LightGreen };
            var lblNote = new Label { Text = settings.PricesAreFromApi ? host.T("refinery.details.pricesFromUex") : host.T("refinery.details.pricesManual"), Location = new Point(15, 455), AutoSize = true, Font = new Font("Segoe UI", 7, FontStyle.Italic), ForeColor = Color.Gray };

            // The button's DialogResult closes the modal dialog when clicked, and AcceptButton
            // lets Enter do the same.
            var btnClose = new Button { Text = "Schliessen", DialogResult = DialogResult.OK, Location = new Point(370, 470), Size = new Size(100, 30) };

            this.AcceptButton = btnClose;
            this.Controls.AddRange(new Control[] { lblJobName, lblLocation, lblStartTime, lblEndTime, lblMaterials, dgvMaterials, lblTotalQty, lblTotalValue, lblNote, btnClose });
        }
    }
}
