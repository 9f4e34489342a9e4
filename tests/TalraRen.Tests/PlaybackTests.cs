/*
 * Plays and pauses a station through the app's data service and the radio service, checking the
 * player and notification lines printed after a mark taken before each step. The tests wait for
 * the main thread to go idle before reading that output, so work queued there has finished.
 */
using AndroidHost;
using TalraRen.Interfaces;
using Xamarin.Forms;
using Xunit;
using static TalraRen.Tests.AppFixture;

namespace TalraRen.Tests
{
    public class PlaybackTests : AppTest
    {
        /// <summary>
        /// Each expected stream URL is this prefix plus the mount and "AAC.m3u8", so PROGRAM2 gives
        /// ".../PROGRAM2AAC.m3u8".
        /// </summary>
        const string Stream = "http://playerservices.streamtheworld.com/api/livestream-redirect/";

        [Fact]
        public void PlayThenPause_FromDataService_PlaysTheStationWithItsNotification_ThenReleasesBoth()
        {
            Launch("PROGRAM2");
            // Pausing first means the play below starts from a paused state, and its output is
            // kept apart from anything printed at launch.
            App.DataService.PauseRadio();
            var mark = Mark;

            Assert.True(App.DataService.PlayRadio());
            MainThread.WaitIdle();
            var played = PrintedSince(mark);
            Assert.Contains($"MediaPlayer: playing {Stream}PROGRAM2AAC.m3u8", played);
            Assert.Contains("Notification: posted \"Drugi program\"", played);

            mark = Mark;
            Assert.True(App.DataService.PauseRadio());
            MainThread.WaitIdle();
            var paused = PrintedSince(mark);
            Assert.Contains($"MediaPlayer: released {Stream}PROGRAM2AAC.m3u8", paused);
            Assert.Contains("Notification: removed \"Drugi program\"", paused);
            Assert.True(App.DataService.IsPaused);
        }

        [Fact]
        public void PlayerService_LeavesPlaybackForAnUnknownMount_AndReleasesTheFirstPlayerOnASecondStart()
        {
            Launch();
            var radio = DependencyService.Get<IRadioService>();
            var mark = Mark;

            radio.PlayRadio("NOWHERE");
            MainThread.WaitIdle();
            // An unknown mount prints nothing from the player, and the player started at launch is
            // left running.
            Assert.DoesNotContain("MediaPlayer", PrintedSince(mark));

            radio.PlayRadio("PROGRAM3");
            MainThread.WaitIdle();
            var switched = PrintedSince(mark);
            // The released player is PROGRAM1, the one that Launch() with no mount started, not
            // the ignored NOWHERE request.
            Assert.Contains($"MediaPlayer: released {Stream}PROGRAM1AAC.m3u8", switched);
            // The old player must be released before the new stream starts playing.
            Assert.True(switched.IndexOf("released") < switched.IndexOf($"playing {Stream}PROGRAM3AAC.m3u8"));
        }
    }
}
