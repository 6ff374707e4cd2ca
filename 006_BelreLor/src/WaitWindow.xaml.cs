/*
 * Shows a wait message with a cancel button and watches it from a background thread that wakes
 * every 500 milliseconds. IsOpen is the shared flag. The Cancel button, a close from the title
 * bar, or the thread itself clear it, and the thread marshals the closing back through the
 * Dispatcher. When the configured wait time runs out, the thread asks whether to keep waiting. OK
 * restarts the count, and Cancel closes the window.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;

namespace BelreLor
{

    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : WccWindow
    {
        public WaitWindow()
        {
            InitializeComponent();
            // The resource culture is static, so this choice applies to every later resource
            // lookup. Setting it in the constructor makes the strings that InitGui loads on Loaded
            // appear in the configured culture.
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
        }
        public bool IsOpen { get; set; }

        /// <summary>
        /// Close the WaitWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            Close();
        }

        /// <summary>
        /// Initializes the messages etc. of the Wait window and shows the results of tasks if they are done while Wait is still open.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaitWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Close must run on the window's own thread, so the worker only ever reaches it
            // through Dispatcher.Invoke.
            var onFinished = new Action(() =>
            {
                IsOpen = false;
                Close();
            });

            InitGui();

            IsOpen = true;

            var thread = new Thread(() =>
            {
                int count = 1;
                // The number of ticks is WaitWindow_WaitTime divided by 500 using integer
                // division. For example, 30000 gives 60 ticks, which is about 30 seconds. A value
                // below 500 gives zero ticks, so the thread ends at once.
                while (count <= (Properties.Settings.Default.WaitWindow_WaitTime / 500))
                {
                    if (!IsOpen){
                        this.Dispatcher.Invoke(onFinished);
                        break;
                    }

                    // On the last tick the question is shown. Setting count to 0 followed by
                    // count++ restarts at 1 for another full wait. After Cancel, the next pass
                    // sees IsOpen cleared and ends the loop.
                    if (count == (Properties.Settings.Default.WaitWindow_WaitTime / 500)) {
                        if (MessageBox.Show(Properties.Resources.WaitWindow_MessageBoxText, Properties.Resources.Wait, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            count = 0;
                        }
                        else
                        {
                            this.Dispatcher.Invoke(onFinished);
                        }
                    }
                    count++;
                    Thread.Sleep(500);
                }
            });
            // MessageBox is shown from this thread, so it is set to a single-threaded apartment
            // before it starts.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This covers every way the window can close, so the worker thread stops on its next
            // tick.
            IsOpen = false;
        }


        /// <summary>
        /// Load the language specific strings into the gui elements
        /// </summary>
        private void InitGui()
        {
            cancelButton.Content = Properties.Resources.CancelButton;
            WaitText.Text = Properties.Resources.WaitWindow_WaitText;
            this.Title = Properties.Resources.Wait;

        }




    }
}
