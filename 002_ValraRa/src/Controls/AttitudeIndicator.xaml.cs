using System.Windows.Controls;

namespace ValraRa.Controls
{
    /// <summary>
    /// Interaction logic for AttitudeIndicator.xaml
    /// </summary>
    public partial class AttitudeIndicator : UserControl
    {
        /// <summary>
        /// Pixels of horizon shift per degree of pitch on the 200 pixel face, so ±50 degrees reach
        /// the rim.
        /// </summary>
        private const double PixelsPerDegree = 2;

        public AttitudeIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the attitude in degrees: a positive pitch moves the horizon down (nose up), and
        /// the horizon is then turned clockwise by roll about the face's centre.
        /// </summary>
        public void SetAttitude(double pitch, double roll)
        {
            pitchTransform.Y = pitch * PixelsPerDegree;
            rollTransform.Angle = roll;
        }
    }
}
