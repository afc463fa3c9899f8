/*
 * Checks ProxySettings on its own. One test confirms that saved settings load back unchanged into
 * a new object and that the password is not stored as plain text; the other shows which incomplete
 * entries saving refuses.
 */
using System.IO;
using Xunit;
using static NetAffxDownloadTool.Properties.Resources;

namespace NetAffxDownloadTool.Tests
{
    public class ProxySettingsTests
    {
        [Fact]
        public void Save_ThenLoadOnANewProxySettings_KeepsEveryField_AndStoresNoPlainPassword()
        {
            // As the window does: it loads the stored settings, which makes their folder, before it saves
            var saved = new ProxySettings();
            Assert.True(saved.GetStoredProxyInfo());
            Assert.True(saved.SaveProxySettings("8080", "proxy.example.com", "proxyuser", "proxy-secret", true));

            var loaded = new ProxySettings();
            Assert.True(loaded.GetStoredProxyInfo());
            // proxyMessage is expected to be empty, not null, after a good load.
            Assert.Equal(new object[] { "8080", "proxy.example.com", "proxyuser", "proxy-secret", true, "" },
                new object[] { loaded.proxyPort, loaded.proxyAddr, loaded.proxyUser, loaded.proxyPassword, loaded.proxyEnabled, loaded.proxyMessage });
            Assert.DoesNotContain("proxy-secret", File.ReadAllText(saved.GetProxyFileFullPath()));
        }

        [Fact]
        public void IncompleteProxy_IsRefused()
        {
            var settings = new ProxySettings();
            // With the proxy on but no port or address, saving is refused and proxyEnabled is left
            // false.
            Assert.False(settings.SaveProxySettings("", "", "proxyuser", "proxy-secret", true));
            Assert.StartsWith(IncompleteInformation, settings.proxyMessage);
            Assert.False(settings.proxyEnabled);

            // With an address and port but no user name or password, saving is refused even though
            // the proxy is off.
            Assert.False(settings.SaveProxySettings("8080", "proxy.example.com", "", "", false));
            Assert.Equal(NeedNameAndPassword, settings.proxyMessage);
        }
    }
}
