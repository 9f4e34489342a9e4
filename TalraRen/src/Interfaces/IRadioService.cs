namespace TalraRen.Interfaces
{
    /// <summary>
    /// Playback on the platform, implemented by each head (MainActivity on Android) and found
    /// through DependencyService.
    /// </summary>
    public interface IRadioService
    {
        bool PlayRadio(string stationMount);
        bool StopRadio();
    }
}
