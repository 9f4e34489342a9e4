/*
 * Raw shapes for the now-streaming show: a show holding current and next entries, whose string
 * fields ShowInfo copies and parses into dates.
 */
namespace TalraRen.DTOs
{
    public class CurrentlyStreamingDto
    {
        public ShowDto show { get; set; }
    }

    public class ShowDto
    {
        public ShowInfoDto current { get; set; }
        public ShowInfoDto next { get; set; }
    }

    public class ShowInfoDto
    {
        public string leading_image { get; set; }
        public string begin { get; set; }
        public string end { get; set; }
        public string url { get; set; }
        public string content { get; set; }
        public string caption { get; set; }
    }
}
