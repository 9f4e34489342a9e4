// Stand-in for Microsoft.AppCenter (with Analytics and Crashes), which NuGet here does not serve:
// only the members TalraRen calls. It prints what it is given instead of sending it.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"AppCenter: started with {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.WriteLine($"AppCenter: error tracked: {exception.GetType().Name}: {exception.Message}");
        }
    }
}
