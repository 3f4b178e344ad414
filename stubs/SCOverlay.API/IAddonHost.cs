// Stand-in for the overlay host's API, which can't be had here.
using System;

namespace SCOverlay.API
{
    /// <summary>
    /// What the host offers an add-on: its settings store, translations and the main menu.
    /// </summary>
    public interface IAddonHost
    {
        string GetSetting(string key, string defaultValue);
        void SetSetting(string key, string value);
        /// <summary>
        /// Text for the key in the user's language; an unknown key comes back as itself.
        /// </summary>
        string T(string key);
        /// <summary>
        /// Shows the add-on's buttons alone, with a back button that calls goBack.
        /// </summary>
        void TakeMenuControl(IAddon addon, Action goBack);
        void ReleaseMenuControl();
    }
}
