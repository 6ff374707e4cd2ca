/*
 * Serves as the base window for the add-in. It centres itself, sizes its height to its content,
 * and caps that height at a configured share of the primary screen. On Loaded it wraps whatever
 * content the derived window set in a vertical ScrollViewer, so content taller than the cap
 * scrolls instead of being cut off. After any size change it moves itself by half the change to
 * stay centred. ScaleWindow applies the same kind of cap to a Page, separately from any window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelreLor
{
    /// <summary>
    /// WccWindow extends the Window object to auto size a window based on screen size possibility
    /// </summary>
    public class WccWindow : Window
    {
        private double ScaleSize
        {
            get { return this._scaleSize; }
            set { this._scaleSize = value; }
        }
        /// <summary>
        /// A share of 1 means 100% of the primary screen height.
        /// </summary>
        private double _scaleSize = Properties.Settings.Default.MaxScreenPercentage;

        public WccWindow()
        {
            // The base constructor runs before a derived window's InitializeComponent, so this
            // handler runs before Loaded handlers declared in derived XAML. Those handlers still
            // reach their named elements through their fields.
            this.Loaded += WccWindow_Loaded;
            this.SizeChanged += WccWindow_SizeChanged;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.SizeToContent = SizeToContent.Height;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.Background = SystemColors.WindowBrush;
            this.Foreground = SystemColors.WindowTextBrush;
            this.AllowsTransparency = false;
            this.ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// WccWindow Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void WccWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A configured share of 0 falls back to 0.7. On a 1080-pixel screen that gives a
            // MaxHeight of 756.
            if (this.ScaleSize.Equals(0d))
            {
                this.ScaleSize = 0.7d;
            }
            this.MaxHeight = SystemParameters.PrimaryScreenHeight * this.ScaleSize;
            ScrollViewer scrollViewer = new ScrollViewer();

            scrollViewer.Name = "mainScrollViewer";

            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // With horizontal scrolling disabled, the content is laid out to the window's width,
            // and only vertical overflow scrolls.
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // The content is taken out before the ScrollViewer replaces it, because an element can
            // have only one parent at a time.
            var content = this.Content;
            this.Content = scrollViewer;
            scrollViewer.Content = content;
        }

        /// <summary>
        /// WccWindow SizeChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void WccWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Shifting by half the change keeps the centre fixed. Growing from 400 to 500
                // pixels high moves Top up by 50.
                this.Top = this.Top + (e.PreviousSize.Height - e.NewSize.Height) / 2;
            }
            if (e.WidthChanged)
            {
                this.Left = this.Left + (e.PreviousSize.Width - e.NewSize.Width) / 2;
            }
        }


        /// <summary>
        /// Limits the maximum height of a page to the configured percentage of the screen height.
        /// A Value of 1 corresponds to 100% of the screen size.
        /// </summary>
        /// <param name="page">The page that needs to be resized.</param>
        /// <returns>true if the max height has been changed; otherwise, false.</returns>
        public static bool ScaleWindow(Page page)
        {

            if (page == null)
                throw new ArgumentNullException("page");

            double maxScreenPercentage = Properties.Settings.Default.MaxScreenPercentage;
            // Shares outside 0 to 1 throw. Unlike the window path, a share of 0 is not replaced
            // here.
            if (maxScreenPercentage > 1 || maxScreenPercentage < 0)
                throw new ArgumentOutOfRangeException("maxScreenPercentage");

            double previousMaxHeight = page.ActualHeight;
            // For example, a share of 0.8 on a 1080-pixel screen, with a 23-pixel caption, gives
            // 864 − 23 = 841.
            double newMaximumHeight = (SystemParameters.PrimaryScreenHeight * maxScreenPercentage) - SystemParameters.WindowCaptionHeight;
            // The method reports true only when the page's current rendered height already exceeds
            // the new cap. MaxHeight is set in either case.
            bool maxHeightChanged = previousMaxHeight > newMaximumHeight;

            page.MaxHeight = newMaximumHeight;

            return maxHeightChanged;
        }
    }
}
