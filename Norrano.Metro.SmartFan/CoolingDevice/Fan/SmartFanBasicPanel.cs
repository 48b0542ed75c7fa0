using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Norrano.Metro.SmartFan.CoolingDevice.Fan
{
    /// <summary>
    /// Carries the mode the user picked.
    /// </summary>
    public class SmartFanBasicModeClickEventArgs : EventArgs
    {
        public SmartFanBasicModeClickEventArgs(SmartFanBasicModes newMode)
        {
            NewMode = newMode;
        }

        public SmartFanBasicModes NewMode { get; private set; }
    }

    /// <summary>
    /// The Easy page's mode selector: one toggle button each for Standard, Turbo, Silent and
    /// Full. The checked one shows Mode; picking one checks it and raises Click.
    /// </summary>
    public class SmartFanBasicPanel : UserControl
    {
        #region Events
        public event EventHandler<SmartFanBasicModeClickEventArgs> Click;
        #endregion

        #region Fields
        private readonly Dictionary<SmartFanBasicModes, ToggleButton> m_modeItems;
        private SmartFanBasicModes m_mode;
        #endregion

        #region Constructors
        public SmartFanBasicPanel()
        {
            UniformGrid modePanel = new UniformGrid() { Rows = 1 };

            m_modeItems = new Dictionary<SmartFanBasicModes, ToggleButton>();
            foreach (SmartFanBasicModes mode in new SmartFanBasicModes[] { SmartFanBasicModes.Standard, SmartFanBasicModes.Turbo, SmartFanBasicModes.Silent, SmartFanBasicModes.Full })
            {
                ToggleButton modeItem = new ToggleButton() { Content = mode.ToString(), Tag = mode, Margin = new Thickness(8), MinHeight = 80 };

                modeItem.Click += ModeItem_Click;
                m_modeItems.Add(mode, modeItem);
                modePanel.Children.Add(modeItem);
            }

            m_mode = SmartFanBasicModes.Unknown;
            Content = modePanel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The mode shown; a mode without a button (e.g. Unknown) checks none.
        /// </summary>
        public SmartFanBasicModes Mode
        {
            get { return m_mode; }
            set
            {
                m_mode = value;

                foreach (KeyValuePair<SmartFanBasicModes, ToggleButton> item in m_modeItems)
                {
                    item.Value.IsChecked = (item.Key == value);
                }
            }
        }
        #endregion

        #region Methods
        private void ModeItem_Click(object sender, RoutedEventArgs e)
        {
            Mode = (SmartFanBasicModes)((ToggleButton)sender).Tag;

            Click?.Invoke(this, new SmartFanBasicModeClickEventArgs(Mode));
        }
        #endregion
    }
}
