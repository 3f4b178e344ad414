// Stand-in for the overlay host's API, which can't be had here.
using System;

namespace SCOverlay.API
{
    /// <summary>
    /// A menu button an add-on hands to the host; the text is read anew whenever the menu is built.
    /// </summary>
    public class AddonButton
    {
        public string Id { get; }
        public Func<string> Text { get; }
        public Action OnClick { get; }

        public AddonButton(string id, Func<string> text, Action onClick)
        {
            Id = id;
            Text = text;
            OnClick = onClick;
        }
    }
}
