// The host's own machinery behind the Android stand-in: the main thread's loop, the process's
// running services and the launcher that creates activities and moves them through their
// lifecycle, as Android does for one app on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AndroidHost
{
    /// <summary>
    /// One looper thread runs everything posted to it in order, and the timers' ticks.
    /// </summary>
    public static class MainThread
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly Thread Looper = new Thread(Loop) { IsBackground = true, Name = "main" };
        static int _pending;

        static MainThread()
        {
            Looper.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == Looper;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            Queue.Add(action);
        }

        static void Loop()
        {
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"FATAL EXCEPTION on the main thread: {exception}");
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        /// <summary>
        /// Runs the callback on the main thread after each interval while it returns true.
        /// </summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval < TimeSpan.Zero ? TimeSpan.Zero : interval).ContinueWith(_ => Post(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));
        }

        public static T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
                return function();
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception exception)
                {
                    result.SetException(exception);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// Waits until nothing is queued, including what the queued work posted in turn.
        /// </summary>
        public static void WaitIdle()
        {
            for (var quietPasses = 0; quietPasses < 3; quietPasses = _pending == 0 ? quietPasses + 1 : 0)
                Thread.Sleep(20);
        }
    }

    /// <summary>
    /// The services running in this process, at most one instance of each class.
    /// </summary>
    static class Services
    {
        static readonly Dictionary<Type, Service> Running = new Dictionary<Type, Service>();
        static int _lastStartId;

        public static void Start(Intent intent)
        {
            MainThread.Invoke(() =>
            {
                if (!Running.TryGetValue(intent.Component, out var service))
                    Running[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
                service.OnStartCommand(intent, 0, ++_lastStartId);
            });
        }

        public static bool Stop(Type type)
        {
            return MainThread.Invoke(() =>
            {
                if (!Running.Remove(type, out var service))
                    return false;
                service.OnDestroy();
                return true;
            });
        }
    }

    /// <summary>
    /// Starts the app's activity and moves it through its lifecycle as the phone's buttons do.
    /// </summary>
    public static class Launcher
    {
        static Activity _activity;
        static bool _stopped;

        public static bool IsRunning => _activity != null;

        /// <summary>
        /// Starts the activity that the app marks as its launcher, as tapping its icon does.
        /// </summary>
        public static void Launch(Assembly app)
        {
            StartActivity(app.GetTypes().First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        }

        /// <summary>
        /// A single-instance activity that runs already is brought back to the front.
        /// </summary>
        public static void StartActivity(Type type)
        {
            MainThread.Invoke(() =>
            {
                if (_activity?.GetType() == type)
                {
                    Open();
                    return;
                }

                _activity = (Activity)Activator.CreateInstance(type);
                _stopped = false;
                _activity.OnCreate(null);
                _activity.OnStart();
                _activity.OnResume();
            });
        }

        public static void Home()
        {
            MainThread.Invoke(() =>
            {
                if (_activity == null || _stopped)
                    return;
                _activity.OnPause();
                _activity.OnStop();
                _stopped = true;
            });
        }

        public static void Open()
        {
            MainThread.Invoke(() =>
            {
                if (_activity == null || !_stopped)
                    return;
                _activity.OnRestart();
                _activity.OnStart();
                _activity.OnResume();
                _stopped = false;
            });
        }

        public static void Close()
        {
            MainThread.Invoke(() =>
            {
                if (_activity == null)
                    return;
                Home();
                _activity.OnDestroy();
                _activity = null;
            });
        }

        /// <summary>
        /// Taps the newest ongoing notification; false when there is none.
        /// </summary>
        public static bool TapNotification()
        {
            var notification = NotificationManager.Instance.Posted.LastOrDefault();
            notification?.ContentIntent?.Send();
            return notification != null;
        }
    }
}
