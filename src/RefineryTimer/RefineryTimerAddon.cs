/*
 * Hosts a refinery job timer inside the overlay. Initialize reads the settings from the host,
 * loads the saved jobs and starts a timer manager over the shared job list. It then builds the
 * menu and starts a silent price refresh from the configured cache file. The timer's two events
 * raise on-screen notifications and save the jobs. The jobs and price forms are opened from the
 * menu and share the same job list and settings object. Prices, the cache path and jobs are
 * persisted through host settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using RefineryTimer.Data;
using RefineryTimer.Services;
using RefineryTimer.UI;
using SCOverlay.API;

namespace RefineryTimer
{
	[Addon]
	public class RefineryTimerAddon : IAddon
	{
		/// <summary>
		/// Set only by Initialize. Every public entry point returns early while it or _settings is
		/// null.
		/// </summary>
		private IAddonHost _host;
		private Settings _settings;
		private JobDataService _dataService;
		private TimerManager _timerManager;
		private MenuManager _menuManager;
		private JobsForm _jobsForm;
		/// <summary>
		/// This one list instance is handed to the timer manager and the jobs form, and it is what
		/// gets saved. Replacing it after Initialize would split those views.
		/// </summary>
		private List<RefineryJob> _jobs = new List<RefineryJob>();

		public string Name => "RefineryTimer";
		public string Author => "Gemini & SCOverlay";
		public string Version => "2.3.0";

		public void Initialize(IAddonHost host)
		{
			_host = host;
			// Each numeric or boolean setting that fails to parse falls back to its default. For
			// example, a stored monitor value of "abc" gives monitor 0.
			_settings = new Settings
			{
				NotificationMonitor = int.TryParse(host.GetSetting("RefineryTimer_NotificationMonitor", "0"), out var monitor) ? monitor : 0,
				NotificationPosition = host.GetSetting("RefineryTimer_NotificationPosition", "TopCenter"),
				PreNotificationMinutes = int.TryParse(host.GetSetting("RefineryTimer_PreNotificationMinutes", "5"), out var preMinutes) ? preMinutes : 5,
				NotificationDurationSeconds = int.TryParse(host.GetSetting("RefineryTimer_NotificationDurationSeconds", "10"), out var duration) ? duration : 10,
				PricesAreFromApi = bool.TryParse(host.GetSetting("RefineryTimer_PricesAreFromApi", "false"), out var fromApi) && fromApi,
				CitizenHaulerCachePath = host.GetSetting("RefineryTimer_CitizenHaulerCachePath", "")
			};

			// Malformed or unreadable price text is caught; a stored "null" deserializes to null and
			// is replaced by an empty dictionary instead.
			try
			{
				string pricesJson = host.GetSetting("RefineryTimer_MaterialPrices", "{}");
				_settings.MaterialPrices = JsonConvert.DeserializeObject<Dictionary<string, PriceInfo>>(pricesJson) ?? new Dictionary<string, PriceInfo>();
			}
			catch (JsonException)
			{
				_settings.MaterialPrices = new Dictionary<string, PriceInfo>();
				// The bad stored text is overwritten with an empty object, so the next start
				// parses cleanly.
				host.SetSetting("RefineryTimer_MaterialPrices", "{}");
			}

			_dataService = new JobDataService(host);
			_jobs = _dataService.LoadJobs();

			// The timer manager is given this context. Without a current UI context it gets a
			// plain SynchronizationContext instead.
			var syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
			_timerManager = new TimerManager(_jobs, _settings, syncContext);
			// Handlers are attached before Start so an event raised as soon as the timer starts is
			// not lost.
			_timerManager.JobReadyForNotification += OnJobReadyForNotification;
			_timerManager.JobFinished += OnJobFinished;
			_timerManager.Start();

			_menuManager = new MenuManager(host, _settings, this);

			// The returned task is discarded. With silent set to true, no message box appears at
			// startup.
			_ = UpdateMaterialPricesAsync(true);
		}

		/// <summary>
		/// Has no await in its body, so it runs to the end on the calling thread before the task is
		/// returned. When the cache file yields any prices, the whole price dictionary is replaced
		/// and saved, and the prices-from-API flag is set to true.
		/// </summary>
		public async Task UpdateMaterialPricesAsync(bool silent = false)
		{
			// A missing or empty cache path, or a file that does not exist, returns without any
			// message even when silent is false.
			if (_host == null || _settings == null || string.IsNullOrEmpty(_settings.CitizenHaulerCachePath) || !System.IO.File.Exists(_settings.CitizenHaulerCachePath))
			{
				return;
			}

			var priceService = new CitizenHaulerPriceService();
			var newPriceInfos = priceService.LoadPricesFromCache(_settings.CitizenHaulerCachePath);

			if (newPriceInfos != null && newPriceInfos.Any())
			{
				_settings.MaterialPrices = newPriceInfos;
				_settings.PricesAreFromApi = true;
				string pricesJson = JsonConvert.SerializeObject(_settings.MaterialPrices, Formatting.Indented);
				_host.SetSetting("RefineryTimer_MaterialPrices", pricesJson);
				_host.SetSetting("RefineryTimer_PricesAreFromApi", "true");
				if (!silent)
				{
					MessageBox.Show("Preise wurden erfolgreich von CitizenHauler übernommen!", "Erfolg", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			else if (!silent)
			{
				MessageBox.Show("CitizenHauler-Daten konnten nicht geladen werden.\nBitte Pfad prüfen oder CitizenHauler Addon konfigurieren und Preise dort aktualisieren.", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		public void ShowPriceSettingsForm()
		{
			if (_host == null || _settings == null) return;
			// Passes the price refresh as a callback so the dialog can trigger it.
			using (var form = new PriceSettingsForm(_host, _settings, UpdateMaterialPricesAsync))
			{
				form.ShowDialog();
				// Saved after the modal dialog closes, whatever its result, because the dialog may
				// have changed the path on the shared settings object.
				_host.SetSetting("RefineryTimer_CitizenHaulerCachePath", _settings.CitizenHaulerCachePath);
			}
		}

		public void ShowJobsForm()
		{
			if (_host == null || _settings == null) return;
			// Only one jobs window is kept. A closed, and therefore disposed, window is recreated
			// on the next call.
			if (_jobsForm == null || _jobsForm.IsDisposed)
			{
				_jobsForm = new JobsForm(_host, _jobs, _settings, updatedJobs =>
				{
					// Edits made in the window are saved through this callback.
					_dataService?.SaveJobs(updatedJobs);
				}, UpdateMaterialPricesAsync);
			}
			_jobsForm.Show();
			_jobsForm.Activate();
		}

		private void OnJobReadyForNotification(RefineryJob job)
		{
			if (_host == null || _settings == null) return;
			var screens = Screen.AllScreens;
			if (screens.Length == 0) return;
			int monitorIndex = _settings.NotificationMonitor;
			// An out-of-range stored index falls back to the first screen. For example, an index
			// of 2 with two screens uses screen 0.
			if (monitorIndex < 0 || monitorIndex >= screens.Length) monitorIndex = 0;
			var screen = screens[monitorIndex];

			TimeSpan remaining = job.TimeRemaining;
			// For example, 4 minutes 30 seconds remaining shows as 04:30.
			string remainingText = $"{remaining.Minutes:00}:{remaining.Seconds:00}";
			// The arguments match the placeholders of pre_timed: {0} is the name, {1} the
			// remaining time and {2} the location.
			string message = string.Format(_host.T("refinery.notification.pre_timed"), job.JobName, remainingText, job.Location);
			var notification = new NotificationForm();
			notification.ShowNotification(message, _settings.NotificationDurationSeconds, screen, _settings.NotificationPosition, true);
			// The shared job list is saved after each pre-notification.
			_dataService?.SaveJobs(_jobs);
		}

		private void OnJobFinished(RefineryJob job)
		{
			if (_host == null || _settings == null) return;
			// The notification is shown only for jobs with notifications enabled, but the save
			// below runs for every finished job.
			if (job.NotificationEnabled)
			{
				var screens = Screen.AllScreens;
				// When no screen is reported, the method returns before the save below.
				if (screens.Length == 0) return;
				int monitorIndex = _settings.NotificationMonitor;
				if (monitorIndex < 0 || monitorIndex >= screens.Length) monitorIndex = 0;
				var screen = screens[monitorIndex];

				string message = string.Format(_host.T("refinery.notification.readyToCollect"), job.JobName, job.Location);
				var notification = new NotificationForm();
				notification.ShowNotification(message, _settings.NotificationDurationSeconds, screen, _settings.NotificationPosition, false);
			}
			_dataService?.SaveJobs(_jobs);
		}

		public IEnumerable<AddonButton> GetMainMenuButtons()
		{
			// Before Initialize there is no menu manager, so no buttons are returned.
			return _menuManager?.GetMainMenuButtons() ?? Enumerable.Empty<AddonButton>();
		}

		public void OnOverlayVisibilityChanged(bool isVisible)
		{
			if (!isVisible)
			{
				// Menu state is reset only when the overlay is hidden.
				_menuManager?.ResetMenuState();
			}
		}

		public void Shutdown()
		{
			// The timer is stopped before it is disposed. The job list is not saved here.
			_timerManager?.Stop();
			_timerManager?.Dispose();
			_jobsForm?.Close();
		}

		/// <summary>
		/// Maps each key to an (English, German) pair. Format placeholders must match the arguments
		/// supplied by the string.Format calls above.
		/// </summary>
		public IDictionary<string, (string, string)> GetLocalizations() => new Dictionary<string, (string, string)>
		{
			["refinery.menu.root"] = ("Refinery Timer", "Raffinerie-Timer"),
			["refinery.menu.showTimers"] = ("Timer Overview", "Timer Übersicht"),
			["refinery.settings.position"] = ("Position", "Position"),
			["refinery.settings.preNotify"] = ("Notify Before", "Benachrichtigen vorh."),
			["refinery.settings.duration"] = ("Notify Duration", "Anzeigedauer"),
			["refinery.settings.monitor"] = ("Monitor", "Monitor"),
			["refinery.jobs.add"] = ("Add Job (+)", "Auftrag hinzu (+)"),
			["refinery.jobs.remove"] = ("Remove Selected (-)", "Auswahl entfer. (-)"),
			["refinery.jobs.confirmRemoveTitle"] = ("Confirm Removal", "Entfernen bestätigen"),
			["refinery.jobs.confirmRemoveBody"] = ("Are you sure you want to remove this job?", "Möchtest du diesen Auftrag wirklich entfernen?"),
			["refinery.jobs.finished"] = ("Finished", "Fertig"),
			["refinery.grid.jobName"] = ("Job / Material", "Auftrag / Material"),
			["refinery.grid.location"] = ("Location", "Ort"),
			["refinery.grid.timeRemaining"] = ("Time Remaining", "Verbleibende Zeit"),
			["refinery.grid.endTime"] = ("Finished At", "Fertig um"),
			["refinery.grid.notification"] = ("Notification", "Benachrichtigung"),
			["refinery.add.title"] = ("Add New Refinery Job", "Neuen Raffinerie-Auftrag hinzufügen"),
			["refinery.add.nameLabel"] = ("Job Name / Material:", "Auftragsname / Material:"),
			["refinery.add.locationLabel"] = ("Location (e.g., CRU-L1):", "Ort (z.B. CRU-L1):"),
			["refinery.add.durationLabel"] = ("Duration:", "Dauer:"),
			["refinery.add.enableNotification"] = ("Enable Notification", "Benachrichtigung aktivieren"),
			["refinery.add.addButton"] = ("Add Job", "Auftrag hinzufügen"),
			["refinery.add.errorTitle"] = ("Invalid Input", "Ungültige Eingabe"),
			["refinery.add.errorMissingInfo"] = ("Please enter a name and location for the job.", "Bitte gib einen Namen und einen Ort für den Auftrag ein."),
			["refinery.add.errorInvalidDuration"] = ("Please enter a duration greater than zero.", "Bitte gib eine Dauer größer als Null ein."),
			["refinery.notification.pre"] = ("Refinery job '{0}' at {1} will be finished soon!", "Raffinerie-Auftrag '{0}' bei {1} ist bald fertig!"),
			["refinery.notification.pre_timed"] = ("Refinery job '{0}' will be ready in {1} at {2}!", "Raffinerie-Auftrag '{0}' ist in {1} bei {2} abholbereit!"),
			["refinery.notification.readyToCollect"] = ("Refinery job '{0}' at {1} is ready for collection!", "Raffinerie-Auftrag '{0}' bei {1} ist jetzt abholbereit!"),
			["generic.cancel"] = ("Cancel", "Abbrechen"),
			["refinery.details.title"] = ("Job Details", "Auftragsdetails"),
			["refinery.details.materials"] = ("Materials in this Job:", "Materialien in diesem Auftrag:"),
			["refinery.grid.material"] = ("Material", "Material"),
			["refinery.grid.quantity"] = ("Quantity (cSCU)", "Menge (cSCU)"),
			["refinery.add.materialsLabel"] = ("Select Materials & Quantity (cSCU):", "Materialien & Menge (cSCU) auswählen:"),
			["refinery.details.totalQuantity"] = ("Total Quantity: {0:F2} cSCU ({1:F2} SCU)", "Gesamtmenge: {0:F2} cSCU ({1:F2} SCU)"),
			["refinery.details.pricesFromUex"] = ("Average selling price based on CitizenHauler data.", "Durchschnittlicher Verkaufspreis basierend auf CitizenHauler-Daten."),
			["refinery.details.pricesManual"] = ("For price calculation, set up CitizenHauler addon or enter prices manually.", "Für Preisberechnung CitizenHauler Addon einrichten oder Preise manuell eintragen.")
		};

		/// <summary>
		/// Draws nothing. Output appears through forms and notifications.
		/// </summary>
		public void Draw(System.Drawing.Graphics g, System.Drawing.Rectangle bounds)
		{
		}

		/// <summary>
		/// Offers no host settings controls. Settings are reached through the menu and the forms.
		/// </summary>
		public IEnumerable<AddonControl> GetSettingsControls() => Enumerable.Empty<AddonControl>();
	}
}
