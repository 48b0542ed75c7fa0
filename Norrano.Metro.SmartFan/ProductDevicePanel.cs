using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Norrano.EnvironmentControl.Common;
using Norrano.FanHub.Configuration;

namespace Norrano.Metro.SmartFan
{
    /// <summary>
    /// One device entry of the device panel: the device's identity (its SequenceID is its
    /// position in the caller's device list), title and type.
    /// </summary>
    public class ProductDeviceInfo : FanHubDeviceInfo
    {
        #region Properties
        public string Title { get; set; }

        public ProductDeviceTypes Type { get; set; }
        #endregion
    }

    /// <summary>
    /// Carries the device entry that was chosen.
    /// </summary>
    public class ProductDeviceTypeClickRoutedEventArgs : RoutedEventArgs
    {
        #region Constructors
        public ProductDeviceTypeClickRoutedEventArgs(RoutedEvent routedEvent, ProductDeviceInfo newDeviceInfo)
            : base(routedEvent)
        {
            NewDeviceInfo = newDeviceInfo;
        }
        #endregion

        #region Properties
        public ProductDeviceInfo NewDeviceInfo { get; private set; }
        #endregion
    }

    /// <summary>
    /// The device list: one toggle button per device. Choosing one, and the first selection that
    /// InitializeDeviceInfo makes, raises Click.
    /// </summary>
    public class ProductDevicePanel : UserControl
    {
        #region Events
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductDevicePanel));

        /// <summary>
        /// Raised with ProductDeviceTypeClickRoutedEventArgs when a device entry is chosen.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        #endregion

        #region Fields
        private readonly StackPanel m_devicePanel;
        private readonly List<ToggleButton> m_deviceItems;
        #endregion

        #region Constructors
        public ProductDevicePanel()
        {
            // The first page shown is the Easy page, which lays the entries out in a row.
            m_devicePanel = new StackPanel() { Orientation = Orientation.Horizontal };
            m_deviceItems = new List<ToggleButton>();

            Selection = new ProductDeviceInfo();
            PreviousSelection = new ProductDeviceInfo();

            Content = m_devicePanel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Which product kinds exist.
        /// </summary>
        public ProductDeviceTypes Flag { get; set; }

        /// <summary>
        /// The chosen entry.
        /// </summary>
        public ProductDeviceInfo Selection { get; protected set; }

        /// <summary>
        /// The entry chosen before Selection.
        /// </summary>
        public ProductDeviceInfo PreviousSelection { get; protected set; }

        /// <summary>
        /// How the entries are laid out.
        /// </summary>
        public Orientation Orientation
        {
            get { return m_devicePanel.Orientation; }
            set { m_devicePanel.Orientation = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Makes one entry per device and chooses the first.
        /// </summary>
        public bool InitializeDeviceInfo(List<ProductDeviceInfo> newDeviceInfos)
        {
            bool bRet = false;

            do
            {
                m_devicePanel.Children.Clear();
                m_deviceItems.Clear();

                if ((newDeviceInfos == null) || (newDeviceInfos.Count == 0))
                {
                    break;
                }

                foreach (ProductDeviceInfo deviceInfo in newDeviceInfos)
                {
                    ToggleButton deviceItem = new ToggleButton() { Content = deviceInfo.Title, Tag = deviceInfo, Margin = new Thickness(2), Padding = new Thickness(8, 4, 8, 4) };

                    deviceItem.Click += DeviceItem_Click;
                    m_deviceItems.Add(deviceItem);
                    m_devicePanel.Children.Add(deviceItem);
                }

                Select(m_deviceItems[0]);
                bRet = true;
            } while (false);

            return bRet;
        }

        private void DeviceItem_Click(object sender, RoutedEventArgs e)
        {
            Select((ToggleButton)sender);
        }

        private void Select(ToggleButton deviceItem)
        {
            foreach (ToggleButton item in m_deviceItems)
            {
                item.IsChecked = (item == deviceItem);
            }

            PreviousSelection = Selection;
            Selection = (ProductDeviceInfo)deviceItem.Tag;

            RaiseEvent(new ProductDeviceTypeClickRoutedEventArgs(ClickEvent, Selection));
        }
        #endregion
    }
}
