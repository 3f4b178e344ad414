// Stand-in for the overlay host's API, which can't be had here.
namespace SCOverlay.API
{
    /// <summary>
    /// A control an add-on contributes to the host's settings page; RefineryTimer contributes none.
    /// </summary>
    public class AddonControl
    {
    }
}
