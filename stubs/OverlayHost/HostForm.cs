// Plain stand-in for the overlay host program, which can't be had here: it loads the add-ons of
// RefineryTimer.dll, keeps their settings in a JSON file and shows their menu buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using SCOverlay.API;

namespace OverlayHost
{
    /// <summary>
    /// The host's window and its IAddonHost. Minimizing it hides the overlay and shows the main
    /// menu again; restoring it shows the overlay; closing it shuts the add-ons down.
    /// </summary>
    public class HostForm : Form, IAddonHost
    {
        private readonly string _settingsPath;
        private readonly Dictionary<string, string> _settings;
        private readonly Dictionary<string, (string, string)> _hostLocalizations = new Dictionary<string, (string, string)>
        {
            ["page.settings"] = ("Settings", "Einstellungen"),
            ["page.back"] = ("Back", "Zurück")
        };
        private readonly FlowLayoutPanel _menuPanel;
        private IAddon _menuOwner;
        private Action _goBack;
        private FormWindowState _lastWindowState = FormWindowState.Normal;

        public List<IAddon> Addons { get; } = new List<IAddon>();

        public HostForm(string settingsPath)
        {
            _settingsPath = settingsPath;
            _settings = File.Exists(settingsPath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(settingsPath)) : new Dictionary<string, string>();

            Text = "Overlay Host";
            Size = new Size(320, 420);
            BackColor = Color.FromArgb(35, 35, 38);
            ForeColor = Color.Gainsboro;
            _menuPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10), AutoScroll = true };
            Controls.Add(_menuPanel);

            Load += (s, e) => LoadAddons();
            Resize += OnResize;
            FormClosed += (s, e) => Addons.ForEach(addon => addon.Shutdown());
        }

        /// <summary>
        /// Creates each type marked [Addon] in RefineryTimer.dll and initializes it on this thread.
        /// </summary>
        public void LoadAddons()
        {
            foreach (var type in Assembly.Load("RefineryTimer").GetTypes().Where(t => t.IsDefined(typeof(AddonAttribute), false)))
            {
                var addon = (IAddon)Activator.CreateInstance(type);
                Addons.Add(addon);
                addon.Initialize(this);
            }
            ShowMenu();
        }

        public string GetSetting(string key, string defaultValue) => _settings.TryGetValue(key, out var value) ? value : defaultValue;

        public void SetSetting(string key, string value)
        {
            _settings[key] = value;
            File.WriteAllText(_settingsPath, JsonConvert.SerializeObject(_settings, Formatting.Indented));
        }

        public string T(string key)
        {
            bool german = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
            foreach (var localizations in Addons.Select(addon => addon.GetLocalizations()).Append(_hostLocalizations))
            {
                if (localizations.TryGetValue(key, out var text)) return german ? text.Item2 : text.Item1;
            }
            return key;
        }

        public void TakeMenuControl(IAddon addon, Action goBack)
        {
            _menuOwner = addon;
            _goBack = goBack;
            ShowMenu();
        }

        public void ReleaseMenuControl()
        {
            _menuOwner = null;
            _goBack = null;
            ShowMenu();
        }

        /// <summary>
        /// Rebuilds the buttons, reading their labels anew: the main menu holds every add-on's
        /// buttons, a menu taken by an add-on holds its buttons and Back.
        /// </summary>
        private void ShowMenu()
        {
            _menuPanel.Controls.Clear();
            var buttons = (_menuOwner == null ? Addons.SelectMany(addon => addon.GetMainMenuButtons()) : _menuOwner.GetMainMenuButtons()).ToList();
            foreach (var button in buttons)
            {
                AddButton(button.Id, button.Text(), button.OnClick);
            }
            if (_menuOwner != null)
            {
                AddButton("Back", T("page.back"), _goBack);
            }
        }

        private void AddButton(string id, string text, Action onClick)
        {
            var button = new Button { Name = id, Text = text, Width = 270, Height = 36, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(55, 55, 58) };
            button.Click += (s, e) => onClick();
            _menuPanel.Controls.Add(button);
        }

        private void OnResize(object sender, EventArgs e)
        {
            if (WindowState == _lastWindowState) return;
            if (WindowState == FormWindowState.Minimized)
            {
                Addons.ForEach(addon => addon.OnOverlayVisibilityChanged(false));
                ReleaseMenuControl();
            }
            else if (_lastWindowState == FormWindowState.Minimized)
            {
                Addons.ForEach(addon => addon.OnOverlayVisibilityChanged(true));
            }
            _lastWindowState = WindowState;
        }
    }
}
