/*
 * Drives a three-level addon menu (root, main and settings) as a small state machine whose current
 * level decides which buttons GetMainMenuButtons yields. Entering main or settings calls
 * TakeMenuControl with GoBack as the back handler. GoBack steps from settings to main, or from
 * main to root, where it releases menu control. The settings buttons cycle values through fixed
 * lists, write each new value into the shared Settings object, persist it as a string with
 * SetSetting, and then take menu control again with GoBack.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RefineryTimer.Data;
using SCOverlay.API;

namespace RefineryTimer.UI
{
    public class MenuManager
    {
        private readonly IAddonHost _host;
        private readonly Settings _settings;
        private readonly RefineryTimerAddon _addonInstance;

        public MenuManager(IAddonHost host, Settings settings, RefineryTimerAddon addonInstance)
        {
            _host = host;
            _settings = settings;
            _addonInstance = addonInstance;
        }

        private enum MenuState { Root, Main, Settings }
        private MenuState _currentMenuState = MenuState.Root;

        /// <summary>
        /// Makes the next enumeration yield only the root button; it does not release menu control.
        /// </summary>
        public void ResetMenuState() => _currentMenuState = MenuState.Root;

        /// <summary>
        /// Because this is an iterator, the state is read when the caller enumerates the buttons,
        /// not when the method is called. Labels are passed as functions, so their text reflects
        /// the settings at the moment each function runs.
        /// </summary>
        public IEnumerable<AddonButton> GetMainMenuButtons()
        {
            switch (_currentMenuState)
            {
                case MenuState.Root:
                    yield return new AddonButton("RefineryTimerRoot", () => _host.T("refinery.menu.root"), () => {
                        _currentMenuState = MenuState.Main;
                        _host.TakeMenuControl(this._addonInstance, GoBack);
                    });
                    break;
                case MenuState.Main:
                    yield return new AddonButton("RefineryTimerOpen", () => _host.T("refinery.menu.showTimers"), _addonInstance.ShowJobsForm);
                    yield return new AddonButton("RefineryTimerSettings", () => _host.T("page.settings"), () => {
                        _currentMenuState = MenuState.Settings;
                        _host.TakeMenuControl(this._addonInstance, GoBack);
                    });
                    break;
                case MenuState.Settings:
                    yield return new AddonButton("RefineryTimerCycleMonitor", GetHudMonitorButtonText, CycleHudMonitor);
                    yield return new AddonButton("RefineryTimerCyclePosition", () => $"{_host.T("refinery.settings.position")}: {_settings.NotificationPosition}", CycleHudPosition);
                    yield return new AddonButton("RefineryTimerCyclePreNotify", () => $"{_host.T("refinery.settings.preNotify")}: {_settings.PreNotificationMinutes} min", CyclePreNotifyTime);
                    yield return new AddonButton("RefineryTimerCycleDuration", () => $"{_host.T("refinery.settings.duration")}: {_settings.NotificationDurationSeconds}s", CycleNotifyDuration);
                    yield return new AddonButton("RefineryTimerPriceSettings", () => "Materialpreise bearbeiten", _addonInstance.ShowPriceSettingsForm);
                    break;
            }
        }

        /// <summary>
        /// From settings it goes back to main and takes control again with itself as the back
        /// handler; from any other level it resets to root and releases control.
        /// </summary>
        private void GoBack()
        {
            if (_currentMenuState == MenuState.Settings)
            {
                _currentMenuState = MenuState.Main;
                _host.TakeMenuControl(this._addonInstance, GoBack);
            }
            else
            {
                _currentMenuState = MenuState.Root;
                _host.ReleaseMenuControl();
            }
        }

        /// <summary>
        /// A stored index that is out of range is shown as the first screen but is not corrected.
        /// For example, index 1 of three screens shows "(2/3)".
        /// </summary>
        private string GetHudMonitorButtonText()
        {
            var screens = Screen.AllScreens;
            if (screens.Length == 0) return "Monitor: N/A";

            int index = _settings.NotificationMonitor;
            if (index < 0 || index >= screens.Length) index = 0;

            var screen = screens[index];
            var deviceName = MonitorInfoHelper.GetMonitorFriendlyName(screen);
            if (screen.Primary) deviceName += " (Primary)";
            return $"{_host.T("refinery.settings.monitor")}: {deviceName} ({index + 1}/{screens.Length})";
        }

        /// <summary>
        /// Wraps at the screen count: with two screens, 0 goes to 1 and 1 goes to 0, and a stale
        /// index of 5 becomes 0.
        /// </summary>
        private void CycleHudMonitor()
        {
            int screenCount = Screen.AllScreens.Length;
            if (screenCount == 0) return;
            _settings.NotificationMonitor = (_settings.NotificationMonitor + 1) % screenCount;
            _host.SetSetting("RefineryTimer_NotificationMonitor", _settings.NotificationMonitor.ToString());
            _host.TakeMenuControl(this._addonInstance, GoBack);
        }

        /// <summary>
        /// An unknown or null position makes IndexOf return -1, so the next index is 0 and the
        /// position becomes TopCenter; TopRight also wraps to TopCenter.
        /// </summary>
        private void CycleHudPosition()
        {
            string[] positions = { "TopCenter", "TopLeft", "TopRight" };
            int currentIndex = Array.IndexOf(positions, _settings.NotificationPosition);
            int nextIndex = (currentIndex + 1) % positions.Length;
            _settings.NotificationPosition = positions[nextIndex];
            _host.SetSetting("RefineryTimer_NotificationPosition", _settings.NotificationPosition);
            _host.TakeMenuControl(this._addonInstance, GoBack);
        }

        /// <summary>
        /// Steps through the list and wraps from 30 back to 0; a value not in the list, such as 7,
        /// also restarts at 0.
        /// </summary>
        private void CyclePreNotifyTime()
        {
            int[] times = { 0, 1, 5, 10, 15, 30 };
            int currentIndex = Array.IndexOf(times, _settings.PreNotificationMinutes);
            int nextIndex = (currentIndex + 1) % times.Length;
            _settings.PreNotificationMinutes = times[nextIndex];
            _host.SetSetting("RefineryTimer_PreNotificationMinutes", _settings.PreNotificationMinutes.ToString());
            _host.TakeMenuControl(this._addonInstance, GoBack);
        }

        /// <summary>
        /// Cycles the same way: 60 wraps to 5, and any value not in the list also becomes 5.
        /// </summary>
        private void CycleNotifyDuration()
        {
            int[] durations = { 5, 10, 15, 30, 60 };
            int currentIndex = Array.IndexOf(durations, _settings.NotificationDurationSeconds);
            _settings.NotificationDurationSeconds = durations[(currentIndex + 1) % durations.Length];
            _host.SetSetting("RefineryTimer_NotificationDurationSeconds", _settings.NotificationDurationSeconds.ToString());
            _host.TakeMenuControl(this._addonInstance, GoBack);
        }
    }
}
