// Stands in for MahApps.Metro (not served by any registry here): an accent colour and its resources.
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// A named accent colour with the resource dictionary that brings it into an application.
    /// </summary>
    public class Accent
    {
        #region Properties
        /// <summary>
        /// Name of the accent, e.g. "Blue".
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Brushes and colours of the accent, merged into the application's resources by ThemeManager.
        /// </summary>
        public ResourceDictionary Resources { get; private set; }
        #endregion

        #region Constructors
        internal Accent(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }
        #endregion
    }
}
