/*
 * Runs a fixed-PWM operation on a fan hub while the dialog is shown, then reports the outcome to
 * enclosing elements. The caller must call InitializeConfig before the dialog loads, because the
 * Loaded handler branches on DeviceType and reads the stored manager and parameter. Loaded starts
 * a background worker with the parameter copy. Worker progress becomes the DataContext.
 * Completion, or an unsupported device type, is raised as the bubbling OperationCompleted event,
 * with a RunWorkerCompletedEventArgs as the event's source.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


using Norrano.Metro.SmartFan;
using Norrano.EnvironmentControl.Common;
using Norrano.FanHub.Devices;
using SmartFanConsole.MetroDialog.FanHub;

namespace SmartFanConsole.MetroDialog
{
    /// <summary>
    /// FanFixedPwmDialog.xaml 的互動邏輯
    /// </summary>
    public partial class FanFixedPwmDialog : MahApps.Metro.Controls.Dialogs.BaseMetroDialog
    {
        #region Constructor

        /// <summary>
        /// Passes null settings, so the base dialog gets no custom MetroDialogSettings.
        /// </summary>
        public FanFixedPwmDialog(MahApps.Metro.Controls.MetroWindow parentWindow)
            : this(parentWindow, null)
        {
        }

        public FanFixedPwmDialog(MahApps.Metro.Controls.MetroWindow parentWindow, MahApps.Metro.Controls.Dialogs.MetroDialogSettings settings)
            : base(parentWindow, settings)
        {
            InitializeComponent();

            m_backgroundWorker = null;
            m_fanControlHubManager = null;
            m_setupParameter = null;

            // Work starts from Loaded rather than here, so InitializeConfig can still be called
            // between construction and showing the dialog.
            this.Loaded += new RoutedEventHandler(FanFixedPwmDialog_Loaded);
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Set only while an operation runs. The completion handler clears it, which lets a later
        /// Loaded start a new run.
        /// </summary>
        private BackgroundWorker m_backgroundWorker;
        private IFanControlHubBase m_fanControlHubManager;

        /// <summary>
        /// The dialog's own copy of the caller's parameters. It is created on the first FanHub
        /// InitializeConfig and overwritten field by field on later calls.
        /// </summary>
        private FanHubFixedPwm m_setupParameter;

        #endregion

        #region Routed Event

        /// <summary>
        /// Bubbling lets a parent window handle completion without holding a reference to the
        /// dialog.
        /// </summary>
        public static readonly RoutedEvent OperationCompletedEvent = EventManager.RegisterRoutedEvent("OperationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FanFixedPwmDialog));

        public event RoutedEventHandler OperationCompleted
        {
            // RoutedEvent wrapper is for programming simplicity.
            
            add { AddHandler(OperationCompletedEvent, value); }
            remove { RemoveHandler(OperationCompletedEvent, value); }
        }

        #endregion

        #region Public Properties & methods

        /// <summary>
        /// Defaults to None, and only InitializeConfig sets it. Loaded reports NotSupported for any
        /// value other than FanHub.
        /// </summary>
        public ProductDeviceTypes DeviceType
        {
            get { return (ProductDeviceTypes)GetValue(DeviceTypeProperty); }
            protected set { SetValue(DeviceTypeProperty, value); }
        }
        public static readonly DependencyProperty DeviceTypeProperty =
            DependencyProperty.Register("DeviceType", typeof(ProductDeviceTypes), typeof(FanFixedPwmDialog), new UIPropertyMetadata(ProductDeviceTypes.None));

        /// <summary>
        /// Returns true only for FanHub. Any other type sets DeviceType to None and returns false,
        /// leaving the previously stored manager and parameter in place. For FanHub,
        /// newSetupParameter must be non-null because its fields are read directly.
        /// </summary>
        public bool InitializeConfig(ProductDeviceTypes targetProductDeviceType, IFanControlHubBase targetFanControlHubManager, FanHubFixedPwm newSetupParameter)
        {
            bool bRet = false;

            switch (targetProductDeviceType)
            {
                case ProductDeviceTypes.FanHub:
                    {
                        DeviceType = targetProductDeviceType;
                        m_fanControlHubManager = targetFanControlHubManager;

                        if (null == m_setupParameter)
                        {
                            m_setupParameter = new FanHubFixedPwm();
                        }
                        // Copying the values, rather than keeping the caller's object, means later
                        // edits by the caller do not reach the running operation.
                        m_setupParameter.FanControlIndex = newSetupParameter.FanControlIndex;
                        m_setupParameter.DeviceSequenceID = newSetupParameter.DeviceSequenceID;

                        m_setupParameter.FanSpeed = newSetupParameter.FanSpeed;
                        m_setupParameter.FanPwmPercetage = newSetupParameter.FanPwmPercetage;

                        bRet = true;
                    }
                    break;
                default:
                    DeviceType = ProductDeviceTypes.None;
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Hands out a clone so the caller cannot alter the stored parameter. The result is null
        /// until a FanHub InitializeConfig has run.
        /// </summary>
        public void GetParameter(out FanHubFixedPwm pCurrentParameter)
        {
            pCurrentParameter = null;
            if (null == m_setupParameter)
            {
                return ;
            }

            pCurrentParameter = (FanHubFixedPwm)m_setupParameter.Clone();
        }

        public bool IsCancel
        {
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }
        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.Register("IsCancel", typeof(bool), typeof(FanFixedPwmDialog), new UIPropertyMetadata(false));

        protected void OnNotSupported()
        {
            // Uses the same argument shape as a worker completion (no result, a
            // NotSupportedException as Error, not cancelled), so listeners handle both cases
            // alike.
            RunWorkerCompletedEventArgs args = new RunWorkerCompletedEventArgs(null, new NotSupportedException(), false);
            OnOperationCompleted(args);
        }

        protected void OnOperationCompleted(RunWorkerCompletedEventArgs e)
        {
            // The completion args go in the source slot, so handlers read them from the routed
            // args' source and cast to RunWorkerCompletedEventArgs.
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(FanFixedPwmDialog.OperationCompletedEvent, e);

            RaiseEvent(routedEventArgs);
        }

        #endregion

        #region Private Event Function

        void FanFixedPwmDialog_Loaded(object sender, RoutedEventArgs e)
        {
            switch (DeviceType)
            {
                case ProductDeviceTypes.FanHub:
                    {
                        // The null-worker guard stops a second Loaded from starting a parallel run
                        // while one is still active.
                        if ((null != m_fanControlHubManager) && (null == m_backgroundWorker))
                        {
                            m_backgroundWorker = new FanHubFixedPwmBackgroundWorker(
                                                                   m_fanControlHubManager, 
                                                                    m_setupParameter.DeviceSequenceID);

                            m_backgroundWorker.WorkerSupportsCancellation = true;
                            m_backgroundWorker.WorkerReportsProgress = true;
                            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(FanHubFixedPwmBackgroundWorker_ProgressChanged);
                            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FanHubFixedPwmBackgroundWorker_RunWorkerCompleted);

                            // The parameter object reaches the worker's DoWork as its argument.
                            m_backgroundWorker.RunWorkerAsync(m_setupParameter);
                        }
                    }
                    break;
                default:
                    OnNotSupported();
                    break;
            }
        }
        
        void FanHubFixedPwmBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The raw integer percentage becomes the DataContext, so bindings see a plain number.
            this.DataContext = e.ProgressPercentage;            
        }

        void FanHubFixedPwmBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The field is cleared before the event is raised, so a handler that reloads the
            // dialog can start a new worker.
            m_backgroundWorker = null;
            OnOperationCompleted( e );
        }
        #endregion

    }
}
