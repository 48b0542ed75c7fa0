/*
 * Builds the Advanced fan page in code and connects it to its owner through public methods and
 * events. The owner fills the lists with InitializeConfig, the smart curve with Write4SmartMode,
 * and the fixed speed with Write4FixedMode and InitializeData; it reads edits back with
 * Read4SmartMode and Read4FixedMode, and UpdateHardwareMonitor refreshes the readings. User
 * actions come back as routed events that bubble up from this control, or as the two CLR events
 * for fan and temperature input. The m_bUpdating flag is set around every change made by code, so
 * the control handlers that would otherwise report a user change return early. Curve points are
 * kept in degree and percent units and are mapped to canvas units only for drawing and dragging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Norrano.Metro.SmartFan.Controls;
using Norrano.Metro.SmartFan.Controls.Fan;

namespace Norrano.Metro.SmartFan.CoolingDevice.Fan
{
    /// <summary>
    /// The Advanced fan page: fan, temperature input and profile group lists (the group with add,
    /// delete, export and import), the Smart / Fixed switch, the smart curve chart (temperature
    /// in °C against duty in %, its points dragged with the mouse), the fixed fan speed, the
    /// calibration rows, Apply and Calibrate, and the live readings.
    /// What the user does is raised as events; what code sets raises none, except the profile
    /// group selection, which InitializeConfig raises too so that the page draws the group.
    /// </summary>
    public class SmartFanProductViewAdvancedPanel : UserControl
    {
        #region Events
        /// <summary>
        /// Each routed event is registered once for the type through Register, with the Bubble
        /// strategy. RaiseEvent on this control therefore reaches handlers attached here and on any
        /// ancestor element.
        /// </summary>
        public static readonly RoutedEvent FanSettingModeSelectionChangedEvent = Register("FanSettingModeSelectionChanged", typeof(RoutedEventHandler));
        public static readonly RoutedEvent ProfileGroupComboBoxSelectionChangedEvent = Register("ProfileGroupComboBoxSelectionChanged", typeof(SelectionChangedEventHandler));
        public static readonly RoutedEvent ProfileGroupComboBoxAddButtonClickEvent = Register("ProfileGroupComboBoxAddButtonClick", typeof(RoutedEventHandler));
        public static readonly RoutedEvent ProfileGroupComboBoxDeleteButtonClickEvent = Register("ProfileGroupComboBoxDeleteButtonClick", typeof(RoutedEventHandler));
        public static readonly RoutedEvent ProfileGroupComboBoxExportButtonClickEvent = Register("ProfileGroupComboBoxExportButtonClick", typeof(RoutedEventHandler));
        public static readonly RoutedEvent ProfileGroupComboBoxImportButtonClickEvent = Register("ProfileGroupComboBoxImportButtonClick", typeof(RoutedEventHandler));
        public static readonly RoutedEvent FanTestResultBoxMouseDoubleClickEvent = Register("FanTestResultBoxMouseDoubleClick", typeof(RoutedEventHandler));
        public static readonly RoutedEvent ApplyButtonClickEvent = Register("ApplyButtonClick", typeof(RoutedEventHandler));
        public static readonly RoutedEvent CalibrateButtonClickEvent = Register("CalibrateButtonClick", typeof(RoutedEventHandler));

        /// <summary>
        /// The user chose another fan.
        /// </summary>
        public event EventHandler<FanControlIndexChangedEventArgs> FanControlIndexChanged;

        /// <summary>
        /// The user chose another temperature input.
        /// </summary>
        public event EventHandler<TemperatureInputIndexChangedEventArgs> TemperatureInputIndexChanged;

        /// <summary>
        /// The user switched Smart / Fixed; the args are FanSettingModeSelectionChangedRoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler FanSettingModeSelectionChanged
        {
            add { AddHandler(FanSettingModeSelectionChangedEvent, value); }
            remove { RemoveHandler(FanSettingModeSelectionChangedEvent, value); }
        }

        /// <summary>
        /// The profile group selection changed; AddedItems holds the new group's UserControlData.
        /// </summary>
        public event SelectionChangedEventHandler ProfileGroupComboBoxSelectionChanged
        {
            add { AddHandler(ProfileGroupComboBoxSelectionChangedEvent, value); }
            remove { RemoveHandler(ProfileGroupComboBoxSelectionChangedEvent, value); }
        }

        /// <summary>
        /// A group was added; its AddButtonClickRoutedEventArgs is the OriginalSource.
        /// </summary>
        public event RoutedEventHandler ProfileGroupComboBoxAddButtonClick
        {
            add { AddHandler(ProfileGroupComboBoxAddButtonClickEvent, value); }
            remove { RemoveHandler(ProfileGroupComboBoxAddButtonClickEvent, value); }
        }

        /// <summary>
        /// A group was deleted; its DeleteButtonClickRoutedEventArgs is the OriginalSource.
        /// </summary>
        public event RoutedEventHandler ProfileGroupComboBoxDeleteButtonClick
        {
            add { AddHandler(ProfileGroupComboBoxDeleteButtonClickEvent, value); }
            remove { RemoveHandler(ProfileGroupComboBoxDeleteButtonClickEvent, value); }
        }

        /// <summary>
        /// The user chose a file to export to; the args are ExportButtonClickRoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler ProfileGroupComboBoxExportButtonClick
        {
            add { AddHandler(ProfileGroupComboBoxExportButtonClickEvent, value); }
            remove { RemoveHandler(ProfileGroupComboBoxExportButtonClickEvent, value); }
        }

        /// <summary>
        /// The user chose a file to import from; the args are ImportButtonClickRoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler ProfileGroupComboBoxImportButtonClick
        {
            add { AddHandler(ProfileGroupComboBoxImportButtonClickEvent, value); }
            remove { RemoveHandler(ProfileGroupComboBoxImportButtonClickEvent, value); }
        }

        /// <summary>
        /// A calibration row was double-clicked; the args are TestDataPairRoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler FanTestResultBoxMouseDoubleClick
        {
            add { AddHandler(FanTestResultBoxMouseDoubleClickEvent, value); }
            remove { RemoveHandler(FanTestResultBoxMouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// Raised on every click of Apply. The button starts disabled and is enabled only by user
        /// edits (a finished curve drag or a user-driven slider change), and ResetStatus disables
        /// it again.
        /// </summary>
        public event RoutedEventHandler ApplyButtonClick
        {
            add { AddHandler(ApplyButtonClickEvent, value); }
            remove { RemoveHandler(ApplyButtonClickEvent, value); }
        }

        /// <summary>
        /// Raised on every click of Calibrate. That button is never disabled by this control.
        /// </summary>
        public event RoutedEventHandler CalibrateButtonClick
        {
            add { AddHandler(CalibrateButtonClickEvent, value); }
            remove { RemoveHandler(CalibrateButtonClickEvent, value); }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Chart size in canvas units. Mouse positions are read with GetPosition(m_curveCanvas), so
        /// they stay in these units even while the Viewbox scales the chart to fit.
        /// </summary>
        private const double VAL_CHART_WIDTH = 400;
        private const double VAL_CHART_HEIGHT = 250;
        /// <summary>
        /// Diameter of a curve marker. ShowCurve offsets each marker by half of this so that its
        /// centre sits on the point.
        /// </summary>
        private const double VAL_MARKER_SIZE = 10;

        private readonly TextBlock m_modelTitle;
        private readonly ComboBox m_fanComboBox;
        private readonly ComboBox m_temperatureInputComboBox;
        private readonly ComboBox m_profileGroupComboBox;
        private readonly Button m_deleteButton;
        private readonly RadioButton m_smartModeButton;
        private readonly RadioButton m_fixedModeButton;
        private readonly Button m_applyButton;
        private readonly FrameworkElement m_curveView;
        private readonly Canvas m_curveCanvas;
        private readonly Polyline m_curveLine;
        /// <summary>
        /// One marker for each draggable point. Marker k in this list belongs to point k + 1 of
        /// m_curvePoints, because point 0 and the last point get no marker.
        /// </summary>
        private readonly List<Ellipse> m_curveMarkers;
        /// <summary>
        /// Curve points in chart units: X is temperature in °C and Y is duty in %, both meant to
        /// lie in 0 to 100 as ToCanvas maps them.
        /// </summary>
        private readonly List<Point> m_curvePoints;
        private readonly FrameworkElement m_fixedModeView;
        private readonly Slider m_fanSpeedSlider;
        private readonly TextBlock m_fanSpeedText;
        private readonly ListView m_calibrationListView;
        private readonly TextBlock m_readingsText;

        private List<UserControlData> m_fanDatas;
        private List<UserControlData> m_temperatureInputDatas;
        /// <summary>
        /// Holds the Index value of the chosen temperature item, not its position in the combo box.
        /// </summary>
        private int m_temperatureInputIndex;
        private FanSettingModes m_settingMode;
        /// <summary>
        /// Curve point index being dragged, or -1 when no drag is in progress. Mouse handlers on
        /// the canvas do nothing while it is -1.
        /// </summary>
        private int m_dragIndex;
        /// <summary>
        /// True once Write4FixedMode with limits has run. InitializeData sets it to false when the
        /// calibration rows show no speed above 0.
        /// </summary>
        private bool m_bFixedModeReady;
        /// <summary>
        /// Set while code changes controls, so that their change handlers do not report the change
        /// as a user action.
        /// </summary>
        private bool m_bUpdating;
        #endregion

        #region Constructors
        public SmartFanProductViewAdvancedPanel()
        {
            Grid rootGrid = new Grid() { Margin = new Thickness(8) };
            Grid viewGrid = new Grid();
            WrapPanel listPanel = new WrapPanel();
            WrapPanel commandPanel = new WrapPanel();
            GridView calibrationView = new GridView();
            // These buttons are only wired here and never read again, so they are not kept as
            // fields.
            Button addButton = new Button() { Content = "Add", Margin = new Thickness(4), Padding = new Thickness(8, 0, 8, 0) };
            Button exportButton = new Button() { Content = "Export", Margin = new Thickness(4), Padding = new Thickness(8, 0, 8, 0) };
            Button importButton = new Button() { Content = "Import", Margin = new Thickness(4), Padding = new Thickness(8, 0, 8, 0) };
            Button calibrateButton = new Button() { Content = "Calibrate", Margin = new Thickness(4), Padding = new Thickness(8, 0, 8, 0) };

            m_fanDatas = new List<UserControlData>();
            m_temperatureInputDatas = new List<UserControlData>();
            m_curveMarkers = new List<Ellipse>();
            m_curvePoints = new List<Point>();
            m_dragIndex = -1;

            m_modelTitle = new TextBlock() { FontSize = 16, Margin = new Thickness(4) };
            m_fanComboBox = new ComboBox() { DisplayMemberPath = "Title", MinWidth = 100, Margin = new Thickness(4) };
            m_temperatureInputComboBox = new ComboBox() { DisplayMemberPath = "Title", MinWidth = 140, Margin = new Thickness(4) };
            m_profileGroupComboBox = new ComboBox() { DisplayMemberPath = "Title", MinWidth = 120, Margin = new Thickness(4) };
            m_deleteButton = new Button() { Content = "Delete", Margin = new Thickness(4), Padding = new Thickness(8, 0, 8, 0) };
            m_smartModeButton = new RadioButton() { Content = "Smart", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            m_fixedModeButton = new RadioButton() { Content = "Fixed", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            // Apply starts disabled until the first user edit.
            m_applyButton = new Button() { Content = "Apply", Margin = new Thickness(4), Padding = new Thickness(8, 0, 8, 0), IsEnabled = false };

            listPanel.Children.Add(ToLabel("Fan"));
            listPanel.Children.Add(m_fanComboBox);
            listPanel.Children.Add(ToLabel("Temperature input"));
            listPanel.Children.Add(m_temperatureInputComboBox);
            listPanel.Children.Add(ToLabel("Profile"));
            listPanel.Children.Add(m_profileGroupComboBox);
            listPanel.Children.Add(addButton);
            listPanel.Children.Add(m_deleteButton);
            listPanel.Children.Add(exportButton);
            listPanel.Children.Add(importButton);

            commandPanel.Children.Add(m_smartModeButton);
            commandPanel.Children.Add(m_fixedModeButton);
            commandPanel.Children.Add(m_applyButton);
            commandPanel.Children.Add(calibrateButton);

            // The smart curve: a fixed-size canvas (0-100 °C across, 0-100 % up) scaled to fit.
            m_curveLine = new Polyline() { Stroke = Brushes.DodgerBlue, StrokeThickness = 2 };
            // A transparent background (rather than none) makes the whole canvas take mouse hits,
            // so MouseMove and MouseLeftButtonUp reach it anywhere inside the chart.
            m_curveCanvas = new Canvas() { Width = VAL_CHART_WIDTH, Height = VAL_CHART_HEIGHT, Background = Brushes.Transparent };
            m_curveCanvas.Children.Add(m_curveLine);
            m_curveView = new Viewbox()
            {
                Margin = new Thickness(4),
                Child = new StackPanel()
                {
                    Children =
                    {
                        new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = m_curveCanvas },
                        new TextBlock() { Text = "Temperature 0 - 100 °C  /  Duty 0 - 100 %", HorizontalAlignment = HorizontalAlignment.Center }
                    }
                }
            };

            // The fixed fan speed, between the lowest usable and the highest calibrated speed.
            m_fanSpeedSlider = new Slider() { Width = 300, SmallChange = 10, LargeChange = 100, Margin = new Thickness(4) };
            m_fanSpeedText = new TextBlock() { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            m_fixedModeView = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { ToLabel("Fan speed"), m_fanSpeedSlider, m_fanSpeedText }
            };

            calibrationView.Columns.Add(new GridViewColumn() { Header = "Duty (%)", DisplayMemberBinding = new Binding("LeftValue") });
            calibrationView.Columns.Add(new GridViewColumn() { Header = "Speed (RPM)", DisplayMemberBinding = new Binding("RightValue") });
            m_calibrationListView = new ListView() { View = calibrationView, Margin = new Thickness(4) };

            m_readingsText = new TextBlock() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };

            viewGrid.ColumnDefinitions.Add(new ColumnDefinition());
            viewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            // The curve view and the fixed view share cell (0, 0). ShowMode collapses one of them,
            // so only one is visible at a time.
            AddToGrid(viewGrid, m_curveView, 0, 0);
            AddToGrid(viewGrid, m_fixedModeView, 0, 0);
            AddToGrid(viewGrid, m_calibrationListView, 0, 1);

            // Row 3, which holds the chart and the calibration list, takes all remaining height;
            // the other rows size to their content.
            foreach (GridLength rowHeight in new GridLength[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
            {
                rootGrid.RowDefinitions.Add(new RowDefinition() { Height = rowHeight });
            }
            AddToGrid(rootGrid, m_modelTitle, 0, 0);
            AddToGrid(rootGrid, listPanel, 1, 0);
            AddToGrid(rootGrid, commandPanel, 2, 0);
            AddToGrid(rootGrid, viewGrid, 3, 0);
            AddToGrid(rootGrid, m_readingsText, 4, 0);
            Content = rootGrid;

            m_fanComboBox.SelectionChanged += FanComboBox_SelectionChanged;
            m_temperatureInputComboBox.SelectionChanged += TemperatureInputComboBox_SelectionChanged;
            m_profileGroupComboBox.SelectionChanged += ProfileGroupComboBox_SelectionChanged;
            addButton.Click += AddButton_Click;
            m_deleteButton.Click += DeleteButton_Click;
            exportButton.Click += ExportButton_Click;
            importButton.Click += ImportButton_Click;
            m_smartModeButton.Checked += ModeButton_Checked;
            m_fixedModeButton.Checked += ModeButton_Checked;
            // Apply and Calibrate only forward the click as this control's routed event and change
            // nothing on the page.
            m_applyButton.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(ApplyButtonClickEvent));
            calibrateButton.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(CalibrateButtonClickEvent));
            // Drag moves and releases are handled on the canvas. With the marker capturing the
            // mouse, its events still bubble through the canvas because the marker is one of the
            // canvas's children.
            m_curveCanvas.MouseMove += CurveCanvas_MouseMove;
            m_curveCanvas.MouseLeftButtonUp += CurveCanvas_MouseLeftButtonUp;
            m_fanSpeedSlider.ValueChanged += FanSpeedSlider_ValueChanged;
            m_calibrationListView.MouseDoubleClick += CalibrationListView_MouseDoubleClick;

            // Set after the handlers are attached. The setter's m_bUpdating guard stops the
            // Checked handler from raising FanSettingModeSelectionChanged during construction, and
            // ShowMode hides the fixed view.
            SettingMode = FanSettingModes.Smart;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The chosen fan's position in the fan list (0-based).
        /// </summary>
        public int FanControlIndex
        {
            // When nothing is selected, SelectedIndex is -1 and this reports 0 (the first fan).
            get { return Math.Max(m_fanComboBox.SelectedIndex, 0); }
        }

        /// <summary>
        /// The chosen temperature input's selection number (its item's Index). A number no item
        /// has is kept as it is and shows no input.
        /// </summary>
        public int TemperatureInputIndex
        {
            get { return m_temperatureInputIndex; }
            set
            {
                m_temperatureInputIndex = value;

                m_bUpdating = true;
                // FindIndex returns -1 when no item has this Index, and a SelectedIndex of -1
                // clears the combo box selection. The flag keeps the handler from raising
                // TemperatureInputIndexChanged for this change made by code.
                m_temperatureInputComboBox.SelectedIndex = m_temperatureInputDatas.FindIndex(data => data.Index == value);
                m_bUpdating = false;
            }
        }

        /// <summary>
        /// Which view shows: the smart curve, or the fixed speed for Fixed.
        /// </summary>
        public FanSettingModes SettingMode
        {
            get { return m_settingMode; }
            set
            {
                // Checking one radio button unchecks the other because they share a parent.
                // Checked fires synchronously and the flag makes ModeButton_Checked return before
                // it raises anything. ShowMode is called here directly, because setting IsChecked
                // on a button that is already checked raises no Checked event.
                m_bUpdating = true;
                if (value == FanSettingModes.Fixed)
                {
                    m_fixedModeButton.IsChecked = true;
                }
                else
                {
                    m_smartModeButton.IsChecked = true;
                }
                ShowMode(value);
                m_bUpdating = false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the device model and fills the lists; a fan or group item with IsSelected starts
        /// chosen (else the first). Choosing the group raises ProfileGroupComboBoxSelectionChanged.
        /// </summary>
        public bool InitializeConfig(string deviceModel, List<UserControlData> fanDatas, List<UserControlData> temperatureInputDatas, List<UserControlData> profileGroupDatas)
        {
            // Returns false, with nothing on the page changed, if any of the three lists is null
            // or empty.
            bool bRet = false;

            do
            {
                if ((fanDatas == null) || (fanDatas.Count == 0) ||
                    (temperatureInputDatas == null) || (temperatureInputDatas.Count == 0) ||
                    (profileGroupDatas == null) || (profileGroupDatas.Count == 0))
                {
                    break;
                }

                // The fan and temperature selections are made under the flag, so neither
                // FanControlIndexChanged nor TemperatureInputIndexChanged is raised. The stored
                // lists are the caller's own instances, and UpdateHardwareMonitor later writes new
                // Values into their items.
                m_bUpdating = true;
                m_modelTitle.Text = deviceModel;
                m_fanDatas = fanDatas;
                m_temperatureInputDatas = temperatureInputDatas;
                m_fanComboBox.ItemsSource = fanDatas;
                // The first item with IsSelected is chosen; FindIndex gives -1 when there is none,
                // and Math.Max turns that into 0.
                m_fanComboBox.SelectedIndex = Math.Max(fanDatas.FindIndex(data => data.IsSelected), 0);
                m_temperatureInputComboBox.ItemsSource = temperatureInputDatas;
                // The temperature input is matched by the Index stored earlier through
                // TemperatureInputIndex, so that property should be set before this call. If no
                // item matches, no input is selected.
                m_temperatureInputComboBox.SelectedIndex = temperatureInputDatas.FindIndex(data => data.Index == m_temperatureInputIndex);
                m_bUpdating = false;

                // Groups are copied into Items rather than bound through ItemsSource, because
                // AddButton_Click and DeleteButton_Click change Items directly, and WPF does not
                // allow that while ItemsSource is set. Clearing a list that had a selection also
                // raises ProfileGroupComboBoxSelectionChanged with only RemovedItems.
                m_profileGroupComboBox.Items.Clear();
                foreach (UserControlData profileGroupData in profileGroupDatas)
                {
                    m_profileGroupComboBox.Items.Add(profileGroupData);
                }
                // Delete stays disabled while only one group exists, so at least one group always
                // remains.
                m_deleteButton.IsEnabled = (m_profileGroupComboBox.Items.Count > 1);
                // This is set outside the flag, so the owner receives
                // ProfileGroupComboBoxSelectionChanged with the chosen group in AddedItems.
                m_profileGroupComboBox.SelectedItem = profileGroupDatas.FirstOrDefault(data => data.IsSelected) ?? profileGroupDatas[0];

                ShowReadings();
                bRet = true;
            } while (false);

            return bRet;
        }

        /// <summary>
        /// Draws the smart curve: fan-off point, start point, segment starts, full-speed point,
        /// end point (temperature, duty %).
        /// </summary>
        public bool Write4SmartMode(List<Point> curvePoints)
        {
            // Returns false and leaves the chart unchanged for null. An empty list clears the
            // chart and also returns false.
            bool bRet = false;

            do
            {
                if (curvePoints == null)
                {
                    break;
                }

                // Old markers are removed from the canvas before the list is cleared; otherwise
                // they would stay drawn with no entry left to move them.
                foreach (Ellipse marker in m_curveMarkers)
                {
                    m_curveCanvas.Children.Remove(marker);
                }
                m_curveMarkers.Clear();
                m_curvePoints.Clear();
                m_curvePoints.AddRange(curvePoints);

                // The first point follows the start point and the last is fixed, so only the
                // points between get a marker to drag.
                for (int i = 1; i < m_curvePoints.Count - 1; i++)
                {
                    // Tag holds the point's index in m_curvePoints. For five points, markers are
                    // made for indices 1, 2 and 3.
                    Ellipse marker = new Ellipse() { Width = VAL_MARKER_SIZE, Height = VAL_MARKER_SIZE, Fill = Brushes.DodgerBlue, Tag = i, Cursor = Cursors.Hand };

                    marker.MouseLeftButtonDown += CurveMarker_MouseLeftButtonDown;
                    m_curveMarkers.Add(marker);
                    m_curveCanvas.Children.Add(marker);
                }

                ShowCurve();
                bRet = (m_curvePoints.Count > 0);
            } while (false);

            return bRet;
        }

        /// <summary>
        /// Gives the curve as shown (edited or not) and the reading of the chosen temperature
        /// input.
        /// </summary>
        public bool Read4SmartMode(ref List<Point> curvePoints, out double caseSensorValue)
        {
            // The reading is the Value of the selected temperature item as last set by the caller
            // or by UpdateHardwareMonitor, or 0 when no input is selected. The caller's list must
            // not be null, because it is cleared and refilled in place.
            caseSensorValue = (m_temperatureInputComboBox.SelectedIndex >= 0) ? m_temperatureInputDatas[m_temperatureInputComboBox.SelectedIndex].Value : 0;

            curvePoints.Clear();
            curvePoints.AddRange(m_curvePoints);

            return (curvePoints.Count > 0);
        }

        /// <summary>
        /// Sets up the fixed speed: the target speed and the lowest usable speed (RPM). The
        /// highest comes from the calibration rows (InitializeData).
        /// </summary>
        public bool Write4FixedMode(int fanSpeed, int minFanSpeed, int maxPwmDataIndex, int minPwmDataIndex, int startFanControlIndex)
        {
            m_bUpdating = true;
            // Maximum is raised first, to at least fanSpeed and minFanSpeed, so that setting
            // Minimum and Value is not clamped by a smaller earlier Maximum. For example, with the
            // Slider's default Maximum of 10, fanSpeed 1200 and minFanSpeed 400 give Maximum 1200,
            // Minimum 400 and Value 1200. The flag keeps these changes from enabling Apply.
            m_fanSpeedSlider.Maximum = Math.Max(m_fanSpeedSlider.Maximum, Math.Max(fanSpeed, minFanSpeed));
            m_fanSpeedSlider.Minimum = minFanSpeed;
            m_fanSpeedSlider.Value = fanSpeed;
            m_bUpdating = false;

            // Marks the fixed speed as usable; InitializeData can clear this again.
            m_bFixedModeReady = true;

            return m_bFixedModeReady;
        }

        /// <summary>
        /// Shows Fixed, without raising FanSettingModeSelectionChanged, and moves the fixed speed to
        /// that speed (RPM).
        /// </summary>
        public bool Write4FixedMode(int fanSpeed)
        {
            // Switches the view through the property, whose guard suppresses the mode event.
            SettingMode = FanSettingModes.Fixed;

            m_bUpdating = true;
            // The slider clamps the value into its current Minimum to Maximum range. Under the
            // flag the move does not enable Apply, but the RPM text is still updated.
            m_fanSpeedSlider.Value = fanSpeed;
            m_bUpdating = false;

            return m_bFixedModeReady;
        }

        /// <summary>
        /// The fixed speed chosen (RPM); false when the fan has no calibrated speeds.
        /// </summary>
        public bool Read4FixedMode(out float fanSpeed)
        {
            // The slider's Value is a double, so a fractional position from dragging is rounded to
            // whole RPM before it is returned.
            fanSpeed = (float)Math.Round(m_fanSpeedSlider.Value);

            return m_bFixedModeReady;
        }

        /// <summary>
        /// Shows the calibration rows; their highest speed bounds the fixed speed, and a fan whose
        /// rows show no speed cannot take a fixed speed.
        /// </summary>
        public bool InitializeData(List<TestDataPair> testDatas)
        {
            bool bRet = false;
            float maxFanSpeed = 0;

            do
            {
                if (testDatas == null)
                {
                    break;
                }

                // The rows are shown from a copy, so later changes to the caller's list (adding or
                // removing rows) do not alter what is displayed.
                m_calibrationListView.ItemsSource = new List<TestDataPair>(testDatas);

                // Takes the highest RightValue; an empty list gives 0 through DefaultIfEmpty. A
                // positive maximum becomes the slider's Maximum, and the slider moves Value down
                // if it is now above that.
                maxFanSpeed = testDatas.Select(data => data.RightValue).DefaultIfEmpty(0).Max();
                if (maxFanSpeed > 0)
                {
                    m_bUpdating = true;
                    m_fanSpeedSlider.Maximum = maxFanSpeed;
                    m_bUpdating = false;
                }
                else
                {
                    // When no speed shows, the earlier Maximum is kept but Read4FixedMode and
                    // Write4FixedMode report false until Write4FixedMode with limits runs again.
                    // The method still returns true.
                    m_bFixedModeReady = false;
                }

                bRet = true;
            } while (false);

            return bRet;
        }

        /// <summary>
        /// Clears the edited state: Apply waits for the next edit.
        /// </summary>
        public void ResetStatus()
        {
            // Only Apply is touched; the curve, the slider and the readings keep their values.
            m_applyButton.IsEnabled = false;
        }

        /// <summary>
        /// Takes the new readings of the fans and temperature inputs whose titles are listed.
        /// </summary>
        public bool UpdateHardwareMonitor(List<UserControlData> fanDatas, List<UserControlData> temperatureInputDatas)
        {
            // Only the Values of items already shown are changed. Titles that are not shown are
            // ignored, and a null list skips that kind of reading.
            UpdateValues(m_fanDatas, fanDatas);
            UpdateValues(m_temperatureInputDatas, temperatureInputDatas);
            ShowReadings();

            return true;
        }

        private static RoutedEvent Register(string eventName, Type handlerType)
        {
            // Registering the same name twice for the same owner type fails, so this is called
            // only from the static field initializers.
            return EventManager.RegisterRoutedEvent(eventName, RoutingStrategy.Bubble, handlerType, typeof(SmartFanProductViewAdvancedPanel));
        }

        private static TextBlock ToLabel(string text)
        {
            return new TextBlock() { Text = text, Margin = new Thickness(8, 4, 4, 4), VerticalAlignment = VerticalAlignment.Center };
        }

        private static void AddToGrid(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        private static void UpdateValues(List<UserControlData> shownDatas, List<UserControlData> newDatas)
        {
            if (newDatas == null)
            {
                return;
            }

            foreach (UserControlData newData in newDatas)
            {
                // Items are matched by Title, not by position. With duplicate titles, only the
                // first shown item receives the new Value.
                UserControlData shownData = shownDatas.FirstOrDefault(data => data.Title == newData.Title);

                if (shownData != null)
                {
                    // This writes into the objects that InitializeConfig stored, which are the
                    // same objects as the items in the caller's lists.
                    shownData.Value = newData.Value;
                }
            }
        }

        private void ShowReadings()
        {
            // All fans and then all temperature inputs go on one line, separated by four spaces.
            // Fan values are shown as whole RPM and temperatures with one decimal, for example
            // "Fan 1: 1200 RPM    Input 1: 45.5 °C".
            m_readingsText.Text = string.Join("    ", m_fanDatas.Select(data => string.Format("{0}: {1:0} RPM", data.Title, data.Value))
                                                      .Concat(m_temperatureInputDatas.Select(data => string.Format("{0}: {1:0.0} °C", data.Title, data.Value))));
        }

        private void ShowMode(FanSettingModes newMode)
        {
            // Only the stored mode and the visibility change here. The radio buttons are set by
            // the caller of this method, or by the user's click.
            m_settingMode = newMode;
            m_curveView.Visibility = (newMode == FanSettingModes.Fixed) ? Visibility.Collapsed : Visibility.Visible;
            m_fixedModeView.Visibility = (newMode == FanSettingModes.Fixed) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCurve()
        {
            // A new PointCollection is assigned on each redraw, so the Polyline redraws with the
            // new points.
            PointCollection linePoints = new PointCollection();

            foreach (Point curvePoint in m_curvePoints)
            {
                linePoints.Add(ToCanvas(curvePoint));
            }
            m_curveLine.Points = linePoints;

            foreach (Ellipse marker in m_curveMarkers)
            {
                // Each marker finds its point through the index in its Tag, so only markers need
                // moving; the line is rebuilt from all the points above.
                Point markerPoint = ToCanvas(m_curvePoints[(int)marker.Tag]);

                Canvas.SetLeft(marker, markerPoint.X - (VAL_MARKER_SIZE / 2));
                Canvas.SetTop(marker, markerPoint.Y - (VAL_MARKER_SIZE / 2));
            }
        }

        private static Point ToCanvas(Point curvePoint)
        {
            // Canvas Y grows downward, so duty is subtracted from the height. For example, (50 °C,
            // 40 %) maps to X = 50 / 100 × 400 = 200 and Y = 250 − 40 / 100 × 250 = 150.
            return new Point(curvePoint.X / 100 * VAL_CHART_WIDTH, VAL_CHART_HEIGHT - (curvePoint.Y / 100 * VAL_CHART_HEIGHT));
        }

        /// <summary>
        /// Moves a curve point to the mouse, in whole degrees and percent, keeping the curve
        /// rising: between its neighbours' temperatures and duties. The full-speed point keeps its
        /// duty, and the fan-off point follows the start point's temperature.
        /// </summary>
        private void MoveCurvePoint(int pointIndex, Point canvasPoint)
        {
            // Point 0 moves with point 1, so it cannot bound point 1; (0, 0) is used as the lower
            // bound instead. Point pointIndex + 1 always exists because only points before the
            // last have markers.
            Point lowerPoint = (pointIndex == 1) ? new Point(0, 0) : m_curvePoints[pointIndex - 1];
            Point upperPoint = m_curvePoints[pointIndex + 1];
            // This is the inverse of ToCanvas, rounded to whole units. A captured mouse outside
            // the canvas gives values below 0 or above 100, and the clamp below limits them.
            double temperature = Math.Round(canvasPoint.X / VAL_CHART_WIDTH * 100);
            double duty = Math.Round((VAL_CHART_HEIGHT - canvasPoint.Y) / VAL_CHART_HEIGHT * 100);

            // Example with points (30,0), (30,20), (50,40), (70,100), (100,100): dragging point 2
            // to canvas (260, 100) gives 65 °C and 60 %. The temperature is clamped to 30–70 and
            // the duty to 20–100, so the point becomes (65, 60).
            temperature = Math.Min(Math.Max(temperature, lowerPoint.X), upperPoint.X);
            duty = Math.Min(Math.Max(duty, lowerPoint.Y), upperPoint.Y);
            // The point before the last (the full-speed point) keeps its duty and can move only
            // across temperatures.
            if (pointIndex == m_curvePoints.Count - 2)
            {
                duty = m_curvePoints[pointIndex].Y;
            }

            m_curvePoints[pointIndex] = new Point(temperature, duty);
            if (pointIndex == 1)
            {
                // Point 0 takes point 1's temperature and keeps its own duty, so the line drops
                // straight down at the start temperature.
                m_curvePoints[0] = new Point(temperature, m_curvePoints[0].Y);
            }

            ShowCurve();
        }

        private void CurveMarker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Ellipse marker = (Ellipse)sender;

            // Capturing the mouse keeps the drag going when the pointer leaves the small marker.
            // Handled stops the press from bubbling past the canvas.
            m_dragIndex = (int)marker.Tag;
            marker.CaptureMouse();
            e.Handled = true;
        }

        private void CurveCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragIndex < 0)
            {
                return;
            }

            // Each move redraws the chart at once. Apply is enabled only when the button is
            // released.
            MoveCurvePoint(m_dragIndex, e.GetPosition(m_curveCanvas));
        }

        private void CurveCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_dragIndex < 0)
            {
                return;
            }

            // Marker k belongs to point k + 1, hence the minus one. Apply is enabled after any
            // press and release on a marker, even if the point did not move.
            m_curveMarkers[m_dragIndex - 1].ReleaseMouseCapture();
            m_dragIndex = -1;
            m_applyButton.IsEnabled = true;
        }

        private void FanSpeedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The text follows every value change, including coerced ones and ones made by code,
            // so it always shows the slider's position.
            m_fanSpeedText.Text = string.Format("{0:0} RPM", e.NewValue);

            if (!m_bUpdating)
            {
                m_applyButton.IsEnabled = true;
            }
        }

        private void ModeButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked fires only for the button being checked, so the sender gives the new mode.
            // Clicking the button that is already checked raises nothing.
            FanSettingModes newMode = (sender == m_fixedModeButton) ? FanSettingModes.Fixed : FanSettingModes.Smart;

            if (m_bUpdating)
            {
                return;
            }

            ShowMode(newMode);
            RaiseEvent(new FanSettingModeSelectionChangedRoutedEventArgs(FanSettingModeSelectionChangedEvent, newMode));
        }

        private void FanComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1 (for example while the list is being replaced) raises no
            // event. The event carries the position in the list, not an item Index.
            if (m_bUpdating || (m_fanComboBox.SelectedIndex < 0))
            {
                return;
            }

            FanControlIndexChanged?.Invoke(this, new FanControlIndexChangedEventArgs(m_fanComboBox.SelectedIndex));
        }

        private void TemperatureInputComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bUpdating || (m_temperatureInputComboBox.SelectedIndex < 0))
            {
                return;
            }

            // The chosen item's Index is stored and sent, not its position. For example, items
            // with Index 2 and 5 report 5 when the second item is chosen.
            m_temperatureInputIndex = m_temperatureInputDatas[m_temperatureInputComboBox.SelectedIndex].Index;
            TemperatureInputIndexChanged?.Invoke(this, new TemperatureInputIndexChangedEventArgs(m_temperatureInputIndex));
        }

        private void ProfileGroupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Forwarded without checking m_bUpdating, so selection changes made by code reach the
            // owner too. This is how InitializeConfig and the Add/Delete paths make the owner draw
            // a group.
            RaiseEvent(new SelectionChangedEventArgs(ProfileGroupComboBoxSelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }

        /// <summary>
        /// Adds a group after the highest index, copying the chosen group.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlData selectedGroup = m_profileGroupComboBox.SelectedItem as UserControlData;
            UserControlData newGroup = null;

            if (selectedGroup == null)
            {
                return;
            }

            // Items is never empty here because a group is selected. For example, groups with
            // Index 0, 1 and 3 give the new group Index 4 and the title "Profile 5".
            newGroup = new UserControlData() { Index = m_profileGroupComboBox.Items.Cast<UserControlData>().Max(data => data.Index) + 1 };
            newGroup.Title = "Profile " + (newGroup.Index + 1);

            // Handlers run before the group is added to the list, and the new group is not
            // selected afterwards, so no selection event follows.
            RaiseEvent(new RoutedEventArgs(ProfileGroupComboBoxAddButtonClickEvent, new AddButtonClickRoutedEventArgs(newGroup, selectedGroup)));

            m_profileGroupComboBox.Items.Add(newGroup);
            m_deleteButton.IsEnabled = true;
        }

        /// <summary>
        /// Deletes the chosen group (never the last one) and chooses the first remaining.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            UserControlData selectedGroup = m_profileGroupComboBox.SelectedItem as UserControlData;

            if ((selectedGroup == null) || (m_profileGroupComboBox.Items.Count < 2))
            {
                return;
            }

            // Handlers run while the group is still in the list. Removing the selected item clears
            // the selection, so ProfileGroupComboBoxSelectionChanged is raised once with no
            // AddedItems and then again when the first group is chosen.
            RaiseEvent(new RoutedEventArgs(ProfileGroupComboBoxDeleteButtonClickEvent, new DeleteButtonClickRoutedEventArgs(selectedGroup)));

            m_profileGroupComboBox.Items.Remove(selectedGroup);
            m_profileGroupComboBox.SelectedIndex = 0;
            m_deleteButton.IsEnabled = (m_profileGroupComboBox.Items.Count > 1);
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog fileDialog = new SaveFileDialog() { Filter = "Fan profiles (*.xml)|*.xml" };

            // ShowDialog returns a nullable bool; only an explicit true (the user chose a file)
            // raises the event, so Cancel raises nothing. Nothing is written here; the owner does
            // the saving.
            if (fileDialog.ShowDialog() == true)
            {
                RaiseEvent(new ExportButtonClickRoutedEventArgs(ProfileGroupComboBoxExportButtonClickEvent, fileDialog.FileName));
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog() { Filter = "Fan profiles (*.xml)|*.xml" };

            // As with export, the file is only passed on to the owner. The group list here changes
            // only when the owner calls InitializeConfig again.
            if (fileDialog.ShowDialog() == true)
            {
                RaiseEvent(new ImportButtonClickRoutedEventArgs(ProfileGroupComboBoxImportButtonClickEvent, fileDialog.FileName));
            }
        }

        private void CalibrationListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click uses the currently selected row. With no row selected, nothing is
            // raised.
            TestDataPair selectedData = m_calibrationListView.SelectedItem as TestDataPair;

            if (selectedData == null)
            {
                return;
            }

            RaiseEvent(new TestDataPairRoutedEventArgs(FanTestResultBoxMouseDoubleClickEvent, selectedData));
        }
        #endregion
    }
}
