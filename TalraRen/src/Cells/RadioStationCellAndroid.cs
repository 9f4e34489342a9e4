namespace TalraRen.Cells
{
    /// <summary>
    /// The station row on Android: the station's name and the link icon that opens its page.
    /// </summary>
    public class RadioStationCellAndroid : RadioStationCell
    {
    }
}
