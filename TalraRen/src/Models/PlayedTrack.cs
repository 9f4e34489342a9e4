/*
 * One played track, built from a socket message item, with display helpers and equality on title,
 * artist and start minute.
 */
using System;

namespace TalraRen.Models
{
    public class PlayedTrack
    {
        public string Title { get; set; }
        public string ArtistName { get; set; }
        public string Type { get; set; }
        public DateTime TimeStart { get; set; }
        public string Track => $"{ArtistName} - {Title}";
        public string ArtistNameUppercase => ArtistName.ToUpperInvariant();
        public string TitleUppercase => Title.ToUpperInvariant();
        public string StartedAt => TimeStart.ToString("HH:mm");

        public PlayedTrack()
        {
        }

        public PlayedTrack(WebSocketMessageDataItem item)
        {
            Title = item?.Title;
            ArtistName = item?.Artist;
            
            // Timestamp is read as seconds since the Unix epoch and shown in local time; 60 adds
            // one minute to the epoch, while a value of 1 or below leaves TimeStart at its
            // default.
            if (item != null && item.Timestamp > 1)
            {
                var startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                startTime = startTime.AddSeconds(item.Timestamp);
                TimeStart = startTime.ToLocalTime();
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PlayedTrack item))
                return false;

            // Compares StartedAt, the HH:mm text, so two plays in the same minute on different
            // days count as equal.
            return Title == item.Title 
                   && ArtistName == item.ArtistName
                   && StartedAt.Equals(item.StartedAt);
        }
    }
}
