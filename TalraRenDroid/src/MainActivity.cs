/*
 * Hosts the Xamarin.Forms application on Android and carries out the shared IRadioService calls by
 * sending intents to PlayerService. OnCreate starts AppCenter crash and analytics reporting,
 * records the current activity for the CurrentActivity plugin, swaps the launch theme for the main
 * theme, and loads the Forms App. PlayRadio and StopRadio get their context through that plugin,
 * so they rely on OnCreate having run. They report failures to AppCenter instead of throwing.
 * Closing the activity also stops the radio.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using FFImageLoading.Forms.Platform;
using TalraRen.Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(TalraRen.Droid.MainActivity))]

namespace TalraRen.Droid
{
    [Activity(Label = "BRABELIX Radio", Icon = "@drawable/icon", Theme = "@style/splashscreen", MainLauncher = true, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity, IRadioService
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Started first so that crashes during the rest of startup are reported.
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            // Tab and toolbar layouts, the action bar feature and the theme switch must all be set
            // before base.OnCreate, which builds the activity with them; SetTheme replaces the
            // splash theme named in the Activity attribute.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            Window.RequestFeature(Android.Views.WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            // Image renderer setup comes after Forms.Init and before LoadApplication, so pages
            // that App creates can use cached images.
            CachedImageRenderer.Init(false);
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Forwarding the result lets Plugin.Permissions complete its pending permission
            // requests.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public bool PlayRadio(string stationMount)
        {
            try
            {
                var context = CrossCurrentActivity.Current.Activity.ApplicationContext;
                var serviceIntent = new Intent(context, typeof(PlayerService));
                serviceIntent.SetAction("TalraRen.action.START_SERVICE");
                serviceIntent.PutExtra("StationMount", stationMount);
                // True means only that the intent was handed to Android, not that audio is
                // playing; the service prepares the stream asynchronously.
                context.StartService(serviceIntent);

                return true;
            }
            catch (System.Exception ex)
            {
                // Failures, for example when no current activity is known, are reported and become
                // false instead of reaching the caller.
                Crashes.TrackError(ex);
                return false;
            }
        }

        public bool StopRadio()
        {
            try
            {
                var context = CrossCurrentActivity.Current.Activity.ApplicationContext;
                var serviceIntent = new Intent(context, typeof(PlayerService));
                serviceIntent.SetAction("TalraRen.action.STOP_SERVICE");
                // StopService ends the service whatever the action; its OnDestroy releases the
                // player and removes the notification.
                context.StopService(serviceIntent);

                return true;
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        protected override void OnDestroy()
        {
            StopRadio();
            base.OnDestroy();
        }
    }
}
