using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using RefineryTimer.Data;
using SCOverlay.API;

namespace RefineryTimer.UI
{
	/// <summary>
	/// Modal dialog for the price table: loads prices from the CitizenHauler cache or takes them by
	/// hand. The cache path is left in the settings when the dialog closes; the caller saves it.
	/// </summary>
	public class PriceSettingsForm : Form
	{
		private readonly IAddonHost _host;
		private readonly Settings _settings;
		private readonly Func<bool, Task> _updatePricesDelegate;
		private readonly TextBox _pathTextBox;
		private readonly DataGridView _pricesGrid;

		public PriceSettingsForm(IAddonHost host, Settings settings, Func<bool, Task> updatePricesDelegate)
		{
			_host = host;
			_settings = settings;
			_updatePricesDelegate = updatePricesDelegate;
			Text = "Materialpreise bearbeiten";
			Size = new Size(450, 600);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			BackColor = Color.FromArgb(45, 45, 48);
			ForeColor = Color.Gainsboro;
			StartPosition = FormStartPosition.CenterParent;
			TopMost = true;

			var pathLabel = new Label { Text = "CitizenHauler-Cache-Datei:", Location = new Point(15, 20), AutoSize = true };
			_pathTextBox = new TextBox { Text = _settings.CitizenHaulerCachePath, Location = new Point(15, 40), Width = 400 };
			var loadButton = new Button { Text = "Preise aus CitizenHauler laden", Location = new Point(15, 70), Width = 250 };

			var pricesLabel = new Label { Text = "Durchschnittspreis je SCU (aUEC):", Location = new Point(15, 110), AutoSize = true };
			_pricesGrid = new DataGridView
			{
				Location = new Point(15, 130),
				Size = new Size(400, 370),
				AllowUserToAddRows = true,
				RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
				BackgroundColor = Color.FromArgb(55, 55, 58),
				GridColor = Color.FromArgb(60, 60, 60),
				EnableHeadersVisualStyles = false
			};
			_pricesGrid.Columns.Add("MaterialName", _host.T("refinery.grid.material"));
			_pricesGrid.Columns.Add("AveragePrice", "aUEC / SCU");
			_pricesGrid.DefaultCellStyle.BackColor = Color.FromArgb(55, 55, 58);
			_pricesGrid.DefaultCellStyle.ForeColor = Color.Gainsboro;
			_pricesGrid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(0, 122, 204);
			_pricesGrid.DefaultCellStyle.SelectionForeColor = Color.White;
			_pricesGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(65, 65, 68);
			_pricesGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Gainsboro;
			PopulatePrices();

			var saveButton = new Button { Text = "Speichern", DialogResult = DialogResult.OK, Location = new Point(330, 520) };
			var cancelButton = new Button { Text = _host.T("generic.cancel"), DialogResult = DialogResult.Cancel, Location = new Point(240, 520) };

			Controls.AddRange(new Control[] { pathLabel, _pathTextBox, loadButton, pricesLabel, _pricesGrid, saveButton, cancelButton });
			CancelButton = cancelButton;

			loadButton.Click += OnLoadButtonClick;
			saveButton.Click += OnSaveButtonClick;
			_pricesGrid.CellValidating += PricesGrid_CellValidating;
			FormClosing += (s, e) => _settings.CitizenHaulerCachePath = _pathTextBox.Text;
		}

		private void PricesGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			// Rejects price text that does not parse as a double; the empty row for new entries is
			// left alone.
			if (_pricesGrid.Columns[e.ColumnIndex].Name == "AveragePrice" && !_pricesGrid.Rows[e.RowIndex].IsNewRow)
			{
				if (!double.TryParse(e.FormattedValue.ToString(), out _))
				{
					e.Cancel = true;
					MessageBox.Show("Bitte geben Sie eine gültige Zahl für den Preis ein.", "Ungültige Eingabe", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void PopulatePrices()
		{
			_pricesGrid.Rows.Clear();
			foreach (var price in _settings.MaterialPrices)
			{
				_pricesGrid.Rows.Add(price.Key, price.Value.AveragePrice.ToString("F2"));
			}
		}

		/// <summary>
		/// The add-on loads, stores and reports the prices from the path shown; the grid then shows
		/// whatever prices the settings hold.
		/// </summary>
		private async void OnLoadButtonClick(object sender, EventArgs e)
		{
			_settings.CitizenHaulerCachePath = _pathTextBox.Text;
			await _updatePricesDelegate(false);
			PopulatePrices();
		}

		/// <summary>
		/// Named rows replace the price table, which is stored as UpdateMaterialPricesAsync stores
		/// it, marked as entered by hand.
		/// </summary>
		private void OnSaveButtonClick(object sender, EventArgs e)
		{
			var prices = new Dictionary<string, PriceInfo>();
			foreach (DataGridViewRow row in _pricesGrid.Rows)
			{
				string name = row.Cells["MaterialName"].Value?.ToString();
				if (row.IsNewRow || string.IsNullOrWhiteSpace(name)) continue;
				double.TryParse(row.Cells["AveragePrice"].Value?.ToString() ?? "0", out double price);
				prices[name] = new PriceInfo { AveragePrice = price };
			}
			_settings.MaterialPrices = prices;
			_settings.PricesAreFromApi = false;
			_host.SetSetting("RefineryTimer_MaterialPrices", JsonConvert.SerializeObject(prices, Formatting.Indented));
			_host.SetSetting("RefineryTimer_PricesAreFromApi", "false");
		}
	}
}
