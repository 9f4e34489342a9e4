/*
 * Runs radio playback as an Android started service. Each START_SERVICE intent carries a station
 * mount, which the service looks up in a fixed in-memory station list. It then replaces any
 * existing MediaPlayer with a new one pointed at that station's HLS stream, starts playback once
 * asynchronous preparation finishes, and promotes itself to a foreground service whose
 * notification reopens MainActivity. _player and _currentRadioStation are the state shared by
 * these steps. A STOP_SERVICE intent or OnDestroy tears the player down through StopPlayer, and
 * OnDestroy also cancels the notification with the id 10000 that StartForeground used.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalraRen.Droid
{
    /// <summary>
    /// The Service attribute registers the class in the generated manifest, so the intents built in
    /// MainActivity can reach it.
    /// </summary>
    [Service]
    public class PlayerService : Service
    {
        /// <summary>
        /// Current player, or null when nothing is loaded; it is replaced on every matched start
        /// and released only through StopPlayer.
        /// </summary>
        private MediaPlayer _player;        
        /// <summary>
        /// Built for each service instance in the constructor and never changed afterward; lookups
        /// go by StationMount.
        /// </summary>
        private readonly List<Models.RadioStation> _radioStations;
        /// <summary>
        /// Station from the last lookup, or null when the last mount found no match; its
        /// StationName is the notification title.
        /// </summary>
        private Models.RadioStation _currentRadioStation;


        public PlayerService()
        {
            // Station entries have distinct mounts, so a non-empty mount matches at most one of
            // them. Separator entries carry empty strings and no HlsStreamUrl. Of all the fields,
            // this service reads only StationMount, HlsStreamUrl and StationName.
            _radioStations = new List<Models.RadioStation> {
                new Models.RadioStation{
                    StationName = "Prvi program",
                    StationMount = "PROGRAM1",
                    StationLogoPath = "prvi.png",
                    Url = "http://radio.broadcaster.example/prvi-program/",
                    RadioStationSlug = "prvi-program",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM1AAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Drugi program",
                    StationMount = "PROGRAM2",
                    StationLogoPath = "drugi.png",
                    Url = "http://radio.broadcaster.example/drugi-program",
                    RadioStationSlug = "drugi-program",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM2AAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Treći program",
                    StationMount = "PROGRAM3",
                    StationLogoPath = "treci.png",
                    Url = "http://radio.broadcaster.example/treci-program/",
                    RadioStationSlug = "treci-program",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM3AAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = string.Empty,
                    StationMount = string.Empty,
                    StationLogoPath = string.Empty,
                    Url = string.Empty,
                    RadioStationSlug = string.Empty,
                    RadioStationCellType = Models.RadioStationCellType.Separator
                },
                new Models.RadioStation{
                    StationName = "Radio Dubrovnik",
                    StationMount = "DUBROVNIK",
                    StationLogoPath = "dubrovnik.png",
                    Url = "http://radio.broadcaster.example/radio-dubrovnik/",
                    RadioStationSlug = "radio-dubrovnik",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/DUBROVNIKAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Knin",
                    StationMount = "KNIN",
                    StationLogoPath = "knin.png",
                    Url = "http://radio.broadcaster.example/radio-knin/",
                    RadioStationSlug = "radio-knin",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/KNINAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Osijek",
                    StationMount = "OSIJEK",
                    StationLogoPath = "osijek.png",
                    Url = "http://radio.broadcaster.example/radio-osijek/",
                    RadioStationSlug = "radio-osijek",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/OSIJEKAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Pula",
                    StationMount = "PULA",
                    StationLogoPath = "pula.png",
                    Url = "http://radio.broadcaster.example/radio-pula/",
                    RadioStationSlug = "radio-pula",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PULAAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Rijeka",
                    StationMount = "RIJEKA",
                    StationLogoPath = "rijeka.png",
                    Url = "http://radio.broadcaster.example/radio-rijeka/",
                    RadioStationSlug = "radio-rijeka",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/RIJEKAAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Sljeme",
                    StationMount = "SLJEME",
                    StationLogoPath = "sljeme.png",
                    Url = "http://radio.broadcaster.example/radio-sljeme/",
                    RadioStationSlug = "radio-sljeme",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/SLJEMEAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Split",
                    StationMount = "SPLIT",
                    StationLogoPath = "split.png",
                    Url = "http://radio.broadcaster.example/radio-split/",
                    RadioStationSlug = "radio-split",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/SPLITAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = "Radio Zadar",
                    StationMount = "ZADAR",
                    StationLogoPath = "zadar.png",
                    Url = "http://radio.broadcaster.example/radio-zadar/",
                    RadioStationSlug = "radio-zadar",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/ZADARAAC.m3u8"
                },
                new Models.RadioStation{
                    StationName = string.Empty,
                    StationMount = string.Empty,
                    StationLogoPath = string.Empty,
                    Url = string.Empty,
                    RadioStationSlug = string.Empty,
                    RadioStationCellType = Models.RadioStationCellType.Separator
                },
                new Models.RadioStation{
                    StationName = "Glas Hrvatske",
                    StationMount = "VOICEOFCROATIA",
                    StationLogoPath = "glas.png",
                    Url = "http://voice.broadcaster.example/hr/",
                    RadioStationSlug = "glas-hrvatske",
                    RadioStationCellType = Models.RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/VOICEOFCROATIAAAC.m3u8"
                },
            };
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // After a Sticky restart Android may pass a null intent; the null-conditional makes
            // that match neither branch, so a restarted service stays idle until a new start
            // intent arrives.
            if (intent?.Action == "TalraRen.action.START_SERVICE")
            {
                var stationMount = intent.GetStringExtra("StationMount");
                // An unknown or null mount matches no station and leaves playback untouched. An
                // empty mount matches the first separator, whose null HlsStreamUrl would reach
                // Uri.Parse.
                _currentRadioStation = _radioStations.FirstOrDefault(x => x.StationMount == stationMount);

                if (_currentRadioStation != null)
                {
                    // Releasing the previous player first means switching stations never leaves
                    // two streams playing.
                    StopPlayer();
                    var uri = Android.Net.Uri.Parse(_currentRadioStation.HlsStreamUrl);
                    _player = new MediaPlayer();
                    // A partial wake lock keeps the CPU running while the screen is off, so the
                    // stream continues; releasing the player also releases the lock.
                    _player.SetWakeMode(Android.App.Application.Context, WakeLockFlags.Partial);
                    _player.SetDataSource(Application.Context, uri);
                    // The handler is subscribed before PrepareAsync so that the Prepared event
                    // cannot fire unobserved; PrepareAsync returns at once, and playback begins in
                    // _player_Prepared.
                    _player.Prepared += _player_Prepared;
                    _player.PrepareAsync();

                    // Foreground promotion happens while the stream is still preparing, so the
                    // notification appears before any audio.
                    RegisterForegroundService();
                }
            }
            else if (intent?.Action == "TalraRen.action.STOP_SERVICE")
            {
                StopPlayer();
                // Passing true removes the notification. StopSelf then leads to OnDestroy, whose
                // second StopPlayer call finds _player null and does nothing.
                StopForeground(true);
                StopSelf();
            }

            // Sticky asks Android to recreate the service after it is killed; the new instance has
            // no player and, through the null-intent case above, plays nothing until it is told
            // to.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Starts the player held in _player once preparation completes and unsubscribes from it,
        /// so the handler acts once per player.
        /// </summary>
        private void _player_Prepared(object sender, EventArgs e)
        {
            if (_player != null)
            {
                _player.Start();
                _player.Prepared -= _player_Prepared;
            }
        }

        private void StopPlayer()
        {
            // The null check lets StopPlayer run before any player exists, as on the first start
            // or on a repeated stop.
            if (_player != null)
            {
                // Stop playback
                _player.Stop();

                // We are done with the Media Player, release all resources
                _player.Release();
                // Dispose frees the managed wrapper after Release; setting the field to null makes
                // later StopPlayer calls do nothing.
                _player.Dispose();

                // Set player instance to null.
                _player = null;
            }
        }

        /// <summary>
        /// Binding is not offered; callers control the service only through start and stop intents.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            StopPlayer();

            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            if (notificationManager != null)
            {
                // Removes the playback notification by the same id, 10000, that
                // RegisterForegroundService passed to StartForeground.
                notificationManager.Cancel(10000);
            }

            base.OnDestroy();
        }

        private void RegisterForegroundService()
        {
            try
            {
                Notification notification = null;
                // On Android 8.0 (API 26) and later, notifications must belong to a channel, and
                // the id "TalraRen" given to the builder must match the channel created here.
                // Creating an existing channel again on every start changes nothing, and Low
                // importance keeps the notification silent.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                    var chan = new NotificationChannel("TalraRen", "BRABELIX Radio", NotificationImportance.Low);
                    if (notificationManager != null)
                    {
                        notificationManager.CreateNotificationChannel(chan);
                    }

                    notification = new Notification.Builder(this, "TalraRen")
                        .SetContentTitle(_currentRadioStation?.StationName)
                        .SetSmallIcon(Resource.Drawable.ic_stat_play_arrow)
                        .SetContentIntent(BuildIntentToShowMainActivity())
                        .SetOngoing(true)
                        .Build();
                }
                else
                {
                    // Older versions have no channels, so the builder takes no channel id;
                    // otherwise the notification content is the same.
                    notification = new Notification.Builder(this)
                        .SetContentTitle(_currentRadioStation?.StationName)
                        .SetSmallIcon(Resource.Drawable.ic_stat_play_arrow)
                        .SetContentIntent(BuildIntentToShowMainActivity())
                        .SetOngoing(true)
                        .Build();
                }


                // Enlist this instance of the service as a foreground service
                StartForeground(10000, notification);
            }
            catch (Exception ex)
            {
                // A failed promotion is reported but not rethrown, so the player created above is
                // kept.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Builds the notification's tap action, an intent for MainActivity with its own action and
        /// a boolean extra. Request code 0 with UpdateCurrent means each call reuses the same
        /// PendingIntent and overwrites its extras instead of creating another.
        /// </summary>
        private PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetAction("TalraRen.action.MAIN_ACTIVITY");
            notificationIntent.PutExtra("has_service_been_started", true);

            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
            return pendingIntent;
        }
    }
}
