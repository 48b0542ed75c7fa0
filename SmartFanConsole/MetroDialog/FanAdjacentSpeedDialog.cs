/*
 * A MahApps Metro dialog that, once loaded, runs a fan hub adjacent-speed job on a background
 * worker and reports the outcome through a bubbling OperationCompleted routed event.
 * InitializeConfig must be called before the dialog is shown. It stores the hub manager and copies
 * the fan index, device sequence ID and speed into a private FanHubAdjacentSpeed, which Loaded
 * hands to the worker. Each progress report replaces the DataContext with the integer percentage.
 * Both the worker's result and the immediate "not supported" outcome go out as
 * RunWorkerCompletedEventArgs inside the routed event.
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
	public partial class FanAdjacentSpeedDialog : BaseMetroDialog
	{
		/// <summary>
		/// The event bubbles, so a handler on the parent window or any other ancestor also receives
		/// the completion.
		/// </summary>
		public static readonly RoutedEvent OperationCompletedEvent = EventManager.RegisterRoutedEvent("OperationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FanAdjacentSpeedDialog));

		/// <summary>
		/// Defaults to None, which Loaded treats as unsupported, so a dialog shown without a
		/// successful InitializeConfig reports NotSupportedException instead of starting work.
		/// </summary>
		public static readonly DependencyProperty DeviceTypeProperty = DependencyProperty.Register("DeviceType", typeof(ProductDeviceTypes), typeof(FanAdjacentSpeedDialog), new UIPropertyMetadata(ProductDeviceTypes.None));

		public static readonly DependencyProperty IsCancelProperty = DependencyProperty.Register("IsCancel", typeof(bool), typeof(FanAdjacentSpeedDialog), new UIPropertyMetadata(false));

		/// <summary>
		/// This is non-null only while a run is in progress. Loaded starts a worker only when it is
		/// null, and the completed handler clears it, so a second Loaded during a run does not
		/// start another worker.
		/// </summary>
		private BackgroundWorker m_backgroundWorker;

		private IFanControlHubBase m_fanControlHubManager;

		/// <summary>
		/// This stays null until InitializeConfig succeeds with FanHub. Loaded reads its
		/// DeviceSequenceID, which is safe only because DeviceType can become FanHub solely through
		/// that same call.
		/// </summary>
		private FanHubAdjacentSpeed m_fanHubAdjacentSpeed;

		public event RoutedEventHandler OperationCompleted
		{
			add
			{
				base.AddHandler(FanAdjacentSpeedDialog.OperationCompletedEvent, value);
			}
			remove
			{
				base.RemoveHandler(FanAdjacentSpeedDialog.OperationCompletedEvent, value);
			}
		}

		public ProductDeviceTypes DeviceType
		{
			get
			{
				return (ProductDeviceTypes)base.GetValue(FanAdjacentSpeedDialog.DeviceTypeProperty);
			}
			protected set
			{
				base.SetValue(FanAdjacentSpeedDialog.DeviceTypeProperty, value);
			}
		}

		public bool IsCancel
		{
			get
			{
				return (bool)base.GetValue(FanAdjacentSpeedDialog.IsCancelProperty);
			}
			set
			{
				base.SetValue(FanAdjacentSpeedDialog.IsCancelProperty, value);
			}
		}

		public FanAdjacentSpeedDialog(MetroWindow parentWindow)
			: this(parentWindow, null)
		{
		}

		public FanAdjacentSpeedDialog(MetroWindow parentWindow, MetroDialogSettings settings)
			: base(parentWindow, settings)
		{
			this.InitializeComponent();
			this.m_backgroundWorker = null;
			this.m_fanControlHubManager = null;
			this.m_fanHubAdjacentSpeed = null;
			// Work starts when the dialog is loaded into the visual tree, not in the constructor,
			// which leaves time for InitializeConfig to run in between.
			base.Loaded += this.FanAdjacentSpeedDialog_Loaded;
		}

		/// <summary>
		/// Must be called before the dialog is shown, because Loaded reads DeviceType and the hub
		/// manager. Only FanHub returns true; every other type is set to None so
		/// Loaded reports "not supported".
		/// </summary>
		public bool InitializeConfig(ProductDeviceTypes targetProductDeviceType, IFanControlHubBase targetFanControlHubManager, FanHubAdjacentSpeed newFanHubAdjacentSpeed)
		{
			bool result = false;
			switch (targetProductDeviceType)
			{
			case ProductDeviceTypes.FanHub:
				this.DeviceType = targetProductDeviceType;
				this.m_fanControlHubManager = targetFanControlHubManager;
				// The same object is reused across calls. A later InitializeConfig overwrites its
				// three fields instead of allocating a new one, and newFanHubAdjacentSpeed must be
				// non-null or the next line throws.
				if (this.m_fanHubAdjacentSpeed == null)
				{
					this.m_fanHubAdjacentSpeed = new FanHubAdjacentSpeed();
				}
				// Copying the fields, rather than keeping the caller's reference, means later
				// edits to the caller's object do not reach the worker.
				this.m_fanHubAdjacentSpeed.FanControlIndex = newFanHubAdjacentSpeed.FanControlIndex;
				this.m_fanHubAdjacentSpeed.DeviceSequenceID = newFanHubAdjacentSpeed.DeviceSequenceID;
				this.m_fanHubAdjacentSpeed.FanSpeed = newFanHubAdjacentSpeed.FanSpeed;
				result = true;
				break;
			// SensorHub and WirelessCooler behave exactly like the default case: DeviceType
			// becomes None and the result stays false.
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
			// The arguments are result null, Error NotSupportedException and Cancelled false.
			// Handlers can therefore check Error the same way they would for a worker failure.
			RunWorkerCompletedEventArgs e = new RunWorkerCompletedEventArgs(null, new NotSupportedException(), false);
			this.OnOperationCompleted(e);
		}

		protected void OnOperationCompleted(RunWorkerCompletedEventArgs e)
		{
			// Plain RoutedEventArgs carries no payload, so the completion arguments are passed as
			// the routed event's source argument.
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(FanAdjacentSpeedDialog.OperationCompletedEvent, e);
			base.RaiseEvent(routedEventArgs);
		}

		private void FanAdjacentSpeedDialog_Loaded(object sender, RoutedEventArgs e)
		{
			// If DeviceType is FanHub but the hub manager is null, or a worker is already running,
			// nothing starts and no completion event is raised.
			if (this.DeviceType == ProductDeviceTypes.FanHub)
			{
				if (this.m_fanControlHubManager != null && this.m_backgroundWorker == null)
				{
					// The worker receives the sequence ID at construction and the whole
					// adjacent-speed object as its RunWorkerAsync argument.
					this.m_backgroundWorker = new FanHubAdjacentSpeedBackgroundWorker(this.m_fanControlHubManager, this.m_fanHubAdjacentSpeed.DeviceSequenceID);
					this.m_backgroundWorker.WorkerSupportsCancellation = true;
					this.m_backgroundWorker.WorkerReportsProgress = true;
					this.m_backgroundWorker.ProgressChanged += this.FanHubAdjacentSpeedBackgroundWorker_ProgressChanged;
					this.m_backgroundWorker.RunWorkerCompleted += this.FanHubAdjacentSpeedBackgroundWorker_RunWorkerCompleted;
					this.m_backgroundWorker.RunWorkerAsync(this.m_fanHubAdjacentSpeed);
				}
			}
			else
			{
				this.OnNotSupported();
			}
		}

		private void FanHubAdjacentSpeedBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// BackgroundWorker raises this on the context that started it, so the UI-thread
			// DataContext can be set directly. For example, ReportProgress(40) makes the
			// DataContext the int 40.
			base.DataContext = e.ProgressPercentage;
		}

		private void FanHubAdjacentSpeedBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The field is cleared before raising, so a later Loaded can start a fresh run.
			this.m_backgroundWorker = null;
			this.OnOperationCompleted(e);
		}
	}
}
