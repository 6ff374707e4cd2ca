/*
 * A WPF user control whose write-only colour property paints eight markup-named circle elements
 * with one shared brush.
 */
using System.Windows.Media;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public partial class WccProgressbar : System.Windows.Controls.UserControl
    {
        public WccProgressbar()
        {
            // Must run first, because it creates the circle fields that the setter writes to.
            InitializeComponent();
        }

        public Brush ProgressBarColor
        {
            // There is no getter, so the colour can only be set.
            set
            {
                circle1_GD.Brush = value;
                circle2_GD.Brush = value;
                circle3_GD.Brush = value;
                circle4_GD.Brush = value;
                circle5_GD.Brush = value;
                circle6_GD.Brush = value;
                circle7_GD.Brush = value;
                circle8_GD.Brush = value;
            }
        }
    }
}
