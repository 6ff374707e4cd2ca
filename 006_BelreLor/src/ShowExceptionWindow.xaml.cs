/*
 * A WPF dialog that shows a plain message, an exception's details, or both. The static helpers
 * build the window through one of the constructors and show it modally. Each constructor stores
 * the message and/or exception and sets the resource culture from settings. When the window loads,
 * InitGui fills the localized labels, flattens the exception chain into one line, and hides
 * whichever section has no data. The expander handlers then show or hide the message and
 * stack-trace text as the user opens or closes them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using BelreLor.Properties;
using Forms = System.Windows.Forms;
using System.Web;

namespace BelreLor
{
    public partial class ExceptionWindow : WccWindow
    {
        public ExceptionWindow(Exception exception)
        {
            Exception = exception;
            InitializeComponent();
            // This runs after InitializeComponent but before Loaded, so the labels that InitGui
            // reads from resources use this culture.
            Properties.Resources.Culture = new CultureInfo(Settings.Default.UsedCulture);
        }

        public ExceptionWindow(string msg)
        {
            Message = msg;
            InitializeComponent();
            Properties.Resources.Culture = new CultureInfo(Settings.Default.UsedCulture);
        }

        public ExceptionWindow(string msg, Exception exception)
        {
            Message = msg;
            Exception = exception;
            InitializeComponent();
            Properties.Resources.Culture = new CultureInfo(Settings.Default.UsedCulture);
        }
   
        #region Properties

        private Exception Exception
        {
            get;
            set;
        }

        private String Message
        {
            get;
            set;
        }

        #endregion

        #region Events

        #region Okbutton

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region ExceptionWindow

        private void ExceptionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
        }

        #endregion

        #region Expander

        private void InitGui()
        {
            okButton.Content = Properties.Resources.OkButton;
            Title = Properties.Resources.ExceptionWindow_Title;

            messageExpander.Header = Properties.Resources.ExceptionWindow_MessageExpanderHeader;
            stackTraceExpander.Header = Properties.Resources.ExceptionWindow_StackTraceExpanderHeader;

            string messages = null;
            if (Exception != null)
            {
                var messageList = new List<string>();
                var exception = Exception;
                messageList.Add(exception.Message);
                while (exception.InnerException != null)
                {
                    // Each inner message is checked against the outermost message, not the
                    // previous one. For example, outer "Save failed: disk full" with inner "disk
                    // full" yields only the outer text. The walk continues either way, so deeper
                    // messages are still checked.
                    if ( !Exception.Message.Contains(exception.InnerException.Message))
                    {
                        messageList.Add(exception.InnerException.Message);
                    }
                    exception = exception.InnerException;
                }
                // The result is one line, such as "A | B | C", listed from the outermost message
                // to the innermost.
                messages = String.Join(" | ", messageList.ToArray());
            }


            exceptionTextBlock.Visibility = Message != null ? Visibility.Visible : Visibility.Collapsed;
            // HTML entities in the message are decoded, so "&amp;" is shown as "&".
            exceptionTextBlock.Text = Message != null ? HttpUtility.HtmlDecode(Message) : "";

            // The details panel appears only when an exception was given. With only a message, the
            // dialog shows just the text block.
            exceptionStackPanel.Visibility = Exception != null ? Visibility.Visible : Visibility.Collapsed;
            messageTextBlock.Text = Exception != null ? messages : "";
            stackTraceTextBlock.Text = Exception != null ? Exception.StackTrace : "";
        }

        private void MessageExpander_Expanded(object sender, RoutedEventArgs e)
        {
            messageTextBlock.Visibility = Visibility.Visible;
        }

        private void MessageExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            messageTextBlock.Visibility = Visibility.Collapsed;
        }

        private void StackTraceExpander_Expanded(object sender, RoutedEventArgs e)
        {
            stackTraceTextBlock.Visibility = Visibility.Visible;
        }

        private void StackTraceExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            stackTraceTextBlock.Visibility = Visibility.Collapsed;
        }

        #endregion

        #endregion

        #region Methoden

        public static void ShowException(String message, Exception exception)
        {
            var messagebox = new ExceptionWindow(message, exception);
            // ShowDialog blocks the caller until the OK button or the window's own close ends the
            // dialog.
            messagebox.ShowDialog();
        }

        public static void ShowMessage(String message)
        {
            var messagebox = new ExceptionWindow(message);
            messagebox.ShowDialog();
        }

        #endregion
    }
}
