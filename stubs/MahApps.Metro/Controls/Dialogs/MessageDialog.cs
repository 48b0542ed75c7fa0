// Stands in for MahApps.Metro (not served by any registry here): the dialog behind DialogManager.ShowMessageAsync.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// A title, a message and the buttons of a MessageDialogStyle; reports the one pressed.
    /// </summary>
    internal class MessageDialog : BaseMetroDialog
    {
        #region Fields
        private readonly TaskCompletionSource<MessageDialogResult> m_buttonPressed = new TaskCompletionSource<MessageDialogResult>();
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the dialog; Affirmative, the only style, gives it one button with the settings'
        /// AffirmativeButtonText, pressed also by Enter.
        /// </summary>
        internal MessageDialog(MetroWindow owningWindow, MetroDialogSettings settings, string title, string message)
            : base(owningWindow, settings)
        {
            StackPanel layout = new StackPanel();

            layout.Children.Add(new TextBlock() { Text = title, FontSize = 20, TextWrapping = TextWrapping.Wrap });
            layout.Children.Add(new TextBlock() { Text = message, Margin = new Thickness(0, 10, 0, 10), TextWrapping = TextWrapping.Wrap });

            Button affirmativeButton = new Button()
            {
                Content = DialogSettings.AffirmativeButtonText,
                IsDefault = true,
                MinWidth = 80,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            affirmativeButton.Click += (sender, e) => m_buttonPressed.TrySetResult(MessageDialogResult.Affirmative);
            layout.Children.Add(affirmativeButton);

            Content = layout;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Completes with the button the user pressed.
        /// </summary>
        internal Task<MessageDialogResult> WaitForButtonPressAsync()
        {
            return m_buttonPressed.Task;
        }
        #endregion
    }
}
