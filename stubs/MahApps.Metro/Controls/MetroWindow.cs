// Stands in for MahApps.Metro (not served by any registry here): a window with title-bar commands, glow and dialogs.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using MahApps.Metro.Controls.Dialogs;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A Window whose template shows a title bar in the accent colour holding LeftWindowCommands, the
    /// title and RightWindowCommands, the content below it, and above the content a layer that holds
    /// the dialogs DialogManager shows. Its background and foreground are the theme's WhiteColorBrush and
    /// BlackColorBrush. Its border takes GlowBrush while active and NonActiveGlowBrush while not.
    /// </summary>
    public class MetroWindow : Window
    {
        #region Properties
        /// <summary>
        /// Commands at the left of the title bar.
        /// </summary>
        public static readonly DependencyProperty LeftWindowCommandsProperty = DependencyProperty.Register("LeftWindowCommands", typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        /// <summary>
        /// Commands at the right of the title bar.
        /// </summary>
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register("RightWindowCommands", typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty RightWindowCommandsOverlayBehaviorProperty = DependencyProperty.Register("RightWindowCommandsOverlayBehavior", typeof(WindowCommandsOverlayBehavior), typeof(MetroWindow), new PropertyMetadata(WindowCommandsOverlayBehavior.Never));

        public static readonly DependencyProperty WindowButtonCommandsOverlayBehaviorProperty = DependencyProperty.Register("WindowButtonCommandsOverlayBehavior", typeof(WindowCommandsOverlayBehavior), typeof(MetroWindow), new PropertyMetadata(WindowCommandsOverlayBehavior.Never));

        public static readonly DependencyProperty GlowBrushProperty = DependencyProperty.Register("GlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowBrushChanged));

        public static readonly DependencyProperty NonActiveGlowBrushProperty = DependencyProperty.Register("NonActiveGlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowBrushChanged));

        public WindowCommands LeftWindowCommands
        {
            get { return (WindowCommands)GetValue(LeftWindowCommandsProperty); }
            set { SetValue(LeftWindowCommandsProperty, value); }
        }

        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        /// <summary>
        /// How the right commands lie over the content; they always keep to the title bar.
        /// </summary>
        public WindowCommandsOverlayBehavior RightWindowCommandsOverlayBehavior
        {
            get { return (WindowCommandsOverlayBehavior)GetValue(RightWindowCommandsOverlayBehaviorProperty); }
            set { SetValue(RightWindowCommandsOverlayBehaviorProperty, value); }
        }

        /// <summary>
        /// How the minimise / maximise / close buttons lie over the content; they always keep to the frame.
        /// </summary>
        public WindowCommandsOverlayBehavior WindowButtonCommandsOverlayBehavior
        {
            get { return (WindowCommandsOverlayBehavior)GetValue(WindowButtonCommandsOverlayBehaviorProperty); }
            set { SetValue(WindowButtonCommandsOverlayBehaviorProperty, value); }
        }

        /// <summary>
        /// Border brush while the window is active.
        /// </summary>
        public Brush GlowBrush
        {
            get { return (Brush)GetValue(GlowBrushProperty); }
            set { SetValue(GlowBrushProperty, value); }
        }

        /// <summary>
        /// Border brush while the window is not active.
        /// </summary>
        public Brush NonActiveGlowBrush
        {
            get { return (Brush)GetValue(NonActiveGlowBrushProperty); }
            set { SetValue(NonActiveGlowBrushProperty, value); }
        }

        /// <summary>
        /// Settings of the dialogs shown without settings of their own.
        /// </summary>
        public MetroDialogSettings MetroDialogOptions { get; private set; }

        /// <summary>
        /// The layer over the content that holds the shown dialogs.
        /// </summary>
        internal Grid DialogContainer
        {
            get
            {
                if (m_dialogContainer == null)
                {
                    ApplyTemplate();
                }
                return m_dialogContainer;
            }
        }
        #endregion

        #region Fields
        private const string PART_DIALOG_CONTAINER = "PART_MetroActiveDialogContainer";

        private static readonly ControlTemplate m_template = CreateTemplate();

        private Grid m_dialogContainer;
        #endregion

        #region Constructors
        public MetroWindow()
        {
            MetroDialogOptions = new MetroDialogSettings();
            BorderThickness = new Thickness(1);
            Template = m_template;
            SetResourceReference(BackgroundProperty, "WhiteColorBrush");
            SetResourceReference(ForegroundProperty, "BlackColorBrush");

            // A MahApps program has an accent and a theme in force from the start (its App.xaml
            // merges them); one that merged none starts on Blue and Light.
            if (Application.Current != null)
            {
                Tuple<AppTheme, Accent> appStyle = ThemeManager.DetectAppStyle(Application.Current);
                ThemeManager.ChangeAppStyle(Application.Current,
                                            (appStyle.Item2 == null) ? ThemeManager.GetAccent("Blue") : null,
                                            (appStyle.Item1 == null) ? ThemeManager.GetAppTheme("Light") : null);
            }
        }
        #endregion

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_dialogContainer = GetTemplateChild(PART_DIALOG_CONTAINER) as Grid;
        }

        protected override void OnActivated(EventArgs e)
        {
            BorderBrush = GlowBrush;

            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            BorderBrush = NonActiveGlowBrush;

            base.OnDeactivated(e);
        }

        private static void OnGlowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MetroWindow window = (MetroWindow)d;

            window.BorderBrush = window.IsActive ? window.GlowBrush : window.NonActiveGlowBrush;
        }

        private static ControlTemplate CreateTemplate()
        {
            // title bar: left commands, right commands, title in the space left between them
            FrameworkElementFactory leftCommands = new FrameworkElementFactory(typeof(ContentPresenter));
            leftCommands.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(LeftWindowCommandsProperty));
            leftCommands.SetValue(DockPanel.DockProperty, Dock.Left);

            FrameworkElementFactory rightCommands = new FrameworkElementFactory(typeof(ContentPresenter));
            rightCommands.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(RightWindowCommandsProperty));
            rightCommands.SetValue(DockPanel.DockProperty, Dock.Right);

            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(TitleProperty));
            title.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            title.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 8, 0));
            title.SetResourceReference(TextBlock.ForegroundProperty, "IdealForegroundColorBrush");

            FrameworkElementFactory titleBar = new FrameworkElementFactory(typeof(DockPanel));
            titleBar.SetValue(DockPanel.DockProperty, Dock.Top);
            titleBar.SetValue(FrameworkElement.MinHeightProperty, 30.0);
            titleBar.SetResourceReference(Panel.BackgroundProperty, "AccentColorBrush");
            titleBar.AppendChild(leftCommands);
            titleBar.AppendChild(rightCommands);
            titleBar.AppendChild(title);

            // content, and the dialog layer over it (shown only while it holds a dialog)
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));

            SolidColorBrush dimBrush = new SolidColorBrush(Color.FromArgb(0x99, 0x00, 0x00, 0x00));
            dimBrush.Freeze();

            FrameworkElementFactory dialogContainer = new FrameworkElementFactory(typeof(Grid), PART_DIALOG_CONTAINER);
            dialogContainer.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            dialogContainer.SetValue(Panel.BackgroundProperty, dimBrush);

            FrameworkElementFactory contentArea = new FrameworkElementFactory(typeof(Grid));
            contentArea.AppendChild(content);
            contentArea.AppendChild(dialogContainer);

            FrameworkElementFactory layout = new FrameworkElementFactory(typeof(DockPanel));
            layout.AppendChild(titleBar);
            layout.AppendChild(contentArea);

            FrameworkElementFactory adornerDecorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            adornerDecorator.AppendChild(layout);

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(adornerDecorator);

            ControlTemplate ret = new ControlTemplate(typeof(MetroWindow));
            ret.VisualTree = border;
            ret.Seal();

            return ret;
        }
        #endregion
    }
}
