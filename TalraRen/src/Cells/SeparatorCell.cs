using TalraRen.Views;
using Xamarin.Forms;

namespace TalraRen.Cells
{
    /// <summary>
    /// A thin line between the station groups of the side menu.
    /// </summary>
    public class SeparatorCell : ExtendedViewCell
    {
        public SeparatorCell()
        {
            View = new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(30, 10, 30, 10),
                Color = Color.FromHex("#3d5a8f")
            };
        }
    }
}
