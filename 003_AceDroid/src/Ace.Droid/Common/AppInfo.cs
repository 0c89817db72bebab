using System.Reflection;
using Ace.Api.Services;

namespace Ace.Droid.Common
{
    /// <summary>
    /// The app's version and build, read from the version info of the app's assembly.
    /// </summary>
    public class AppInfo : IAppInfo
    {
        private static readonly Assembly AppAssembly = typeof(App).GetTypeInfo().Assembly;

        public string Version
        {
            get
            {
                var fileVersion = AppAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                return fileVersion != null ? fileVersion.Version : AppAssembly.GetName().Version.ToString(3);
            }
        }

        public string Build => AppAssembly.GetName().Version.ToString();
    }
}
