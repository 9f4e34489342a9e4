/*
 * Keeps the state a radio player's pages bind to: the fixed station list, the selected station,
 * playing state, the current show and a list of recently played tracks. Playback goes through a
 * platform IRadioService, and show details come from ApiService on a self-rescheduling timer.
 * While the radio plays, a web socket subscribes to the station's channel, asks for its playlist
 * and feeds replies into PlayedTracks on the main thread. A one-second watchdog reconnects the
 * socket when it drops. StopWebStuff and StartWebStuff suspend and resume the timers and the
 * socket through the shared _appSuspended flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalraRen.Annotations;
using TalraRen.Helpers;
using TalraRen.Interfaces;
using TalraRen.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TalraRen.Services
{
    /// <summary>
    /// Raises PropertyChanged for its own properties and for the dependent read-only ones, such as
    /// IsPaused, CurrentRadioStationPageTitle, CurrentShowImageUrl and CurrentScheduleText, so
    /// bindings refresh them too.
    /// </summary>
    public class DataService : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by StopWebStuff and cleared by StartWebStuff; FetchShowInfo and CheckWebSocket read
        /// it on each tick and stop their timer chains when it is true.
        /// </summary>
        private bool _appSuspended;
        /// <summary>
        /// Guards against starting a second CheckWebSocket timer; CheckWebSocket resets it when it
        /// stops itself.
        /// </summary>
        private bool _isCheckingWebSocket;
        /// <summary>
        /// Cancels the receive loop of the current connection; replaced on each StartWebSocket and
        /// set to null by KillWebSocket.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Null whenever no connection has been started since the last KillWebSocket, which
        /// CheckWebSocket treats as a reason to reconnect while playing.
        /// </summary>
        private ClientWebSocket _webSocketClient;
        /// <summary>
        /// Read from Settings on every connect, so a changed setting takes effect on the next
        /// reconnect.
        /// </summary>
        private static string WebSocketUrl => Settings.RadioWebSocketUrl;
        private readonly ApiService _apiService;

        private RadioStation _currentRadioStation;
        private IRadioService _radioService;
        private bool _isPlaying;
        private bool _isLoadingPlayedTracks;
        private ShowInfo _currentShowInfo;

        public ObservableCollection<RadioStation> RadioStations { get; private set; }

        /// <summary>
        /// Stations count as equal when their StationMount values match, so assigning another
        /// object with the same mount changes nothing and raises no events.
        /// </summary>
        public RadioStation CurrentRadioStation
        {
            get => _currentRadioStation;
            set
            {
                if (_currentRadioStation?.StationMount != value?.StationMount)
                {
                    _currentRadioStation = value;
                    // The mount is persisted so the constructor can select the same station on the
                    // next launch; null is stored when the station is cleared.
                    Settings.CurrentRadioStationMount = value?.StationMount;
                    OnPropertyChanged();
                    // The page title is built from the station name and has no backing field, so
                    // it needs its own notification.
                    OnPropertyChanged(nameof(CurrentRadioStationPageTitle));
                }
            }
        }

        public bool IsLoadingPlayedTracks
        {
            get => _isLoadingPlayedTracks;
            private set
            {
                if (value == _isLoadingPlayedTracks)
                    return;
                _isLoadingPlayedTracks = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also notifies IsPaused, which is always the negation of this value.
        /// </summary>
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (value == _isPlaying)
                    return;
                _isPlaying = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        public bool IsPaused => !IsPlaying;

        public string CurrentRadioStationPageTitle => $"RADIO UŽIVO: {CurrentRadioStation?.StationName}";

        /// <summary>
        /// Shows are compared only by Begin, so a new object with the same start time is ignored,
        /// while setting null over a non-null show does take effect.
        /// </summary>
        public ShowInfo CurrentShowInfo
        {
            get => _currentShowInfo;
            private set
            {
                if (Equals(value?.Begin, _currentShowInfo?.Begin))
                    return;
                _currentShowInfo = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CurrentShowImageUrl));
                OnPropertyChanged(nameof(CurrentScheduleText));
            }
        }

        public string CurrentShowImageUrl => CurrentShowInfo?.LeadingImage ?? "transparent.png";

        /// <summary>
        /// Rebuilt on each read: a gray 14-point "HH:mm - HH:mm " range followed by the bold
        /// 16-point title and a line break, or one empty span when there is no show.
        /// </summary>
        public FormattedString CurrentScheduleText
        {
            get
            {
                var result = new FormattedString();
                if (CurrentShowInfo != null)
                {
                    result.Spans.Add(new Span
                    {
                        Text = $"{CurrentShowInfo.Begin:HH:mm} - {CurrentShowInfo.End:HH:mm} ",
                        FontSize = 14,
                        ForegroundColor = Color.FromHex("#333")
                    });
                    result.Spans.Add(new Span
                    {
                        Text = $"{CurrentShowInfo.Title}\n",
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        ForegroundColor = Color.FromHex("#333")
                    });
                }
                else
                {
                    result.Spans.Add(new Span
                    {
                        Text = "",
                        FontSize = 16,
                        ForegroundColor = Color.FromHex("#333")
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Newest tracks sit at index 0; the list is bound to the page, so AddPlayedTracks changes
        /// it only on the main thread.
        /// </summary>
        public ObservableCollection<PlayedTrack> PlayedTracks { get; private set; } =
            new ObservableCollection<PlayedTrack>();

        public DataService()
        {
            _apiService = new ApiService();

            // The list holds real stations and two Separator entries that split it into groups;
            // separators have empty strings and no stream URL, and the constructor skips them when
            // picking a default station.
            RadioStations = new ObservableCollection<RadioStation>
            {
                new RadioStation
                {
                    StationMount = "PROGRAM1",
                    StationName = "Prvi program",
                    StationLogoPath = "prvi.png",
                    Url = "http://radio.example/prvi-program/",
                    RadioStationSlug = "prvi-program",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM1AAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "PROGRAM2",
                    StationName = "Drugi program",
                    StationLogoPath = "drugi.png",
                    Url = "http://radio.example/drugi-program",
                    RadioStationSlug = "drugi-program",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM2AAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "PROGRAM3",
                    StationName = "Treći program",
                    StationLogoPath = "treci.png",
                    Url = "http://radio.example/treci-program/",
                    RadioStationSlug = "treci-program",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PROGRAM3AAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = string.Empty,
                    StationName = string.Empty,
                    StationLogoPath = string.Empty,
                    RadioStationCellType = RadioStationCellType.Separator,
                    Url = string.Empty,
                    RadioStationSlug = string.Empty
                },

                new RadioStation
                {
                    StationMount = "DUBROVNIK",
                    StationName = "Radio Dubrovnik",
                    StationLogoPath = "dubrovnik.png",
                    Url = "http://radio.example/radio-dubrovnik/",
                    RadioStationSlug = "radio-dubrovnik",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/DUBROVNIKAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "KNIN",
                    StationName = "Radio Knin",
                    StationLogoPath = "knin.png",
                    Url = "http://radio.example/radio-knin/",
                    RadioStationSlug = "radio-knin",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/KNINAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "OSIJEK",
                    StationName = "Radio Osijek",
                    StationLogoPath = "osijek.png",
                    Url = "http://radio.example/radio-osijek/",
                    RadioStationSlug = "radio-osijek",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/OSIJEKAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "PULA",
                    StationName = "Radio Pula",
                    StationLogoPath = "pula.png",
                    Url = "http://radio.example/radio-pula/",
                    RadioStationSlug = "radio-pula",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/PULAAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "RIJEKA",
                    StationName = "Radio Rijeka",
                    StationLogoPath = "rijeka.png",
                    Url = "http://radio.example/radio-rijeka/",
                    RadioStationSlug = "radio-rijeka",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/RIJEKAAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "SLJEME",
                    StationName = "Radio Sljeme",
                    StationLogoPath = "sljeme.png",
                    Url = "http://radio.example/radio-sljeme/",
                    RadioStationSlug = "radio-sljeme",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/SLJEMEAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "SPLIT",
                    StationName = "Radio Split",
                    StationLogoPath = "split.png",
                    Url = "http://radio.example/radio-split/",
                    RadioStationSlug = "radio-split",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/SPLITAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = "ZADAR",
                    StationName = "Radio Zadar",
                    StationLogoPath = "zadar.png",
                    Url = "http://radio.example/radio-zadar/",
                    RadioStationSlug = "radio-zadar",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/ZADARAAC.m3u8"
                },

                new RadioStation
                {
                    StationMount = string.Empty,
                    StationName = string.Empty,
                    StationLogoPath = string.Empty,
                    RadioStationCellType = RadioStationCellType.Separator,
                    Url = string.Empty,
                    RadioStationSlug = string.Empty
                },

                new RadioStation
                {
                    StationMount = "VOICEOFCROATIA",
                    StationName = "Glas Hrvatske",
                    StationLogoPath = "glas.png",
                    Url = "http://world-service.example/hr/",
                    RadioStationSlug = "glas-hrvatske",
                    RadioStationCellType = RadioStationCellType.RadioStation,
                    HlsStreamUrl = "http://playerservices.streamtheworld.com/api/livestream-redirect/VOICEOFCROATIAAAC.m3u8"
                }
            };

            // Resolved once; when no platform implementation is registered this is null, and
            // PlayRadio and PauseRadio then return false.
            _radioService = DependencyService.Get<IRadioService>();

            // With no saved mount the first real station is chosen; with a saved mount that
            // matches none of the entries, FirstOrDefault leaves the current station null.
            if (string.IsNullOrWhiteSpace(Settings.CurrentRadioStationMount))
                CurrentRadioStation =
                    RadioStations?.FirstOrDefault(x => x.RadioStationCellType.Equals(RadioStationCellType.RadioStation));
            else
                CurrentRadioStation =
                    RadioStations?.FirstOrDefault(x => x.StationMount.Equals(Settings.CurrentRadioStationMount));

            // Starts in the loading state until the first batch of tracks reaches
            // AddPlayedTracksToCollection.
            IsLoadingPlayedTracks = true;

            // The first show lookup runs one second after construction; FetchShowInfo then keeps
            // rescheduling itself.
            Device.StartTimer(TimeSpan.FromSeconds(1), FetchShowInfo);
        }

        /// <summary>
        /// Clears the suspension flag before restarting the timers, because both timer callbacks
        /// stop as soon as they see it set. The socket connects only if the radio is playing.
        /// </summary>
        public void StartWebStuff()
        {
            _appSuspended = false;
            Device.StartTimer(TimeSpan.FromSeconds(1), FetchShowInfo);
            StartWebSocket();
        }

        /// <summary>
        /// Setting the flag stops the FetchShowInfo and CheckWebSocket chains on their next tick,
        /// and the socket is torn down right away.
        /// </summary>
        public void StopWebStuff()
        {
            _appSuspended = true;
            KillWebSocket();
        }

        /// <summary>
        /// Requires a selected station and IsPlaying; otherwise it returns before touching the
        /// watchdog, token or socket.
        /// </summary>
        private void StartWebSocket()
        {
            if (_currentRadioStation == null
                || !IsPlaying)
                return;

            // A watchdog runs every second and reconnects when the socket is neither Open nor
            // Connecting. Only one runs at a time, and it stops itself once the app is suspended.
            if (!_isCheckingWebSocket)
            {
                _isCheckingWebSocket = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), CheckWebSocket);
            }

            try
            {
                // Cancelling the previous token ends the previous receive loop before its socket
                // is disposed below.
                _cts?.Cancel();
                _cts?.Dispose();
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }
            finally
            {
                // A fresh token is made even if cancel or dispose threw, so the new connection
                // never reuses a cancelled source.
                _cts = new CancellationTokenSource();
            }

            try
            {
                _webSocketClient?.Dispose();
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }
            finally
            {
                _webSocketClient = new ClientWebSocket();
            }

            // The loop keeps the socket and token made here, so a later StartWebSocket or
            // KillWebSocket, which replace the fields, ends it and never hands it the new socket.
            var webSocketClient = _webSocketClient;
            var cts = _cts;
            Task.Run(async () =>
            {
                try
                {
                    // Connecting, sending and receiving all use the same token, so cancelling it
                    // aborts whichever await is pending.
                    await webSocketClient.ConnectAsync(new Uri(WebSocketUrl), cts.Token);

                    // The slug is read from the field after the connection opens, so it reflects
                    // the station selected at that moment.
                    string radioStationSlug = _currentRadioStation?.RadioStationSlug;
                    // The first message subscribes this connection to the station's channel.
                    var subscriptionMessage = JsonConvert.SerializeObject(new
                    {
                        cmd = "set_program_channel",
                        data = radioStationSlug
                    });
                    var msgBytes = Encoding.UTF8.GetBytes(subscriptionMessage);
                    var outputBuffer = new ArraySegment<byte>(msgBytes);

                    await webSocketClient.SendAsync(outputBuffer,
                        WebSocketMessageType.Text, true, cts.Token);

                    // The second message asks for up to 100 recent playlist entries, which come
                    // back as an on_get_playlist reply.
                    var playlistMessage = JsonConvert.SerializeObject(new
                    {
                        cmd = "get_playlist",
                        channel = radioStationSlug,
                        limit = 100
                    });
                    var playlistMsgBytes = Encoding.UTF8.GetBytes(playlistMessage);
                    var playlistBuffer = new ArraySegment<byte>(playlistMsgBytes);

                    await webSocketClient.SendAsync(playlistBuffer,
                        WebSocketMessageType.Text, true,
                        cts.Token);


                    // A closed or aborted socket ends the loop, and the watchdog reconnects.
                    while (!cts.IsCancellationRequested
                           && webSocketClient.State == WebSocketState.Open)
                    {
                        try
                        {
                            // A 2 MiB buffer is allocated for each message; chunks are copied into
                            // the memory stream, so larger messages still arrive whole.
                            var receiveBuffer = new byte[2097152];
                            var inputBuffer = new ArraySegment<byte>(receiveBuffer);
                            WebSocketReceiveResult receiveResult = null;

                            // Process the whole message, even if it's huge.
                            using (var ms = new MemoryStream())
                            {
                                // Reading stops at the end of a message or on a read that returns
                                // zero bytes; either way receiveResult holds the last read.
                                while ((receiveResult = await webSocketClient.ReceiveAsync(inputBuffer, cts.Token))
                                       .Count > 0)
                                {
                                    ms.Write(inputBuffer.Array, inputBuffer.Offset, receiveResult.Count);
                                    if (receiveResult.EndOfMessage)
                                        break;
                                }

                                // Binary and close frames are read but not processed.
                                if (receiveResult.MessageType == WebSocketMessageType.Text)
                                {
                                    ms.Seek(0, SeekOrigin.Begin);
                                    var contentMessage =
                                        JsonConvert.DeserializeObject<WebSocketMessage>(
                                            Encoding.UTF8.GetString(ms.ToArray()));

                                    // Commands are matched case-insensitively; any other command
                                    // is ignored.
                                    switch (contentMessage?.Cmd?.ToLowerInvariant())
                                    {
                                        // The initial playlist reply goes to AddPlayedTracks as
                                        // one batch, which usually rebuilds the list. The list is
                                        // bound to the page, so it changes on the main thread only.
                                        case "on_get_playlist":
                                            {
                                                // Select is deferred, so the PlayedTrack objects are
                                                // created when ToList runs inside the main-thread
                                                // callback.
                                                var items = contentMessage?.Data?.Items?
                                                    .Select(x => new PlayedTrack(x));
                                                if (items != null)
                                                    Device.BeginInvokeOnMainThread(() => AddPlayedTracks(items.ToList()));
                                            }
                                            break;
                                        case "on_playlist_update":
                                            {
                                                var message = contentMessage?.Data?.Items?.FirstOrDefault();
                                                // Only the first item of an update is used, and only
                                                // when its Type is 1; other types are dropped.
                                                if (message != null && message.Type == 1)
                                                {
                                                    // Goes through AddPlayedTracks like the full
                                                    // playlist, so a track that is already shown is not
                                                    // added twice.
                                                    var newPlayedTrack = new PlayedTrack(message);
                                                    Device.BeginInvokeOnMainThread(() =>
                                                        AddPlayedTracks(new List<PlayedTrack> { newPlayedTrack }));
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception exc) when (!cts.IsCancellationRequested)
                        {
                            App.ReportException(exc);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Returns true to keep Device.StartTimer calling it every second; once the app is
        /// suspended, the assignment clears the flag and returns false in one step.
        /// </summary>
        private bool CheckWebSocket()
        {
            if (_appSuspended)
                return _isCheckingWebSocket = false;

            // While paused nothing is checked, but the timer keeps running so it can act once
            // playback starts again.
            if (IsPlaying)
            {
                // The socket is set to null by KillWebSocket, or may be closed or aborted after a
                // drop. Either case triggers a full teardown and a new connection, while a socket
                // still connecting is left to finish.
                if (_webSocketClient == null
                    || (_webSocketClient.State != WebSocketState.Open
                        && _webSocketClient.State != WebSocketState.Connecting))
                {
                    // Teardown comes first so StartWebSocket starts from null fields, and the
                    // watchdog flag is still set, so no second timer is started.
                    KillWebSocket();
                    StartWebSocket();
                }
            }

            return true;
        }

        /// <summary>
        /// Both fields are nulled, so CheckWebSocket and later null-conditional calls see "no
        /// connection". The teardown can safely run twice.
        /// </summary>
        private void KillWebSocket()
        {
            try
            {
                _cts?.Cancel();
                _cts?.Dispose();
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }
            finally
            {
                _cts = null;
            }

            try
            {
                _webSocketClient?.Dispose();
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }
            finally
            {
                _webSocketClient = null;
            }
        }

        /// <summary>
        /// Each timer tick returns false, so every call is one-shot and the chain continues only
        /// through the new timer it schedules.
        /// </summary>
        private bool FetchShowInfo()
        {
            if (_appSuspended)
                return false;

            try
            {
                // A lookup starts only when there is no show yet or the current show has ended;
                // otherwise the code falls through to the one-second retry.
                if (CurrentShowInfo == null
                    || CurrentShowInfo.End < DateTime.Now)
                {
                    var success = false;
                    // The lookup runs in the background and is not awaited; it sets
                    // CurrentShowInfo and the captured success flag from that task.
                    Task.Run(async () =>
                    {
                        try
                        {
                            var radioStationSlug = CurrentRadioStation?.RadioStationSlug;
                            // With no station or an empty slug, nothing is fetched and the
                            // one-second retry runs.
                            if (!string.IsNullOrWhiteSpace(radioStationSlug))
                            {
                                var currentlyStreamingDto =
                                     await _apiService.GetCurrentlyStreamingInfo(radioStationSlug);
                                if (currentlyStreamingDto != null)
                                {
                                    // Only the show's current entry is kept; the setter ignores it
                                    // if its Begin matches the show already held.
                                    CurrentShowInfo = new ShowInfo(currentlyStreamingDto.show.current);
                                    success = true;
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            App.ReportException(exc);
                        }
                    });

                    // success is read right after the background task is started. When it is true,
                    // the next check is timed to the show's end; otherwise control reaches the
                    // one-second retry below.
                    if (success)
                    {
                        // Ten seconds are added past the end time. For example, a show ending at
                        // 20:00 checked at 19:30 schedules the next call in 30 minutes and 10
                        // seconds.
                        Device.StartTimer(CurrentShowInfo.End.Subtract(DateTime.Now).Add(TimeSpan.FromSeconds(10)),
                            FetchShowInfo);
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }
            // Also reached after an exception, so the chain survives failed lookups and stops only
            // when the app is suspended.
            Device.StartTimer(TimeSpan.FromSeconds(1), FetchShowInfo);
            return false;
        }

        /// <summary>
        /// Restarting while already playing pauses first, which also kills the socket, so the new
        /// station gets a fresh connection.
        /// </summary>
        public bool PlayRadio()
        {
            if (IsPlaying)
                PauseRadio();
            // The station is passed to the platform service by its mount; a null service or null
            // station yields false, and IsPlaying follows the result.
            var result = _radioService?.PlayRadio(CurrentRadioStation?.StationMount) ?? false;
            IsPlaying = result;
            // Connects only when the play call succeeded, because StartWebSocket returns early
            // when IsPlaying is false.
            StartWebSocket();
            return result;
        }

        public bool PauseRadio()
        {
            var result = _radioService?.StopRadio() ?? false;
            // A successful stop sets IsPlaying to false; a failed stop sets it to true, whatever
            // it was before.
            IsPlaying = !result;
            // The socket is torn down whether or not the stop succeeded.
            KillWebSocket();
            return result;
        }

        /// <summary>
        /// Returns false when the requested station is already playing, and otherwise returns the
        /// result of PlayRadio.
        /// </summary>
        public bool SetCurrentStation(RadioStation radioStation)
        {
            try
            {
                // The same station that is stopped passes this check, so selecting it again
                // restarts playback.
                if (radioStation?.StationMount == CurrentRadioStation?.StationMount && IsPlaying)
                    return false;

                // The old station's tracks and show are cleared first; with CurrentShowInfo null,
                // the next FetchShowInfo tick looks up the new station's show.
                ClearPlayedTracksCollection();
                CurrentShowInfo = null;
                CurrentRadioStation = radioStation;
                return PlayRadio();
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
                return false;
            }
        }

        /// <summary>
        /// Appends in the given order and then ends the loading state that
        /// ClearPlayedTracksCollection began.
        /// </summary>
        private void AddPlayedTracksToCollection(List<PlayedTrack> playedTracks)
        {
            foreach (var playedTrack in playedTracks)
            {
                PlayedTracks.Add(playedTrack);
            }

            IsLoadingPlayedTracks = false;
        }

        /// <summary>
        /// Turns the loading indicator on until the next rebuild completes in
        /// AddPlayedTracksToCollection.
        /// </summary>
        private void ClearPlayedTracksCollection()
        {
            IsLoadingPlayedTracks = true;
            PlayedTracks.Clear();
        }

        /// <summary>
        /// Receives both the full playlist batch and single live updates, always on the main
        /// thread.
        /// </summary>
        private void AddPlayedTracks(List<PlayedTrack> playedTracks)
        {
            try
            {
                // The work depends on how many incoming tracks are not yet shown. With more than
                // one, or one and an empty list, the whole list is rebuilt. With exactly one and a
                // non-empty list, it goes on top. With none, nothing changes.
                var newPlayedTracks = playedTracks
                    .Where(x => !PlayedTracks.Any(y => y.Equals(x)))
                    .ToList();

                // Example: an empty list and a reply of 3 tracks gives 3 new, so the list is
                // rebuilt; 10 shown tracks and an update with 1 unseen track goes to the insert
                // branch; an update already shown gives 0, so nothing changes.
                if (newPlayedTracks.Count > 1 || (newPlayedTracks.Count == 1 && !PlayedTracks.Any()))
                {
                    ClearPlayedTracksCollection();

                    // The rebuild uses the whole incoming list, not only the new tracks, and keeps
                    // the first track for each Title, ArtistName and StartedAt combination.
                    var groupedPlayedTracks = playedTracks
                        .GroupBy(x => new { x.Title, x.ArtistName, x.StartedAt })
                        .Select(group => group.First())
                        .ToList();

                    AddPlayedTracksToCollection(groupedPlayedTracks);
                }
                else if (newPlayedTracks.Count == 1)
                {
                    // The newest track goes to index 0, so the list stays newest-first; this path
                    // leaves IsLoadingPlayedTracks unchanged.
                    var possiblyNewPlayedTrack = newPlayedTracks.ElementAt(0);
                    if (!PlayedTracks.Any(x => x.Equals(possiblyNewPlayedTrack)))
                        PlayedTracks.Insert(0, possiblyNewPlayedTrack);
                }
            }
            catch (Exception exc)
            {
                App.ReportException(exc);
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; dependent properties are passed by nameof.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
