/*
 * Main station screen built in code as a four-row grid: show image, schedule line, play/pause
 * control and played-tracks list, all bound to the shared App.DataService. Tapping the image or
 * the schedule line opens the current show's URL. The play and pause icons call the service, and
 * its IsPaused and IsPlaying flags decide which icon is visible. A loading spinner sits over the
 * list row while tracks load.
 */
using System;
using FFImageLoading.Forms;
using TalraRen.Cells;
using TalraRen.Services;
using Xamarin.Forms;

namespace TalraRen.Pages
{
    public class RadioStationPage : ContentPage
    {
        public RadioStationPage()
        {
            // Page-level bindings resolve against the service, so its change notifications drive
            // the title, image, schedule text and the visibility of the icons and spinner.
            BindingContext = App.DataService;
            BackgroundColor = Color.White;
            this.SetBinding(TitleProperty, nameof(DataService.CurrentRadioStationPageTitle));
            
            var grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        // Fixed rows: 200 for the image, 40 for a single schedule line, 100 for
                        // the controls; the list takes whatever space is left.
                        Height = new GridLength(200)
                    },
                    new RowDefinition()
                    {
                        Height = new GridLength(40)
                    },
                    new RowDefinition()
                    {
                        Height = new GridLength(100)
                    },
                    new RowDefinition()
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
             
            // A height of 182 plus a margin of 9 above and below makes exactly the 200-unit first
            // row.
            var showImage = new CachedImage()
            {
                Margin = new Thickness(9),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 182,
                MinimumHeightRequest = 182,
                WidthRequest = 999999,
                Aspect = Aspect.AspectFit
            };

            showImage.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(OpenCurrentShowInfo)
            });

            showImage.SetBinding(CachedImage.SourceProperty, nameof(DataService.CurrentShowImageUrl));

            grid.Children.Add(showImage, 0, 0);

            var showDescriptionLabel = new Label()
            {
                Margin = new Thickness(9, 0, 9, 0),
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            showDescriptionLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(OpenCurrentShowInfo)
            });
            
            // Bound to FormattedText, which takes a FormattedString rather than plain text.
            showDescriptionLabel.SetBinding(Label.FormattedTextProperty, nameof(DataService.CurrentScheduleText));

            grid.Children.Add(showDescriptionLabel, 0, 1);
            
            var playIcon = new Image()
            {
                Source = "play_circle.png",
                HeightRequest = 72,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            
            // Bound by string path, so a renamed service property would fail silently.
            playIcon.SetBinding(VisualElement.IsVisibleProperty, "IsPaused");

            playIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    App.DataService?.PlayRadio();
                })
            });
            
            // Play and pause icons share this cell, so which one shows depends only on IsPaused
            // and IsPlaying.
            grid.Children.Add(playIcon, 0, 2);
            
            var pauseIcon = new Image()
            {
                Source = "pause_circle.png",
                HeightRequest = 72,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            
            pauseIcon.SetBinding(VisualElement.IsVisibleProperty, "IsPlaying");

            pauseIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    App.DataService?.PauseRadio();
                })
            });
            
            grid.Children.Add(pauseIcon, 0, 2);

            var dt = new DataTemplate(typeof(TextCell));
            dt.SetBinding(TextCell.TextProperty, nameof(Models.PlayedTrack.Track));
            dt.SetBinding(TextCell.DetailProperty, nameof(Models.PlayedTrack.TimeStart));
            
            // ItemsSource is set once rather than bound, so rows change only if the PlayedTracks
            // object itself raises collection-change notifications.
            var playedTracksListView = new ListView()
            {
                BindingContext = App.DataService,
                ItemsSource = App.DataService.PlayedTracks,
                ItemTemplate = new DataTemplate(typeof(PlayedTrackCell)),
                RowHeight = 60,
                SeparatorVisibility = SeparatorVisibility.None
            };
            
            // Selection is cleared right after it happens, which makes the rows behave as
            // non-selectable.
            playedTracksListView.ItemSelected += ListView_ItemSelected;

            grid.Children.Add(playedTracksListView, 0, 3);
            
            var activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#162f65"),
                Scale = 1.5
            };

            // Both visibility and animation follow IsLoadingPlayedTracks.
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingPlayedTracks");
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingPlayedTracks");
            
            // Added after the list in the same cell, so the spinner draws on top of it.
            grid.Children.Add(activityIndicator, 0, 3);

            Content = grid;
        }

        /// <summary>
        /// Shared by the image tap and the schedule tap; does nothing when there is no current show
        /// or its URL is blank.
        /// </summary>
        private void OpenCurrentShowInfo()
        {
            var url = App.DataService.CurrentShowInfo?.Url;
            if (!string.IsNullOrWhiteSpace(url))
            {
                // new Uri requires an absolute URL string here.
                Device.OpenUri(new Uri(url));    
            }
        }
        
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null; this check stops the
            // handler from reacting to its own reset.
            if (e.SelectedItem == null)
                return;
            
            if(sender is ListView listView)
                listView.SelectedItem = null;
        }

        void PauseButton_Clicked(object sender, EventArgs e)
        {
            App.DataService.PauseRadio();
        }

        void PlayButton_Clicked(object sender, EventArgs e)
        {
            App.DataService.PlayRadio();
        }
    }
}
