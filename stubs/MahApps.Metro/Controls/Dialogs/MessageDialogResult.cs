// Stands in for MahApps.Metro (not served by any registry here): the button pressed in a message dialog.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// The button the user pressed to close a message dialog.
    /// </summary>
    public enum MessageDialogResult
    {
        Affirmative
    }
}
