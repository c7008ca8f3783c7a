// Stand-in for FFImageLoading.Forms's CachedImage as this app uses it: an Image (Source, Aspect
// and sizes are all the app sets).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
