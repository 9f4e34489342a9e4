// Stand-in for the Android host (Mono.Android), which cannot be had here: only the Android API
// members that MainActivity and PlayerService call. Plain, but real enough that the project's code
// runs through it in this process: services are created, started and destroyed on the main thread,
// the media player prepares asynchronously and prints what it plays and stops (no sound), and
// notifications print when they are posted and removed.
using System;
using System.Collections.Generic;
using AndroidHost;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public class Application : Context
    {
        static readonly Application Instance = new Application();

        public static Context Context => Instance;
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public void SetTheme(int resId)
        {
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : Context
    {
        int _foregroundId;

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            NotificationManager.Instance.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification)
                NotificationManager.Instance.Cancel(_foregroundId);
        }

        public void StopSelf()
        {
            Services.Stop(GetType());
        }
    }

    public enum NotificationImportance
    {
        Low = 2
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class Notification
    {
        public string Title { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            /// <summary>
            /// The icon is ignored here; Android refuses to post a notification that has no valid
            /// small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Ongoing is ignored here, while Android keeps an ongoing notification from being
            /// swiped away.
            /// </summary>
            public Builder SetOngoing(bool ongoing)
            {
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }

    /// <summary>
    /// The status bar: what is posted stays until it is cancelled; the device can tap it.
    /// </summary>
    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly Dictionary<int, Notification> _posted = new Dictionary<int, Notification>();

        internal IReadOnlyCollection<Notification> Posted
        {
            get
            {
                lock (_posted)
                    return new List<Notification>(_posted.Values);
            }
        }

        /// <summary>
        /// This stub records no channel and posts any notification; on Android 8 and later a
        /// notification whose channel was never created is not shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        internal void Notify(int id, Notification notification)
        {
            lock (_posted)
                _posted[id] = notification;
            Console.WriteLine($"Notification: posted \"{notification.Title}\"");
        }

        public void Cancel(int id)
        {
            lock (_posted)
            {
                if (!_posted.TryGetValue(id, out var notification))
                    return;
                _posted.Remove(id);
                Console.WriteLine($"Notification: removed \"{notification.Title}\"");
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public class PendingIntent
    {
        readonly Intent _intent;

        PendingIntent(Intent intent)
        {
            _intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }

        /// <summary>
        /// Brings the intent's activity to the front, as tapping a notification does.
        /// </summary>
        public void Send()
        {
            // Only the intent's activity class is started here, and the action and extras are
            // dropped; Android delivers the whole intent, to OnNewIntent when a single-instance
            // activity is already running.
            Launcher.StartActivity(_intent.Component);
        }
    }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;

        public void StartService(Intent service)
        {
            Services.Start(service);
        }

        public bool StopService(Intent service)
        {
            return Services.Stop(service.Component);
        }

        public object GetSystemService(string name)
        {
            // This stub gives null for any service other than notifications, while Android also
            // returns its other system services.
            return name == NotificationService ? Android.App.NotificationManager.Instance : null;
        }
    }

    public class Intent
    {
        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Type Component { get; }

        public string Action { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub always reports API level 26, while Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }

    public enum WakeLockFlags
    {
        Partial = 1
    }
}

namespace Android.Media
{
    public class MediaPlayer : IDisposable
    {
        Android.Net.Uri _dataSource;
        bool _released;

        public event EventHandler Prepared;

        public void SetWakeMode(Context context, WakeLockFlags mode)
        {
        }

        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            _dataSource = uri;
        }

        /// <summary>
        /// Prepared is raised later on the main thread, unless the player was released first.
        /// </summary>
        public void PrepareAsync()
        {
            // This stub never fetches or checks the stream, so preparing never fails; Prepared
            // only waits for the main thread's queued work.
            MainThread.Post(() =>
            {
                if (!_released)
                    Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// This stub accepts Start and Stop in any state, even after Release, while Android's
        /// MediaPlayer throws IllegalStateException or reports an error when they are called in the
        /// wrong state.
        /// </summary>
        public void Start()
        {
            Console.WriteLine($"MediaPlayer: playing {_dataSource}");
        }

        public void Stop()
        {
            Console.WriteLine($"MediaPlayer: stopped {_dataSource}");
        }

        public void Release()
        {
            _released = true;
            Console.WriteLine($"MediaPlayer: released {_dataSource}");
        }

        public void Dispose()
        {
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string text)
        {
            return new Uri(text ?? throw new ArgumentNullException(nameof(text)));
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    static class Log
    {
    }
}

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBar = 8
    }

    public class Window
    {
        public bool RequestFeature(WindowFeatures featureId)
        {
            // This stub always returns true, while Android returns whether the feature is
            // supported and throws once the window's content is set.
            return true;
        }
    }
}
