/*
 * Carries an up-to-date flag, a force-update flag and a download URL.
 */
namespace Hub.Core.Models
{
    public class ClientResult
    {
        public bool UpToDate { get; set; }

        public bool ForceUpdate { get; set; }

        public string DownloadUrl { get; set; }
    }
}
