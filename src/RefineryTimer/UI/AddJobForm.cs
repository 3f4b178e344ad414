/*
 * Builds a fixed-size modal dialog for entering a new refinery job: name, location, hours and
 * minutes, a notification checkbox and a grid of materials with quantities. The constructor
 * creates the grid, adds its columns and then fills one row per material, in that order, before
 * placing the controls. Clicking Add validates the input. On success it sets NewJob from the
 * fields and the checked material rows with a positive quantity, and the caller reads NewJob after
 * an OK result. NewJob stays null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RefineryTimer.Data;
using SCOverlay.API;

namespace RefineryTimer.UI
{
	public class AddJobForm : Form
	{
		private readonly TextBox _nameTextBox;
		private readonly TextBox _locationTextBox;
		private readonly NumericUpDown _hoursNumeric;
		private readonly NumericUpDown _minutesNumeric;
		private readonly CheckBox _notifyCheckBox;
		private readonly DataGridView _materialsGrid;
		private readonly IAddonHost _host;

		/// <summary>
		/// Null unless Add passed validation.
		/// </summary>
		public RefineryJob NewJob { get; private set; }

		public AddJobForm(IAddonHost host)
		{
			_host = host;
			Text = _host.T("refinery.add.title");
			Size = new Size(450, 650);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			BackColor = Color.FromArgb(45, 45, 48);
			ForeColor = Color.Gainsboro;
			StartPosition = FormStartPosition.CenterParent;
			// Keeps the dialog above the overlay windows.
			TopMost = true;

			var nameLabel = new Label { Text = _host.T("refinery.add.nameLabel"), Location = new Point(15, 20), AutoSize = true };
			_nameTextBox = new TextBox { Location = new Point(15, 40), Width = 400 };

			var locationLabel = new Label { Text = _host.T("refinery.add.locationLabel"), Location = new Point(15, 80), AutoSize = true };
			_locationTextBox = new TextBox { Location = new Point(15, 100), Width = 400 };

			var durationLabel = new Label { Text = _host.T("refinery.add.durationLabel"), Location = new Point(15, 140), AutoSize = true };
			// The hours range is 0 to 999 and the minutes range is 0 to 59, so a duration can
			// reach 999 h 59 min.
			_hoursNumeric = new NumericUpDown { Location = new Point(15, 160), Width = 60, Maximum = 999 };
			var hoursLabel = new Label { Text = "h", Location = new Point(80, 162), AutoSize = true };
			_minutesNumeric = new NumericUpDown { Location = new Point(110, 160), Width = 60, Maximum = 59 };
			var minutesLabel = new Label { Text = "min", Location = new Point(175, 162), AutoSize = true };

			var materialsLabel = new Label { Text = _host.T("refinery.add.materialsLabel"), Location = new Point(15, 200), AutoSize = true };
			_materialsGrid = new DataGridView
			{
				Location = new Point(15, 220),
				Size = new Size(400, 300),
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				BackgroundColor = Color.FromArgb(55, 55, 58),
				GridColor = Color.FromArgb(60, 60, 60),
				EnableHeadersVisualStyles = false
			};
			// Columns must exist before PopulateMaterials adds rows by position.
			SetupMaterialsGrid();
			PopulateMaterials();

			_notifyCheckBox = new CheckBox { Text = _host.T("refinery.add.enableNotification"), Location = new Point(15, 540), Checked = true, AutoSize = true };

			var addButton = new Button { Text = _host.T("refinery.add.addButton"), DialogResult = DialogResult.OK, Location = new Point(330, 570) };
			var cancelButton = new Button { Text = _host.T("generic.cancel"), DialogResult = DialogResult.Cancel, Location = new Point(240, 570) };

			Controls.AddRange(new Control[] { nameLabel, _nameTextBox, locationLabel, _locationTextBox, durationLabel, _hoursNumeric, hoursLabel, _minutesNumeric, minutesLabel, materialsLabel, _materialsGrid, _notifyCheckBox, addButton, cancelButton });
			AcceptButton = addButton;
			CancelButton = cancelButton;

			addButton.Click += OnAddButtonClick;
			_materialsGrid.CellValidating += MaterialsGrid_CellValidating;
		}

		private void MaterialsGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			// Only the Quantity column is checked. The checkbox and material name cells pass
			// through.
			if (_materialsGrid.Columns[e.ColumnIndex].Name == "Quantity")
			{
				// Parsed with the current culture, the same way GetSelectedMaterials parses it.
				if (!double.TryParse(e.FormattedValue.ToString(), out _))
				{
					// Cancel keeps focus in the cell until a number is entered.
					e.Cancel = true;
					MessageBox.Show("Bitte geben Sie eine gültige Zahl für die Menge ein.", "Ungültige Eingabe", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void SetupMaterialsGrid()
		{
			var selectedColumn = new DataGridViewCheckBoxColumn
			{
				Name = "Selected",
				HeaderText = "",
				Width = 30
			};
			var materialColumn = new DataGridViewTextBoxColumn
			{
				Name = "MaterialName",
				HeaderText = _host.T("refinery.grid.material"),
				ReadOnly = true,
				AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
			};
			var quantityColumn = new DataGridViewTextBoxColumn
			{
				Name = "Quantity",
				HeaderText = _host.T("refinery.grid.quantity"),
				Width = 120
			};
			_materialsGrid.Columns.AddRange(new DataGridViewColumn[] { selectedColumn, materialColumn, quantityColumn });

			_materialsGrid.DefaultCellStyle.BackColor = Color.FromArgb(55, 55, 58);
			_materialsGrid.DefaultCellStyle.ForeColor = Color.Gainsboro;
			_materialsGrid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(0, 122, 204);
			_materialsGrid.DefaultCellStyle.SelectionForeColor = Color.White;
			_materialsGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(65, 65, 68);
			_materialsGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.Gainsboro;
		}

		private void PopulateMaterials()
		{
			var materials = new List<string>
			{
				"Agricium", "Aluminum", "Aphorite", "Beryl", "Bexalite", "Borase", "Copper", "Corundum",
				"Construction Materials", "Diamond", "Dolivine", "Gold", "Hadanite", "Hephaestanite", "Iron",
				"Laranite", "Pressurized Ice", "Quantainium", "Quartz", "Recycled Material Composite", "Riccite",
				"Silicon", "Stileron", "Taranite", "Tin", "Tungsten", "Titanium"
			};
			foreach (var material in materials.OrderBy(m => m))
			{
				// Cell values follow the column order: unchecked, material name, quantity "0".
				_materialsGrid.Rows.Add(false, material, "0");
			}
		}

		private void OnAddButtonClick(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(_nameTextBox.Text) || string.IsNullOrWhiteSpace(_locationTextBox.Text))
			{
				MessageBox.Show(_host.T("refinery.add.errorMissingInfo"), _host.T("refinery.add.errorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// The Add button carries DialogResult.OK, so clearing it keeps the dialog open
				// after the warning.
				DialogResult = DialogResult.None;
				return;
			}

			// For example, 1 h and 30 min gives 90 minutes. 0 h and 0 min gives zero, which the
			// next check rejects.
			TimeSpan duration = TimeSpan.FromHours((double)_hoursNumeric.Value) + TimeSpan.FromMinutes((double)_minutesNumeric.Value);
			if (duration <= TimeSpan.Zero)
			{
				MessageBox.Show(_host.T("refinery.add.errorInvalidDuration"), _host.T("refinery.add.errorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				DialogResult = DialogResult.None;
				return;
			}

			NewJob = new RefineryJob
			{
				JobName = _nameTextBox.Text,
				Location = _locationTextBox.Text,
				StartTime = DateTime.UtcNow,
				EndTime = DateTime.UtcNow.Add(duration),
				NotificationEnabled = _notifyCheckBox.Checked,
				Materials = GetSelectedMaterials()
			};
		}

		private List<MaterialItem> GetSelectedMaterials()
		{
			var selected = new List<MaterialItem>();
			foreach (DataGridViewRow row in _materialsGrid.Rows)
			{
				// A cell that was never set holds null, which Convert.ToBoolean treats as false.
				if (Convert.ToBoolean(row.Cells["Selected"].Value))
				{
					string name = row.Cells["MaterialName"].Value.ToString();
					// Text that fails to parse leaves quantity at 0, so the row is dropped by the
					// next check.
					double.TryParse(row.Cells["Quantity"].Value?.ToString() ?? "0", out double quantity);
					// A checked row with quantity 0 is left out. For example, checked Gold with 40
					// is kept, and checked Iron with 0 is not.
					if (quantity > 0)
					{
						selected.Add(new MaterialItem { Name = name, QuantityCscu = quantity });
					}
				}
			}
			return selected;
		}
	}
}
