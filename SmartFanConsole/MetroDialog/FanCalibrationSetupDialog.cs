/*
 * Runs a two-stage job for one fan hub device: calibration on one background worker, then an
 * easy-profile setup in Best mode on a second worker. InitializeConfig must be called before the
 * dialog loads, to store the hub manager and the sequence ID. Loaded starts calibration, and the
 * cancel button can stop only that first stage. When calibration completes, the profile stage
 * starts whatever the calibration outcome was, provided the type is still FanHub and the hub
 * manager is set. OperationCompleted then carries the profile stage's result; otherwise it carries
 * the calibration result directly. Progress reports from calibration replace the DataContext with
 * the percentage.
 */
using Norrano.Metro.SmartFan;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using SmartFanConsole.MetroDialog.FanHub;
using Norrano.EnvironmentControl.Common;
using Norrano.FanHub.Devices;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Effects;

namespace SmartFanConsole.MetroDialog
{
	public partial class FanCalibrationSetupDialog : BaseMetroDialog
	{
		public static readonly RoutedEvent OperationCompletedEvent = EventManager.RegisterRoutedEvent("OperationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FanCalibrationSetupDialog));

		public static readonly DependencyProperty DeviceTypeProperty = DependencyProperty.Register("DeviceType", typeof(ProductDeviceTypes), typeof(FanCalibrationSetupDialog), new UIPropertyMetadata(ProductDeviceTypes.None));

		public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register("IsCancel", typeof(bool), typeof(FanCalibrationSetupDialog), new UIPropertyMetadata(false));

		/// <summary>
		/// This is the calibration-stage worker and the only one CancelWork can reach. It is
		/// non-null only while calibration runs.
		/// </summary>
		private BackgroundWorker m_backgroundWorker;

		/// <summary>
		/// This is the profile-stage worker. It is created without cancellation or progress
		/// support, so it leaves the DataContext and the cancel button untouched.
		/// </summary>
		private BackgroundWorker m_easyProfileBackgroundWorker;

		private IFanControlHubBase m_fanControlHubManager;

		public event RoutedEventHandler OperationCompleted
		{
			add
			{
				base.AddHandler(FanCalibrationSetupDialog.OperationCompletedEvent, value);
			}
			remove
			{
				base.RemoveHandler(FanCalibrationSetupDialog.OperationCompletedEvent, value);
			}
		}

		public ProductDeviceTypes DeviceType
		{
			get
			{
				return (ProductDeviceTypes)base.GetValue(FanCalibrationSetupDialog.DeviceTypeProperty);
			}
			protected set
			{
				base.SetValue(FanCalibrationSetupDialog.DeviceTypeProperty, value);
			}
		}

		/// <summary>
		/// The value is read again when calibration completes, for both the profile config and the
		/// profile worker. A change made mid-run therefore affects the second stage but not the
		/// first.
		/// </summary>
		public uint DeviceSequenceID
		{
			get;
			set;
		}

		public bool IsCancel
		{
			get
			{
				return (bool)base.GetValue(FanCalibrationSetupDialog.IsCancelProperty);
			}
			set
			{
				base.SetValue(FanCalibrationSetupDialog.IsCancelProperty, value);
			}
		}

		public FanCalibrationSetupDialog(MetroWindow parentWindow)
			: this(parentWindow, null)
		{
		}

		public FanCalibrationSetupDialog(MetroWindow parentWindow, MetroDialogSettings settings)
			: base(parentWindow, settings)
		{
			this.InitializeComponent();
			this.m_backgroundWorker = null;
			this.m_easyProfileBackgroundWorker = null;
			base.Loaded += this.FanCalibrationSetupDialog_Loaded;
		}

		/// <summary>
		/// Only FanHub stores the hub and the sequence ID and returns true. Every other type sets
		/// DeviceType to None, which makes Loaded complete with NotSupportedException.
		/// </summary>
		public bool InitializeConfig(ProductDeviceTypes targetProductDeviceType, IFanControlHubBase targetFanControlHubManager, uint targetDeviceSequenceID)
		{
			bool result = false;
			switch (targetProductDeviceType)
			{
			case ProductDeviceTypes.FanHub:
				this.DeviceType = targetProductDeviceType;
				this.DeviceSequenceID = targetDeviceSequenceID;
				this.m_fanControlHubManager = targetFanControlHubManager;
				result = true;
				break;
			case ProductDeviceTypes.SensorHub:
				this.DeviceType = ProductDeviceTypes.None;
				break;
			case ProductDeviceTypes.WirelessCooler:
				this.DeviceType = ProductDeviceTypes.None;
				break;
			default:
				this.DeviceType = ProductDeviceTypes.None;
				break;
			}
			return result;
		}

		protected void OnNotSupported()
		{
			RunWorkerCompletedEventArgs e = new RunWorkerCompletedEventArgs(null, new NotSupportedException(), false);
			this.OnOperationCompleted(e);
		}

		protected void OnOperationCompleted(RunWorkerCompletedEventArgs e)
		{
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(FanCalibrationSetupDialog.OperationCompletedEvent, e);
			base.RaiseEvent(routedEventArgs);
		}

		/// <summary>
		/// Once calibration has completed this field is null, so a click during the profile stage
		/// does nothing.
		/// </summary>
		private void CancelWork(object sender, RoutedEventArgs e)
		{
			if (this.m_backgroundWorker != null)
			{
				this.m_backgroundWorker.CancelAsync();
			}
		}

		private void FanCalibrationSetupDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.DeviceType == ProductDeviceTypes.FanHub)
			{
				// If the hub manager is null or calibration is already running, nothing starts and
				// no event is raised.
				if (this.m_fanControlHubManager != null && this.m_backgroundWorker == null)
				{
					this.m_backgroundWorker = new FanHubCalibrationBackgroundWorker(this.m_fanControlHubManager, this.DeviceSequenceID);
					this.m_backgroundWorker.WorkerSupportsCancellation = true;
					this.m_backgroundWorker.WorkerReportsProgress = true;
					this.m_backgroundWorker.ProgressChanged += this.FanCalibrationBackgroundWorker_ProgressChanged;
					this.m_backgroundWorker.RunWorkerCompleted += this.FanCalibrationBackgroundWorker_RunWorkerCompleted;
					this.m_backgroundWorker.RunWorkerAsync();
				}
			}
			else
			{
				this.OnNotSupported();
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.CancelWork(sender, e);
		}

