/*
 * Shows a cancellable dialog that runs fan calibration for one fan hub device on a background
 * worker. InitializeConfig must be called before the dialog loads, to store the hub manager and
 * the device sequence ID. Loaded then starts FanHubCalibrationBackgroundWorker with no argument,
 * and each progress report replaces the DataContext with the percentage. On completion the cancel
 * button is disabled and a bubbling OperationCompleted event carries the worker's
 * RunWorkerCompletedEventArgs. Device types other than FanHub complete at once with a
 * NotSupportedException.
 */
using Norrano.Metro.SmartFan;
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
	public partial class FanCalibrationDialog : BaseMetroDialog
	{
		/// <summary>
		/// This is a bubbling event, so ancestors of the dialog, such as the parent window, also
		/// receive it.
		/// </summary>
		public static readonly RoutedEvent OperationCompletedEvent = EventManager.RegisterRoutedEvent("OperationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FanCalibrationDialog));

		public static readonly DependencyProperty DeviceTypeProperty = DependencyProperty.Register("DeviceType", typeof(ProductDeviceTypes), typeof(FanCalibrationDialog), new UIPropertyMetadata(ProductDeviceTypes.None));

		public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register("IsCancel", typeof(bool), typeof(FanCalibrationDialog), new UIPropertyMetadata(false));

		/// <summary>
		/// This is non-null only during a run. Loaded uses it to avoid starting twice, and
		/// CancelWork uses it to find the job to cancel.
		/// </summary>
		private BackgroundWorker m_backgroundWorker;

		private IFanControlHubBase m_fanControlHubManager;

		public event RoutedEventHandler OperationCompleted
		{
			add
			{
				base.AddHandler(FanCalibrationDialog.OperationCompletedEvent, value);
			}
			remove
			{
				base.RemoveHandler(FanCalibrationDialog.OperationCompletedEvent, value);
			}
		}

		public ProductDeviceTypes DeviceType
		{
			get
			{
				return (ProductDeviceTypes)base.GetValue(FanCalibrationDialog.DeviceTypeProperty);
			}
			protected set
			{
				base.SetValue(FanCalibrationDialog.DeviceTypeProperty, value);
			}
		}

		/// <summary>
		/// This is a plain auto-property. The worker copies it at construction, so changing it
		/// after Loaded has no effect on a run already in progress.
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
				return (bool)base.GetValue(FanCalibrationDialog.IsCancelProperty);
			}
			set
			{
				base.SetValue(FanCalibrationDialog.IsCancelProperty, value);
			}
		}

		public FanCalibrationDialog(MetroWindow parentWindow)
			: this(parentWindow, null)
		{
		}

		public FanCalibrationDialog(MetroWindow parentWindow, MetroDialogSettings settings)
			: base(parentWindow, settings)
		{
			this.InitializeComponent();
			this.m_backgroundWorker = null;
			// Calibration is deferred to Loaded, so InitializeConfig can be called between
			// construction and showing the dialog.
			base.Loaded += this.FanCalibrationDialog_Loaded;
		}

		/// <summary>
		/// Must run before the dialog loads. Only FanHub returns true and stores the
		/// hub and sequence ID; other types become None, which leads to a "not supported"
		/// completion on Loaded.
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
			// Result null, Error NotSupportedException and Cancelled false match the shape of a
			// failed worker run.
			RunWorkerCompletedEventArgs e = new RunWorkerCompletedEventArgs(null, new NotSupportedException(), false);
			this.OnOperationCompleted(e);
		}

		protected void OnOperationCompleted(RunWorkerCompletedEventArgs e)
		{
			// The completion arguments ride as the routed event's source argument, because
			// RoutedEventArgs has no payload property.
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(FanCalibrationDialog.OperationCompletedEvent, e);
			base.RaiseEvent(routedEventArgs);
		}

		/// <summary>
		/// CancelAsync only requests a stop. The worker has to observe CancellationPending, and the
		/// outcome still arrives through RunWorkerCompleted. When no run is active the field is
		/// null and nothing happens.
		/// </summary>
		private void CancelWork(object sender, RoutedEventArgs e)
		{
			if (this.m_backgroundWorker != null)
			{
				this.m_backgroundWorker.CancelAsync();
			}
		}

		private void FanCalibrationDialog_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.DeviceType == ProductDeviceTypes.FanHub)
			{
				// When the hub manager is null or a run is already active, Loaded neither starts
				// work nor raises a completion.
				if (this.m_fanControlHubManager != null && this.m_backgroundWorker == null)
				{
					// The hub and the sequence ID go to the worker's constructor. RunWorkerAsync
					// below therefore passes no argument.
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
			// Progress events are marshalled to the UI context, so the DataContext becomes the raw
			// int; for example, 75 after ReportProgress(75).
			base.DataContext = e.ProgressPercentage;
		}

		private void FanCalibrationBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Clearing the field first makes later cancel clicks no-ops and lets a later Loaded
			// start again.
			this.m_backgroundWorker = null;
			// Nothing is left to cancel, and nothing in this class enables the button again.
			this.cancelButton.IsEnabled = false;
			this.OnOperationCompleted(e);
		}
	}
}
