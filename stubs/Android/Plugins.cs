// Stand-ins for the Android side of Plugin.CurrentActivity, Plugin.Permissions and
// Xamarin.FFImageLoading.Forms, which NuGet here does not serve: only the members MainActivity calls.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; private set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}

namespace Plugin.Permissions
{
    /// <summary>
    /// Nothing here asks for a permission at run time, so no request waits for a result.
    /// </summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
