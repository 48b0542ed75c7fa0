// Stands in for MahApps.Metro (not served by any registry here): shows and hides dialogs inside a MetroWindow.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Shows dialogs on the layer a MetroWindow keeps over its content, and takes them off again.
    /// </summary>
    public static class DialogManager
    {
        #region Fields
        private static readonly Duration m_fadeDuration = new Duration(TimeSpan.FromMilliseconds(200));
        #endregion

        #region Methods
        /// <summary>
        /// Puts the dialog over the window's content; completes once it is loaded and, with AnimateShow,
        /// faded in.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog)
        {
            TaskCompletionSource<object> ret = new TaskCompletionSource<object>();
            RoutedEventHandler loadedHandler = null;

            loadedHandler = (sender, e) =>
            {
                dialog.Loaded -= loadedHandler;

                // a dialog its own Loaded handler already took off again counts as shown
                if (dialog.DialogSettings.AnimateShow && dialog.Parent != null)
                {
                    Fade(dialog, 0.0, 1.0, () => ret.TrySetResult(null));
                }
                else
                {
                    ret.TrySetResult(null);
                }
            };
            dialog.Loaded += loadedHandler;

            dialog.BeginAnimation(UIElement.OpacityProperty, null);
            window.DialogContainer.Children.Add(dialog);
            window.DialogContainer.Visibility = Visibility.Visible;

            return ret.Task;
        }

        /// <summary>
        /// Takes the dialog off the window, after fading it out with AnimateHide; completes when its
        /// Unloaded has followed.
        /// </summary>
        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog)
        {
            TaskCompletionSource<object> ret = new TaskCompletionSource<object>();
            RoutedEventHandler unloadedHandler = null;

            do
            {
                // not shown (or already hidden): nothing to take off, no Unloaded to wait for
                if (dialog.Parent != window.DialogContainer)
                {
                    ret.TrySetResult(null);
                    break;
                }

                unloadedHandler = (sender, e) =>
                {
                    dialog.Unloaded -= unloadedHandler;
                    ret.TrySetResult(null);
                };
                dialog.Unloaded += unloadedHandler;

                if (dialog.DialogSettings.AnimateHide)
                {
                    Fade(dialog, 1.0, 0.0, () => RemoveDialog(window, dialog));
                }
                else
                {
                    RemoveDialog(window, dialog);
                }
            } while (false);

            return ret.Task;
        }

        /// <summary>
        /// Shows a message with the buttons of the style; completes with the one pressed, once the
        /// dialog is hidden again.
        /// </summary>
        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style, MetroDialogSettings settings)
        {
            MessageDialog dialog = new MessageDialog(window, settings, title, message);

            await window.ShowMetroDialogAsync(dialog);

            MessageDialogResult ret = await dialog.WaitForButtonPressAsync();

            await window.HideMetroDialogAsync(dialog);

            return ret;
        }

        private static void RemoveDialog(MetroWindow window, BaseMetroDialog dialog)
        {
            window.DialogContainer.Children.Remove(dialog);
            dialog.BeginAnimation(UIElement.OpacityProperty, null);

            if (window.DialogContainer.Children.Count == 0)
            {
                window.DialogContainer.Visibility = Visibility.Collapsed;
            }
        }

        private static void Fade(BaseMetroDialog dialog, double from, double to, Action completed)
        {
            DoubleAnimation animation = new DoubleAnimation(from, to, m_fadeDuration);

            animation.Completed += (sender, e) => completed();
            dialog.BeginAnimation(UIElement.OpacityProperty, animation);
        }
        #endregion
    }
}
