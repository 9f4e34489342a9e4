/*
 * Root master-detail page: the side menu as master, the station page inside a coloured navigation
 * bar as detail.
 */
using Xamarin.Forms;

namespace TalraRen.Pages
{
    public class RootPage : MasterDetailPage
    {
        public RootPage()
        {
            BindingContext = App.DataService;
            
            Master = new SidePage();
            
            Detail = new NavigationPage(new RadioStationPage())
            {
                BarBackgroundColor = Color.FromHex("#162f65"),
                BarTextColor = Color.White
            };
            
            // The menu closes only when a SidePage sends HideSideMenu.
            MessagingCenter.Subscribe<SidePage>(this, "HideSideMenu", (page) =>
            {
                IsPresented = false;
            });
        }
    }
}
