/*
 * Contract for proxy settings that are loaded from and saved to a shared file and checked for
 * completeness, with problems reported through proxyMessage.
 */
namespace NetAffxDownloadTool
{
    interface IProxySettings
    {
        string proxyAddr { get; }
        string proxyPort { get; }
        bool proxyEnabled { get; }
        string proxyUser { get; }
        string proxyPassword { get; }
        string proxyMessage { get; }

        bool GetStoredProxyInfo();
        bool VerifyProxySettings();
        bool SaveProxySettings(string port, string addr, string user, string password, bool enabled);

        string GetProxyFileFullPath();

    }
}
