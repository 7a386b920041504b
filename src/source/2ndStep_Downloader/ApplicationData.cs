namespace Downloader
{
    public class ApplicationData
    {
        public string ReferrerUrl { get; set; }
    }
}
