/*
 * Lazily builds one shared holder for the device services. The first read of Instance creates it
 * under a lock. It sets the location and camera services directly and takes the file-system and
 * audio services from the Xamarin.Forms DependencyService, so those platform implementations need
 * to be registered before that first read.
 */
using Ace.Common.FileSystem;
using Xamarin.Forms;

namespace Ace.Api
{
    public class AceApi
    {
        // our singleton instance
        private static volatile AceApi instance;
        private static readonly object syncRoot = new object();

        private AceApi()
        {
        }

        public static AceApi Instance
        {
            get
            {
                // The outer null test skips the lock once the instance exists. The inner test
                // stops a thread that waited on the lock from building a second instance.
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null) {
                            instance = new AceApi();

                            instance.LocationService = new LocationService();
                            instance.CameraService = new CameraService();
                            instance.FileSystemService = DependencyService.Get<IFileSystem>();
                            instance.AudioService = DependencyService.Get<IAudioService>();
                        }
                    }
                }

                return instance;
            }
        }

        public LocationService LocationService { get; private set; }

        public CameraService CameraService { get; private set; }

        public IFileSystem FileSystemService { get; private set; }

        public IAudioService AudioService { get; private set; }
    }
}
