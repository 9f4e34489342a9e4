/*
 * Code-behind for a list cell that makes its selection highlight transparent, then loads the
 * compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalraRen.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayedTrackCell
    {
        public PlayedTrackCell()
        {
            SelectedBackgroundColor = Color.Transparent;
            InitializeComponent();
        }
    }
}
