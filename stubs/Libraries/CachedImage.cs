// Stand-in for Xamarin.FFImageLoading.Forms, which NuGet here does not serve: CachedImage hands
// on to Xamarin.Forms' Image, without a cache of its own.
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}
