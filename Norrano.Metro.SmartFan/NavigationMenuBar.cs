using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Norrano.EnvironmentControl.Common;

namespace Norrano.Metro.SmartFan
{
    /// <summary>
    /// The pages the title-bar menu can name.
    /// </summary>
    public enum NavigationMenuBarItemTypes
    {
        Unknown = 0,
        Easy,
        Advanced,
        HardwareMonitor,
        CPUTweak,
        Tool,
        Setting,
        System,
        About
    }

    /// <summary>
    /// Carries the menu item that was picked.
    /// </summary>
    public class NavigationMenuBarMenuItemClickRoutedEventArgs : RoutedEventArgs
    {
        #region Constructors
        public NavigationMenuBarMenuItemClickRoutedEventArgs(RoutedEvent routedEvent, NavigationMenuBarItemTypes newType)
            : base(routedEvent)
        {
            NewType = newType;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The item picked.
        /// </summary>
        public NavigationMenuBarItemTypes NewType { get; private set; }
        #endregion
    }

    /// <summary>
    /// Title-bar menu of the pages. One toggle button per page; the checked one is the Selection.
    /// Picking an item, or setting Selection from code, raises MenuItemClick.
    /// </summary>
    public class NavigationMenuBar : UserControl
    {
        #region Events
        public static readonly RoutedEvent MenuItemClickEvent =
            EventManager.RegisterRoutedEvent("MenuItemClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NavigationMenuBar));

        /// <summary>
        /// Raised with NavigationMenuBarMenuItemClickRoutedEventArgs when the selection is set.
        /// </summary>
        public event RoutedEventHandler MenuItemClick
        {
            add { AddHandler(MenuItemClickEvent, value); }
            remove { RemoveHandler(MenuItemClickEvent, value); }
        }
        #endregion

        #region Fields
        private readonly Dictionary<NavigationMenuBarItemTypes, ToggleButton> m_menuItems;
        private NavigationMenuBarItemTypes m_selection;
        #endregion

        #region Constructors
        public NavigationMenuBar()
        {
            StackPanel itemPanel = new StackPanel() { Orientation = Orientation.Horizontal };

            m_menuItems = new Dictionary<NavigationMenuBarItemTypes, ToggleButton>();
            AddMenuItem(itemPanel, NavigationMenuBarItemTypes.Easy, "Easy");
            AddMenuItem(itemPanel, NavigationMenuBarItemTypes.Advanced, "Advanced");
            AddMenuItem(itemPanel, NavigationMenuBarItemTypes.HardwareMonitor, "Monitor");

            // The first page shown for a device is the Easy page.
            m_selection = NavigationMenuBarItemTypes.Easy;
            m_menuItems[m_selection].IsChecked = true;

            Content = itemPanel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The product the menu serves.
        /// </summary>
        public ProductDeviceTypes Product { get; set; }

        /// <summary>
        /// The current page item. Setting it checks that item and raises MenuItemClick.
        /// </summary>
        public NavigationMenuBarItemTypes Selection
        {
            get { return m_selection; }
            set
            {
                m_selection = value;

                foreach (KeyValuePair<NavigationMenuBarItemTypes, ToggleButton> item in m_menuItems)
                {
                    item.Value.IsChecked = (item.Key == value);
                }

                RaiseEvent(new NavigationMenuBarMenuItemClickRoutedEventArgs(MenuItemClickEvent, value));
            }
        }
        #endregion

        #region Methods
        private void AddMenuItem(StackPanel itemPanel, NavigationMenuBarItemTypes itemType, string title)
        {
            ToggleButton menuItem = new ToggleButton() { Content = title, Tag = itemType, Margin = new Thickness(2, 0, 2, 0), Padding = new Thickness(8, 0, 8, 0) };

            menuItem.Click += MenuItem_Click;
            m_menuItems.Add(itemType, menuItem);
            itemPanel.Children.Add(menuItem);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Selection = (NavigationMenuBarItemTypes)((ToggleButton)sender).Tag;
        }
        #endregion
    }
}
