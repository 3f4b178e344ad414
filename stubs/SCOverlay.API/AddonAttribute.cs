// Stand-in for the overlay host's API, which can't be had here.
using System;

namespace SCOverlay.API
{
    /// <summary>
    /// Marks a class that the host creates and initializes as an add-on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AddonAttribute : Attribute
    {
    }
}
