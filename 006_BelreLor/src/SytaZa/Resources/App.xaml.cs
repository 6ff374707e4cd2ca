/*
 * Window whose constructor fixes the shared resource culture to nl-NL, so later resource lookups
 * return Dutch text.
 */
using System.Windows;
using System.Windows.Threading;
using Welrero.CommunicationCentre;

namespace SytaZa.Resources
{
    public class App : Window
    {
        public App()
        {
            BelreLor.Properties.Resources.Culture = new System.Globalization.CultureInfo("nl-NL");
        }
    }
}
