/*
 * Reads the two NetAffx URLs from appSettings and turns each '*' in the full URL into '&'.
 */
using System;

namespace NetAffxDownloadTool
{
    class NetAffxURLs : INetAffxURLs
    {
        private const string NetAffxURL = "NetAffxURL";
        private const string NetAffxFullURL = "NetAffxFullURL";

        public bool GetNetAffxURLs(ref string netAffxURL, ref string netAffxFullURL)
        {
            try
            {
                netAffxURL = System.Configuration.ConfigurationManager.AppSettings["netAffxURL"];
                netAffxFullURL = System.Configuration.ConfigurationManager.AppSettings["netAffxFullURL"];
                // A missing netAffxFullURL key gives null here, so Replace throws and the catch
                // returns false.
                netAffxFullURL = netAffxFullURL.Replace('*', '&');
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
