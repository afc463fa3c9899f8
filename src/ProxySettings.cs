/*
 * Holds proxy settings and keeps them in a key=value text file under the machine-wide application
 * data folder. GetStoredProxyInfo resets the properties to defaults and fills them from the file,
 * while SaveProxySettings takes new values and rewrites the file. Both run VerifyProxySettings,
 * which reports any problem in proxyMessage and may switch proxyEnabled off. The password is
 * stored encrypted and Base64-encoded, and is decrypted on load.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NetAffxDownloadTool
{
    public class ProxySettings : IProxySettings
    {
        private const string proxyFileName = "proxy.properties";
        private const string proxyFilePath = @"Zensaro\Common";
        /// <summary>
        /// Evaluated on each use, and combined with proxyFilePath to give the settings folder.
        /// </summary>
        private static string proxyFileRootPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        public string proxyAddr { get; private set; }
        public string proxyPort { get; private set; }
        public bool proxyEnabled { get; private set; }
        public string proxyUser { get; private set; }
        public string proxyPassword { get; private set; }
        public string proxyMessage { get; private set; }

        /// <summary>
        /// Makes sure the settings folder exists; if creating it fails, proxyMessage is set and
        /// logged, and false is returned.
        /// </summary>
        private bool InitializeProxySettings()
        {
            string outputFilePath = Path.Combine(proxyFileRootPath, proxyFilePath);
            if (!Directory.Exists(outputFilePath))
            {
                try
                {
                    Directory.CreateDirectory(outputFilePath);
                }
                catch (Exception)
                {
                    proxyMessage = string.Format("Unable to create the folder required to store proxy settings {0}.  Proxy settings cannot be set", outputFilePath);
                    NetAffxLog.Log(proxyMessage);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false only when the folder cannot be created; a missing file leaves the cleared
        /// defaults in place and still returns true.
        /// </summary>
        public bool GetStoredProxyInfo()
        {
            if (!InitializeProxySettings())
                return false;

            proxyEnabled = false;
            proxyAddr = string.Empty;
            proxyPort = string.Empty;
            proxyUser = string.Empty;
            proxyPassword = string.Empty;

            string proxyPathandFileName = GetProxyFileFullPath();
            if (File.Exists(proxyPathandFileName))
            {
                string line = string.Empty;
                StreamReader streamRead = new StreamReader(proxyPathandFileName);
                // Each recognised prefix overwrites its property, so a repeated key keeps its last
                // value; other lines, including # comments, are ignored.
                while ((line = streamRead.ReadLine()) != null)
                {
                    if (line.StartsWith("http.proxyPort="))
                        proxyPort = GetSetting(line);
                    if (line.StartsWith("http.proxyAddr="))
                        proxyAddr = GetSetting(line);
                    if (line.StartsWith("http.proxyEnabled="))
                    {
                        // Compares case-insensitively, so the True or False that SaveProxySettings
                        // writes is read back correctly.
                        if (GetSetting(line).Equals("true", StringComparison.OrdinalIgnoreCase))
                            proxyEnabled = true;
                        else
                            proxyEnabled = false;
                    }
                    if (line.StartsWith("http.proxyUser="))
                        proxyUser = GetSetting(line);
                    if (line.StartsWith("http.proxyPwd="))
                        proxyPassword = Decrypt(GetSetting(line), true);
                }
                streamRead.Close();

                // A problem found during verification disables the proxy even when the file
                // enabled it.
                VerifyProxySettings();
                if (!string.IsNullOrEmpty(proxyMessage))
                {
                    proxyMessage = string.Format(Properties.Resources.IncompleteInformation + "{0}\n", proxyMessage);
                    proxyEnabled = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fails in two cases: a disabled proxy with address and port but neither user nor
        /// password, or an enabled proxy missing any of port, address, user or password. For
        /// example, an enabled proxy with empty user and password gets the User Name and Proxy
        /// Password lines, is disabled and is logged.
        /// </summary>
        public bool VerifyProxySettings()
        {
            proxyMessage = string.Empty;
            if (!proxyEnabled && !string.IsNullOrEmpty(proxyPort) && !string.IsNullOrEmpty(proxyAddr) && string.IsNullOrEmpty(proxyUser) && string.IsNullOrEmpty(proxyPassword))
            {
                // This case leaves proxyEnabled unchanged and writes nothing to the log.
                proxyMessage = Properties.Resources.NeedNameAndPassword;
                return false;
            }

            if (proxyEnabled)
            {
                if (string.IsNullOrEmpty(proxyPort))
                    proxyMessage += "\n\rPort";

                if (string.IsNullOrEmpty(proxyAddr))
                    proxyMessage += "\n\rAddress";

                if (string.IsNullOrEmpty(proxyUser))
                    proxyMessage += "\n\rUser Name";

                if (string.IsNullOrEmpty(proxyPassword))
                    proxyMessage += "\n\rProxy Password";

                if (!string.IsNullOrEmpty(proxyMessage))
                {
                    proxyEnabled = false;
                    proxyMessage = string.Format(Properties.Resources.IncompleteInformation + "{0}\n", proxyMessage);
                    NetAffxLog.Log(proxyMessage);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The given values are adopted first, so even a rejected save changes the in-memory
        /// settings; if verification fails, the proxy is disabled and nothing is written.
        /// </summary>
        public bool SaveProxySettings(string port, string addr, string user, string password, bool enabled)
        {
            proxyMessage = string.Empty;
            proxyPort = port;
            proxyAddr = addr;
            proxyUser = user;
            proxyPassword = password;
            proxyEnabled = enabled;

            VerifyProxySettings();
            if (!string.IsNullOrEmpty(proxyMessage))
            {
                proxyEnabled = false;
                return false;
            }

            string path = GetProxyFileFullPath();

            try
            {
                // The old file is deleted before writing, so a failure after this point can leave
                // the file missing or only partly written.
                if (File.Exists(path))
                    File.Delete(path);
                using (StreamWriter file = new StreamWriter(path))
                {
                    file.WriteLine("#Shared proxy configuration settings");
                    file.WriteLine("#" + DateTime.Now.ToString("F"));
                    // These keys match the prefixes GetStoredProxyInfo reads back.
                    file.WriteLine("http.proxyPort=" + proxyPort);
                    file.WriteLine("http.proxyAddr=" + proxyAddr);
                    file.WriteLine("http.proxyEnabled=" + proxyEnabled.ToString());
                    file.WriteLine("http.proxyUser=" + proxyUser);
                    file.WriteLine("http.proxyPwd=" + Encrypt(proxyPassword, true));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from Encrypt, becomes the SaveError message and a
                // false result.
                proxyMessage = Properties.Resources.SaveError;
                NetAffxLog.Log(proxyMessage + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns everything after the first '=', so later '=' characters, such as Base64 padding,
        /// stay in the value.
        /// </summary>
        private string GetSetting(string line)
        {
            return line.Substring(line.IndexOf("=") + 1);
        }

        public string GetProxyFileFullPath()
        {
            return Path.Combine(proxyFileRootPath, proxyFilePath, proxyFileName);
        }

        /// <summary>
        /// The key comes from the first ten characters of proxyFilePath. With useHashing, its
        /// 16-byte MD5 digest becomes the TripleDES key, and the ECB ciphertext with PKCS7 padding
        /// is returned as Base64.
        /// </summary>
        private string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            string key = proxyFilePath.Substring(0, 10);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Reverses Encrypt using the same key derivation. Null or empty input is returned
        /// unchanged, and text that is not valid Base64 throws FormatException to the caller.
        /// </summary>
        private string Decrypt(string password, bool useHashing)
        {
            if (string.IsNullOrEmpty(password))
                return password;

            byte[] keyArray;
            byte[] toDecryptArray = Convert.FromBase64String(password);

            string key = proxyFilePath.Substring(0, 10);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }

}
