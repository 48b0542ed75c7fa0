// Stands in for MahApps.Metro (not served by any registry here): how a dialog looks and appears.
namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Settings of a dialog: its colours, its button text and whether it fades in and out.
    /// </summary>
    public class MetroDialogSettings
    {
        #region Properties
        /// <summary>
        /// Text of a message dialog's affirmative button.
        /// </summary>
        public string AffirmativeButtonText { get; set; }

        /// <summary>
        /// The dialog fades in when shown.
        /// </summary>
        public bool AnimateShow { get; set; }

        /// <summary>
        /// The dialog fades out when hidden.
        /// </summary>
        public bool AnimateHide { get; set; }

        public MetroDialogColorScheme ColorScheme { get; set; }
        #endregion

        #region Constructors
        public MetroDialogSettings()
        {
            AffirmativeButtonText = "OK";
            AnimateShow = true;
            AnimateHide = true;
            ColorScheme = MetroDialogColorScheme.Theme;
        }
        #endregion
    }
}
