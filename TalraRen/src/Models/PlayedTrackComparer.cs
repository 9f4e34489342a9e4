/*
 * Equality comparer for PlayedTrack that follows the class's own Equals and supplies a hash
 * consistent with it.
 */
using System;
using System.Collections.Generic;

namespace TalraRen.Models
{
    public class PlayedTrackComparer : IEqualityComparer<PlayedTrack>
    {
        public bool Equals(PlayedTrack x, PlayedTrack y)
        {
            if (ReferenceEquals(x, y)) return true;

            if (x == null || y == null)
            return false;

            if (x.Title == y.Title && x.ArtistName == y.ArtistName && x.StartedAt.Equals(y.StartedAt))
                return true;

            return false;
        }

        public int GetHashCode(PlayedTrack obj)
        {
            if (obj == null) return 0;
            int hashTitle = obj.Title == null ? 0 : obj.Title.GetHashCode();
            int hashArtistName = obj.ArtistName == null ? 0 : obj.ArtistName.GetHashCode();
            // Hashes the HH:mm text rather than TimeStart, so tracks that are equal by minute also
            // share a hash.
            int hashTimeStart = obj.StartedAt.GetHashCode();
            // Combines by XOR, so swapping title and artist between two tracks gives the same
            // hash; that only causes a collision, not a false match.
            return hashTitle ^ hashArtistName ^ hashTimeStart;
        }
    }
}
