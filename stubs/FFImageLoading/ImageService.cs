// Stands in for FFImageLoading's ImageService: it keeps the configuration the head hands it; no image is loaded.
using FFImageLoading.Config;

namespace FFImageLoading
{
    public class ImageService
    {
        private Configuration configuration;

        public static ImageService Instance { get; } = new ImageService();

        public void Initialize(Configuration configuration)
        {
            this.configuration = configuration;
        }
    }
}
