/*
 * Turns a ShowInfoDto into a model by copying its text fields and parsing its begin and end
 * strings into dates.
 */
using System;
using System.Globalization;
using TalraRen.DTOs;

namespace TalraRen.Models
{
    public class ShowInfo
    {
        public string LeadingImage { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string Url { get; set; }
        public string Content { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// dto is dereferenced directly, so it must not be null.
        /// </summary>
        public ShowInfo(ShowInfoDto dto)
        {
            LeadingImage = dto.leading_image;
            Url = dto.url;
            Content = dto.content;
            Title = dto.caption;
            
            // Only day.month.year hours:minutes with two-digit day, month, hour and minute parses;
            // any other text, null included, leaves Begin at DateTime.MinValue.
            if(DateTime.TryParseExact(dto.begin, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime begin))
                Begin = begin;

            // Same format rule as Begin; a failed parse leaves End at DateTime.MinValue.
            if(DateTime.TryParseExact(dto.end, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime end))
                End = end;
        }
    }
}
