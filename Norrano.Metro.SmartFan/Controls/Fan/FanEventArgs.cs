using System;
using System.Collections.Generic;
using System.Windows;
using Norrano.Metro.SmartFan.Controls;

namespace Norrano.Metro.SmartFan.Controls.Fan
{
    /// <summary>
    /// Carries the fan channel the user chose.
    /// </summary>
    public class FanControlIndexChangedEventArgs : EventArgs
    {
        public FanControlIndexChangedEventArgs(int newIndex)
        {
            NewIndex = newIndex;
        }

        public int NewIndex { get; private set; }
    }

    /// <summary>
    /// Carries the temperature input the user chose (its selection number, the item's Index).
    /// </summary>
    public class TemperatureInputIndexChangedEventArgs : EventArgs
    {
        public TemperatureInputIndexChangedEventArgs(int newIndex)
        {
            NewIndex = newIndex;
        }

        public int NewIndex { get; private set; }
    }

    /// <summary>
    /// Carries the mode the user switched to.
    /// </summary>
    public class FanSettingModeSelectionChangedRoutedEventArgs : RoutedEventArgs
    {
        public FanSettingModeSelectionChangedRoutedEventArgs(RoutedEvent routedEvent, FanSettingModes newMode)
            : base(routedEvent)
        {
            NewMode = newMode;
        }

        public FanSettingModes NewMode { get; private set; }
    }

    /// <summary>
    /// Carries the calibration row the user double-clicked.
    /// </summary>
    public class TestDataPairRoutedEventArgs : RoutedEventArgs
    {
        public TestDataPairRoutedEventArgs(RoutedEvent routedEvent, TestDataPair newData)
            : base(routedEvent)
        {
            NewData = newData;
        }

        public TestDataPair NewData { get; private set; }
    }

    /// <summary>
    /// A new profile group (AddedItems) and the group whose curves it copies (RemovedItems).
    /// It travels as the OriginalSource of the panel's ProfileGroupComboBoxAddButtonClick.
    /// </summary>
    public class AddButtonClickRoutedEventArgs : RoutedEventArgs
    {
        public AddButtonClickRoutedEventArgs(UserControlData addedItem, UserControlData removedItem)
        {
            AddedItems = new List<UserControlData>() { addedItem };
            RemovedItems = new List<UserControlData>() { removedItem };
        }

        public List<UserControlData> AddedItems { get; private set; }

        public List<UserControlData> RemovedItems { get; private set; }
    }

    /// <summary>
    /// The profile group to delete (RemovedItems). It travels as the OriginalSource of the
    /// panel's ProfileGroupComboBoxDeleteButtonClick.
    /// </summary>
    public class DeleteButtonClickRoutedEventArgs : RoutedEventArgs
    {
        public DeleteButtonClickRoutedEventArgs(UserControlData removedItem)
        {
            RemovedItems = new List<UserControlData>() { removedItem };
        }

        public List<UserControlData> RemovedItems { get; private set; }
    }

    /// <summary>
    /// The file the user chose to export the profiles to.
    /// </summary>
    public class ExportButtonClickRoutedEventArgs : RoutedEventArgs
    {
        public ExportButtonClickRoutedEventArgs(RoutedEvent routedEvent, string fileName)
            : base(routedEvent)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

    /// <summary>
    /// The file the user chose to import the profiles from.
    /// </summary>
    public class ImportButtonClickRoutedEventArgs : RoutedEventArgs
    {
        public ImportButtonClickRoutedEventArgs(RoutedEvent routedEvent, string fileName)
            : base(routedEvent)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
