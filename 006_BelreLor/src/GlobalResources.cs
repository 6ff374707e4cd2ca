/*
 * Holds static delegates for common UI tasks that worker threads can pass to Dispatcher.Invoke.
 * They show, collapse or enable an element while ignoring any exception, report an error through
 * ExceptionWindow after hiding an optional element, and ask a yes/no question in a MessageBox.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using BelreLor.Properties;

namespace BelreLor
{
    class GlobalResources
    {
        #region Fields - Ui Functions

        internal static Action<UIElement> ShowUIElement = element =>
        {
            try { element.Visibility = Visibility.Visible; }
            catch { }
        };

        internal static Action<UIElement> HideUIElement = element =>
        {
            try { element.Visibility = Visibility.Collapsed; }
            catch { }
        };

        internal static Action<UIElement, bool> setUIElementEnabled = (element, isEnabled) =>
        {
            try { element.IsEnabled = isEnabled; }
            catch { }
        };

        /// <summary>
        /// A null element skips the hide step, so a worker thread can report an error without
        /// touching any control.
        /// </summary>
        internal static Action<UIElement, string, Exception> ShowError = (element, message, exception) =>
        {
            if (element != null)
                HideUIElement(element);
            ExceptionWindow.ShowException(message, exception);
        };

        internal static Action<string> ShowMessage = message =>
        {
            ExceptionWindow.ShowMessage(message);
        };

        internal static Func<string, MessageBoxResult> ShowConfirmation = message =>
        {
            return MessageBox.Show(message, "", MessageBoxButton.YesNo);
        };

        #endregion
    }
}
