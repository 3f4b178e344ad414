// Plain stand-in for the overlay host program, which can't be had here.
using System;
using System.Windows.Forms;

namespace OverlayHost
{
    /// <summary>
    /// Starts the host window; the first argument names the settings file.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm(args.Length > 0 ? args[0] : "overlay-settings.json"));
        }
    }
}
