// Stands in for MahApps.Metro (not served by any registry here): which buttons a message dialog has.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// The buttons of a message dialog.
    /// </summary>
    public enum MessageDialogStyle
    {
        /// <summary>
        /// One affirmative button.
        /// </summary>
        Affirmative
    }
}
