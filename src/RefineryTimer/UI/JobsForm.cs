/*
 * Shows the caller's list of refinery jobs in a grid, either the active or the archived ones
 * depending on a checkbox, and lets the user add, archive, permanently delete and open jobs. The
 * form keeps the list reference it is given and changes it in place, then passes that same list to
 * the onJobsUpdated callback after each change. Each row's Tag holds its job, and the timer tick,
 * removal and double-click use it to find the job behind a row. FullGridRefresh rebuilds all rows,
 * while a one-second timer only rewrites the remaining-time cells.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using RefineryTimer.Data;
using System.Reflection;
using SCOverlay.API;

namespace RefineryTimer.UI
{
    public class JobsForm : Form
    {
        private readonly IAddonHost _host;
        private readonly List<RefineryJob> _jobs;
        private readonly Settings _settings;
        private readonly Action<List<RefineryJob>> _onJobsUpdated;
        private readonly DataGridView _dataGridView;
        private readonly System.Windows.Forms.Timer _refreshTimer;
        private readonly CheckBox _archiveCheckBox;
        private readonly Button _removeButton;
        /// <summary>
        /// Awaited before a details dialog opens; this form only ever passes true to it.
        /// </summary>
        private readonly Func<bool, Task> _updatePricesDelegate;
        /// <summary>
        /// Any column name that FullGridRefresh does not match sorts by end time.
        /// </summary>
        private string _sortColumn = "EndTime";
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;

        public JobsForm(IAddonHost host, List<RefineryJob> jobs, Settings settings, Action<List<RefineryJob>> onJobsUpdated, Func<bool, Task> updatePricesDelegate)
        {
            _host = host;
            _jobs = jobs;
            _settings = settings;
            _onJobsUpdated = onJobsUpdated;
            _updatePricesDelegate = updatePricesDelegate;

            this.Text = _host.T("refinery.menu.root");
            this.Size = new Size(800, 400);
            this.BackColor = Color.FromArgb(35, 35, 38);
            this.ForeColor = Color.Gainsboro;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(600, 300);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;

            _dataGridView = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.FromArgb(45, 45, 48),
                BorderStyle = BorderStyle.None,
                GridColor = Color.FromArgb(60, 60, 60),
                RowHeadersVisible = false
            };
            // DoubleBuffered is protected on DataGridView, so it is set through reflection to cut
            // flicker when cells are rewritten every second.
            typeof(DataGridView).InvokeMember("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, _dataGridView, new object[] { true });
            SetupGridColumns();

            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 50, Padding = new Padding(10) };
            var addButton = new Button { Text = _host.T("refinery.jobs.add"), Dock = DockStyle.Left, Width = 150 };
            _removeButton = new Button { Text = "Archivieren (-)", Dock = DockStyle.Left, Width = 180, Margin = new Padding(10, 0, 0, 0) };
            _archiveCheckBox = new CheckBox { Text = "Archiv anzeigen", Dock = DockStyle.Right, Width = 150, Padding = new Padding(0, 5, 0, 0) };

            // Docking is laid out in reverse order of addition, so adding the remove button first
            // places it to the right of the add button.
            buttonPanel.Controls.Add(_removeButton);
            buttonPanel.Controls.Add(addButton);
            buttonPanel.Controls.Add(_archiveCheckBox);
            // The grid is added before the bottom panel, so the panel docks first and the grid
            // fills only the remaining space.
            this.Controls.Add(_dataGridView);
            this.Controls.Add(buttonPanel);

            addButton.Click += OnAddJobClick;
            _removeButton.Click += OnRemoveOrArchiveJobClick;
            _dataGridView.CellDoubleClick += OnGridCellDoubleClick;
            _dataGridView.ColumnHeaderMouseClick += OnGridColumnHeaderMouseClick;
            _archiveCheckBox.CheckedChanged += (s, e) => UpdateRemoveButtonTextAndRefresh();
            this.Load += (s, e) => FullGridRefresh();

            // Ticks on the UI thread and only updates the time text; the timer is disposed when
            // the form closes.
            _refreshTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            _refreshTimer.Tick += (s, e) => UpdateGridTimers();
            _refreshTimer.Start();
            this.FormClosed += (s, e) => _refreshTimer.Dispose();
        }

        private void SetupGridColumns()
        {
            _dataGridView.Columns.Add("JobName", _host.T("refinery.grid.jobName"));
            _dataGridView.Columns.Add("Location", _host.T("refinery.grid.location"));
            _dataGridView.Columns.Add("TimeRemaining", _host.T("refinery.grid.timeRemaining"));
            _dataGridView.Columns.Add("EndTime", _host.T("refinery.grid.endTime"));
            _dataGridView.Columns.Add("Notification", _host.T("refinery.grid.notification"));

            _dataGridView.DefaultCellStyle.BackColor = Color.FromArgb(55, 55, 58);
            _dataGridView.DefaultCellStyle.ForeColor = Color.Gainsboro;
            _dataGridView.DefaultCellStyle.SelectionBackColor = Color.FromArgb(0, 122, 204);
            _dataGridView.DefaultCellStyle.SelectionForeColor = Color.White;
            _dataGridView.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(65, 65, 68);
            _dataGridView.ColumnHeadersDefaultCellStyle.ForeColor = Color.Gainsboro;
            _dataGridView.EnableHeadersVisualStyles = false;
        }

        /// <summary>
        /// Rewrites only the remaining-time cell of each existing row, without re-sorting or
        /// re-filtering. Hours come from TotalHours cast to int, so 27 hours 5 minutes 9 seconds
        /// shows as 27:05:09 instead of wrapping at a day. The colour check sets the grey text only
        /// once, when the job is first seen as finished.
        /// </summary>
        private void UpdateGridTimers()
        {
            foreach (DataGridViewRow row in _dataGridView.Rows)
            {
                var job = row.Tag as RefineryJob;
                if (job != null)
                {
                    TimeSpan remaining = job.TimeRemaining;
                    string timeText = job.IsFinished ? _host.T("refinery.jobs.finished") : $"{(int)remaining.TotalHours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}";
                    row.Cells["TimeRemaining"].Value = timeText;
                    if (job.IsFinished && row.DefaultCellStyle.ForeColor != Color.Gray)
                    {
                        row.DefaultCellStyle.ForeColor = Color.Gray;
                    }
                }
            }
        }

        /// <summary>
        /// Switches the button label between the archive and delete modes, then rebuilds the rows
        /// to show the other part of the list.
        /// </summary>
        private void UpdateRemoveButtonTextAndRefresh()
        {
            _removeButton.Text = _archiveCheckBox.Checked ? "Permanent löschen (-)" : "Archivieren (-)";
            FullGridRefresh();
        }

        /// <summary>
        /// Clicking the current sort column flips the direction, and clicking another column resets
        /// it to ascending. Clicking Notification stores that name, which FullGridRefresh sorts by
        /// end time.
        /// </summary>
        private void OnGridColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            string sortColumn = _dataGridView.Columns[e.ColumnIndex].Name;
            if (_sortColumn == sortColumn)
            {
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                _sortColumn = sortColumn;
                _sortDirection = ListSortDirection.Ascending;
            }
            FullGridRefresh();
        }

        /// <summary>
        /// Clearing the rows also drops the current selection. Only jobs whose IsArchived matches
        /// the checkbox are shown, ordered by the chosen column and direction.
        /// </summary>
        private void FullGridRefresh()
        {
            _dataGridView.Rows.Clear();
            bool showArchived = _archiveCheckBox.Checked;

            var filteredJobs = _jobs.Where(j => j.IsArchived == showArchived);

            IEnumerable<RefineryJob> sortedJobs;
            switch (_sortColumn)
            {
                case "JobName":
                    sortedJobs = _sortDirection == ListSortDirection.Ascending ? filteredJobs.OrderBy(j => j.JobName) : filteredJobs.OrderByDescending(j => j.JobName);
                    break;
                case "Location":
                    sortedJobs = _sortDirection == ListSortDirection.Ascending ? filteredJobs.OrderBy(j => j.Location) : filteredJobs.OrderByDescending(j => j.Location);
                    break;
                case "TimeRemaining":
                    sortedJobs = _sortDirection == ListSortDirection.Ascending ? filteredJobs.OrderBy(j => j.TimeRemaining) : filteredJobs.OrderByDescending(j => j.TimeRemaining);
                    break;
                case "EndTime":
                default:
                    sortedJobs = _sortDirection == ListSortDirection.Ascending ? filteredJobs.OrderBy(j => j.EndTime) : filteredJobs.OrderByDescending(j => j.EndTime);
                    break;
            }

            foreach (var job in sortedJobs)
            {
                TimeSpan remaining = job.TimeRemaining;
                string timeText = job.IsFinished ? _host.T("refinery.jobs.finished") : $"{(int)remaining.TotalHours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}";

                // The notification column shows a check or a cross depending on
                // NotificationEnabled.
                var rowIndex = _dataGridView.Rows.Add(job.JobName, job.Location, timeText, job.EndTime.ToLocalTime().ToString("g"), job.NotificationEnabled ? "✓" : "✗");
                _dataGridView.Rows[rowIndex].Tag = job;
                if (job.IsFinished) _dataGridView.Rows[rowIndex].DefaultCellStyle.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// The new job is added only when the dialog returns OK and NewJob is not null; the
        /// callback and the refresh follow.
        /// </summary>
        private void OnAddJobClick(object sender, EventArgs e)
        {
            using (var form = new AddJobForm(_host))
            {
                if (form.ShowDialog(this) == DialogResult.OK && form.NewJob != null)
                {
                    _jobs.Add(form.NewJob);
                    _onJobsUpdated(_jobs);
                    FullGridRefresh();
                }
            }
        }

        /// <summary>
        /// Acts on the single selected row. In the archive view it removes the job after a Yes
        /// confirmation. Otherwise it sets IsArchived, which moves the job out of the active view
        /// on the next refresh. The callback and the refresh run in both cases, even when deletion
        /// is declined.
        /// </summary>
        private void OnRemoveOrArchiveJobClick(object sender, EventArgs e)
        {
            if (_dataGridView.SelectedRows.Count == 0) return;

            var selectedJob = _dataGridView.SelectedRows[0].Tag as RefineryJob;
            if (selectedJob == null) return;

            if (_archiveCheckBox.Checked) // We are in the archive view, so we permanently delete.
            {
                DialogResult confirmResult = MessageBox.Show("Möchten Sie diesen Auftrag permanent löschen? Dies kann nicht rückgängig gemacht werden.", "Permanent löschen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (confirmResult == DialogResult.Yes)
                {
                    _jobs.Remove(selectedJob);
                }
            }
            else // We are in the main view, so we archive.
            {
                selectedJob.IsArchived = true;
            }
            _onJobsUpdated(_jobs);
            FullGridRefresh();
        }

        /// <summary>
        /// Header double-clicks arrive with RowIndex -1 and are ignored. The price update is
        /// awaited before the details dialog is built, because that dialog reads the settings
        /// prices in its constructor.
        /// </summary>
        private async void OnGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0) return;
            var selectedJob = _dataGridView.Rows[e.RowIndex].Tag as RefineryJob;
            if (selectedJob != null)
            {
                await _updatePricesDelegate(true);
                using (var detailsForm = new JobDetailsForm(_host, selectedJob, _settings))
                {
                    detailsForm.ShowDialog(this);
                }
            }
        }
    }
}
