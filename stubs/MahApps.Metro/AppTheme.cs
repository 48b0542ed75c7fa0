// Stands in for MahApps.Metro (not served by any registry here): an application theme and its resources.
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// A named application theme (light or dark) with the resource dictionary that brings it into an application.
    /// </summary>
    public class AppTheme
    {
        #region Properties
        /// <summary>
        /// Name of the theme, e.g. "Light".
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Brushes of the theme, merged into the application's resources by ThemeManager.
        /// </summary>
        public ResourceDictionary Resources { get; private set; }
        #endregion

        #region Constructors
        internal AppTheme(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }
        #endregion
    }
}
