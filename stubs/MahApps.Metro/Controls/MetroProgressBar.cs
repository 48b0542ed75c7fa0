// Stands in for MahApps.Metro (not served by any registry here): a progress bar in the accent colour.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A ProgressBar filled with the application's accent brush.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
        #region Constructors
        /// <summary>
        /// Follows the "AccentColorBrush" resource that ThemeManager merges.
        /// </summary>
        public MetroProgressBar()
        {
            SetResourceReference(ForegroundProperty, "AccentColorBrush");
        }
        #endregion
    }
}
