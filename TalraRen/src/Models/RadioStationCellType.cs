namespace TalraRen.Models
{
    /// <summary>
    /// How a side menu row is shown: a station, or a separator between the station groups.
    /// </summary>
    public enum RadioStationCellType
    {
        RadioStation,
        Separator
    }
}