		private void FanCalibrationBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.DataContext = e.ProgressPercentage;
		}

		private void FanCalibrationBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The config is built before branching, but it is used only when the profile stage
			// actually starts.
			FanHubEasyProfileConfig fanHubEasyProfileConfig = new FanHubEasyProfileConfig();
			fanHubEasyProfileConfig.DeviceSequenceID = this.DeviceSequenceID;
			fanHubEasyProfileConfig.Mode = SmartFanBasicModes.Best;
			// The button is disabled here because the next stage cannot be cancelled.
			this.cancelButton.IsEnabled = false;
			// DeviceType and the hub manager are checked again because InitializeConfig may have
			// changed them during calibration. In either fallback branch the calibration result is
			// raised as the final outcome.
			if (this.DeviceType == ProductDeviceTypes.FanHub)
			{
				if (this.m_fanControlHubManager != null)
				{
					this.m_easyProfileBackgroundWorker = new FanHubEasyProfileBackgroundWorker(this.m_fanControlHubManager, this.DeviceSequenceID);
					this.m_easyProfileBackgroundWorker.WorkerSupportsCancellation = false;
					this.m_easyProfileBackgroundWorker.WorkerReportsProgress = false;
					this.m_easyProfileBackgroundWorker.RunWorkerCompleted += this.FanHubEasyProfileBackgroundWorker_RunWorkerCompleted;
					// The worker gets the sequence ID in its constructor and the full config as
					// its argument.
					this.m_easyProfileBackgroundWorker.RunWorkerAsync(fanHubEasyProfileConfig);
				}
				else
				{
					this.OnOperationCompleted(e);
				}
			}
			else
			{
				this.OnOperationCompleted(e);
			}
			// The field is cleared after the branch, whether or not a profile stage was started.
			this.m_backgroundWorker = null;
		}

		private void FanHubEasyProfileBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.cancelButton.IsEnabled = false;
			// Handlers see only the profile stage's arguments here. The calibration result was not
			// forwarded.
			this.OnOperationCompleted(e);
			this.m_easyProfileBackgroundWorker = null;
		}
	}
}
