// Stands in for Xamarin.FFImageLoading.Forms.Droid's CachedImageRenderer: no renderer draws images here, so there is nothing to register.
namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
