// Stand-in for the overlay host's API, which can't be had here.
using System.Collections.Generic;
using System.Drawing;

namespace SCOverlay.API
{
    /// <summary>
    /// An add-on the host loads; localizations pair English with German text.
    /// </summary>
    public interface IAddon
    {
        string Name { get; }
        string Author { get; }
        string Version { get; }
        void Initialize(IAddonHost host);
        IEnumerable<AddonButton> GetMainMenuButtons();
        void OnOverlayVisibilityChanged(bool isVisible);
        void Shutdown();
        IDictionary<string, (string, string)> GetLocalizations();
        void Draw(Graphics g, Rectangle bounds);
        IEnumerable<AddonControl> GetSettingsControls();
    }
}
