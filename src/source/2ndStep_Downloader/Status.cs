namespace Downloader
{
    public enum Status
    {
        DownloaderInitialization,
        GeneralError,
        DotNetFrameworkInstallation,
        LauncherDownload,
        LauncherInstallation,
        LauncherInstalled
    }
}
