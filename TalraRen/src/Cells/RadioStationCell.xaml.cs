/*
 * Code-behind for a station list cell: on iOS it sets a fixed selected-background color before
 * loading its XAML, and its button opens the bound station's URL.
 */
using System;
using TalraRen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalraRen.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioStationCell
    {
        public RadioStationCell()
        {
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                SelectedBackgroundColor = Color.FromHex("#337ab7");
            }

            InitializeComponent();
        }

        void Button_OnClicked(object sender, EventArgs e)
        {
            // The click does nothing unless the binding context is a RadioStation; otherwise
            // opening the URL is queued on the main thread.
            if (BindingContext is RadioStation radioStation)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.OpenUri(new Uri(radioStation.Url));
                });
            }
        }
    }
}
