using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OverlayHost;
using Xunit;

// WinForms under Mono wants one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RefineryTimer.Tests
{
    /// <summary>
    /// The host stand-in on a temporary settings file, and ways to reach a form's controls.
    /// </summary>
    internal static class TestHost
    {
        public static string NewSettingsPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");

        public static HostForm Create(string settingsPath = null) => new HostForm(settingsPath ?? NewSettingsPath());

        public static IEnumerable<Control> AllControls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control => AllControls(parent).OfType<T>().FirstOrDefault(match);

        public static Button ButtonNamed(Control parent, string name) => Find<Button>(parent, b => b.Name == name);

        public static void Click(Control parent, string buttonName) => ButtonNamed(parent, buttonName).PerformClick();

        /// <summary>
        /// Runs the action while a timer closes every message box it opens.
        /// </summary>
        public static void DismissingMessageBoxes(Form owner, Action action)
        {
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != owner && f.Modal).ToList()) form.Close();
                };
                timer.Start();
                action();
            }
        }
    }
}
