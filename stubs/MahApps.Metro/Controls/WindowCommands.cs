// Stands in for MahApps.Metro (not served by any registry here): the commands shown in a MetroWindow's title bar.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A row of controls (menus, buttons) that a MetroWindow shows at the left or right of its title bar.
    /// </summary>
    public class WindowCommands : ItemsControl
    {
        #region Fields
        private static readonly ItemsPanelTemplate m_itemsPanel = CreateItemsPanel();
        #endregion

        #region Constructors
        /// <summary>
        /// Lays the items out side by side.
        /// </summary>
        public WindowCommands()
        {
            ItemsPanel = m_itemsPanel;
        }
        #endregion

        #region Methods
        private static ItemsPanelTemplate CreateItemsPanel()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            ItemsPanelTemplate ret = new ItemsPanelTemplate(panel);
            ret.Seal();

            return ret;
        }
        #endregion
    }
}
