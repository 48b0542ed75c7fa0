// Stands in for MahApps.Metro (not served by any registry here): the colours a dialog takes.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Which resources colour a dialog.
    /// </summary>
    public enum MetroDialogColorScheme
    {
        /// <summary>
        /// The theme's background and foreground ("WhiteColorBrush", "BlackColorBrush").
        /// </summary>
        Theme,

        /// <summary>
        /// The accent brush as background ("AccentColorBrush", "IdealForegroundColorBrush").
        /// </summary>
        Accented
    }
}
