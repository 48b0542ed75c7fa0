// Stands in for MahApps.Metro (not served by any registry here): the base of the dialogs shown inside a MetroWindow.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// A band across the middle of a MetroWindow's content, coloured by its settings' colour scheme.
    /// DialogManager adds it to the window (Loaded follows) and removes it (Unloaded follows).
    /// </summary>
    public class BaseMetroDialog : UserControl
    {
        #region Properties
        /// <summary>
        /// The dialog's own settings, or the window's MetroDialogOptions when it was given none.
        /// </summary>
        internal MetroDialogSettings DialogSettings { get; private set; }
        #endregion

        #region Constructors
        protected BaseMetroDialog(MetroWindow owningWindow, MetroDialogSettings settings)
        {
            DialogSettings = settings ?? owningWindow.MetroDialogOptions;

            if (DialogSettings.ColorScheme == MetroDialogColorScheme.Accented)
            {
                SetResourceReference(BackgroundProperty, "AccentColorBrush");
                SetResourceReference(ForegroundProperty, "IdealForegroundColorBrush");
            }
            else
            {
                SetResourceReference(BackgroundProperty, "WhiteColorBrush");
                SetResourceReference(ForegroundProperty, "BlackColorBrush");
            }

            Padding = new Thickness(40, 20, 40, 20);
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Center;
        }
        #endregion
    }
}
