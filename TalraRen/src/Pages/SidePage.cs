/*
 * Side menu that lists radio stations from App.DataService and switches the current station when
 * one is tapped. Tapping a separator row snaps the selection back to the current station. Tapping
 * a real station asks the service to switch and, if it reports success, messages RootPage to close
 * the menu. OnAppearing seeds the selection from the current station only while nothing is
 * selected yet. Exceptions in both handlers go to App.ReportException instead of propagating.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ListView = Xamarin.Forms.ListView;

namespace TalraRen.Pages
{
    public class SidePage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                //init selection
                if(_listView != null && _listView.SelectedItem == null)
                {
                    _listView.ItemsSource = App.DataService.RadioStations;
                    // Setting SelectedItem raises ItemSelected, so this also passes through
                    // ListViewOnItemSelected and SetCurrentStation.
                    _listView.SelectedItem = App.DataService.CurrentRadioStation;
                }
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }
        }

        readonly ListView _listView;
        
        public SidePage()
        {
            Title = "Menu";
            
            // Keeps content out of the iOS safe-area insets; this has no effect on other
            // platforms.
            On<iOS>().SetUseSafeArea(true);
                
            // Platform decides the menu icon: slideout.png on iOS, menu.png elsewhere.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                Icon = new FileImageSource()
                {
                    File = "slideout.png"
                }; 
            }
            else
            {
                Icon = new FileImageSource()
                {
                    File = "menu.png"
                };
            }

            BackgroundColor = Color.FromHex("#162f65");

            var grid = new Grid()
            {
                BackgroundColor = Color.FromHex("#162f65"),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(55)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                }
            };

            var label = new Label()
            {
                Margin = new Thickness(30, 15, 30, 20),
                Text = "IZBOR RADIO POSTAJE:",
                FontSize = 16,
                TextColor = Color.White
            };
            
            grid.Children.Add(label, 0, 0);
            
            // The initial ItemsSource comes from the service; OnAppearing may assign it again
            // before seeding the selection.
            _listView = new ListView
            {
                ItemsSource = App.DataService.RadioStations,
                ItemTemplate = new Views.RadioStationCellTemplateSelector(),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.FromHex("#162f65")
            };

            _listView.ItemSelected += ListViewOnItemSelected; 
            
            grid.Children.Add(_listView, 0, 1);
            
            Content = grid;
        }

        private void ListViewOnItemSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            try
            {
                if (selectedItemChangedEventArgs.SelectedItem is Models.RadioStation selectedStation)
                {
                    if (selectedStation.RadioStationCellType.Equals(Models.RadioStationCellType.Separator))
                    {
                        // Re-selecting the current station raises ItemSelected again, and that
                        // call takes the else branch with a non-separator station.
                        if(sender is ListView listView)
                            listView.SelectedItem = App.DataService.CurrentRadioStation;
                    }
                    else
                    {
                        // The menu stays open when SetCurrentStation returns false.
                        if (App.DataService.SetCurrentStation(selectedStation))
                            MessagingCenter.Send(this, "HideSideMenu");
                    }
                }
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }
        }
    }
}
