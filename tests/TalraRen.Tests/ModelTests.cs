/*
 * Checks the models and converters on their own, without launching the app: how PlayedTrack is
 * built from a WebSocket item, how PlayedTrack equality works, how ShowInfo parses dates, and what
 * the station converters return.
 */
using System;
using System.Globalization;
using TalraRen.Converters;
using TalraRen.DTOs;
using TalraRen.Models;
using Xunit;

namespace TalraRen.Tests
{
    public class ModelTests
    {
        [Fact]
        public void PlayedTrack_FromAMessageItem_TakesUnixSecondsAsLocalTime_AndIgnoresOneOrLess()
        {
            var track = new PlayedTrack(new WebSocketMessageDataItem { Artist = "Gibonni", Title = "Libar", Timestamp = 1700000000 });

            // 1700000000 seconds after the epoch is 14 November 2023, 22:13:20 UTC, shown as local
            // time.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToLocalTime(), track.TimeStart);
            Assert.Equal("Gibonni - Libar", track.Track);
            // A timestamp of 1 is ignored and leaves TimeStart at DateTime.MinValue; a null item
            // leaves the fields null rather than throwing.
            Assert.Equal(DateTime.MinValue, new PlayedTrack(new WebSocketMessageDataItem { Timestamp = 1 }).TimeStart);
            Assert.Null(new PlayedTrack(null).Title);
        }

        [Fact]
        public void PlayedTracks_AreEqualToTheMinute_InEqualsAndInTheComparer()
        {
            var start = new DateTime(2024, 3, 5, 14, 0, 10);
            PlayedTrack At(DateTime time, string title = "Libar") => new PlayedTrack { ArtistName = "Gibonni", Title = title, TimeStart = time };
            var comparer = new PlayedTrackComparer();

            // 14:00:10 plus 40 seconds is 14:00:50, the same minute, so the tracks are equal; plus
            // 50 seconds is 14:01:00, the next minute, so they are not.
            Assert.True(At(start).Equals(At(start.AddSeconds(40))));
            Assert.True(comparer.Equals(At(start), At(start.AddSeconds(40))));
            Assert.Equal(comparer.GetHashCode(At(start)), comparer.GetHashCode(At(start.AddSeconds(40))));
            Assert.False(At(start).Equals(At(start.AddSeconds(50))));
            Assert.False(comparer.Equals(At(start), At(start.AddSeconds(50))));
            Assert.False(comparer.Equals(At(start), At(start, "Cesarica")));
            Assert.False(comparer.Equals(At(start), null));
            Assert.False(At(start).Equals("Libar"));
        }

        [Fact]
        public void ShowInfo_ReadsOnlyTheExactDateFormat()
        {
            // "5.3.2024" has no leading zeros, so End is not parsed and stays DateTime.MinValue.
            var show = new ShowInfo(new ShowInfoDto { begin = "05.03.2024 14:00", end = "5.3.2024 15:00", caption = "Vijesti" });

            Assert.Equal(new DateTime(2024, 3, 5, 14, 0, 0), show.Begin);
            Assert.Equal(DateTime.MinValue, show.End);
            Assert.Equal("Vijesti", show.Title);
        }

        [Fact]
        public void Converters_GiveTheStationsNameAndLogo_AndEmptyForAnythingElse()
        {
            var station = new RadioStation { StationName = "Radio Split", StationLogoPath = "split.png" };
            var name = new CurrentRadioStationToStationNameConverter();
            var logo = new CurrentRadioStationToStationLogoConverter();

            Assert.Equal("Radio Split", name.Convert(station, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("split.png", logo.Convert(station, typeof(string), null, CultureInfo.InvariantCulture));
            // Null, or anything other than a RadioStation, converts to an empty string.
            Assert.Equal("", name.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("", logo.Convert("Radio Split", typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
