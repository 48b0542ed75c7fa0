// Stands in for MahApps.Metro (not served by any registry here): whether window commands overlay the content.
namespace MahApps.Metro.Controls
{
    /// <summary>
    /// How window commands lie over the window's content.
    /// </summary>
    public enum WindowCommandsOverlayBehavior
    {
        /// <summary>
        /// The commands keep to the title bar and never cover the content.
        /// </summary>
        Never
    }
}
