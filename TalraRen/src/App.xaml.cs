/*
 * Hosts one static DataService shared app-wide, shows RootPage at startup, stops that service's
 * web activity on sleep and restarts it on resume.
 */
using TalraRen.Pages;
using TalraRen.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static DataService DataService { get; set; } = new DataService();

        public App()
        {
            InitializeComponent();

            MainPage = new RootPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            DataService?.StopWebStuff();
        }

        protected override void OnResume()
        {
            DataService?.StartWebStuff();
        }

        /// <summary>
        /// Reports a handled exception to App Center Crashes; any exception thrown while reporting
        /// is caught and dropped, so callers never see it.
        /// </summary>
        public static void ReportException(System.Exception reportedException)
        {
            try
            {
                Crashes.TrackError(reportedException);
            }
            catch (System.Exception)
            {
                // ignored
            }
        }
    }
}
