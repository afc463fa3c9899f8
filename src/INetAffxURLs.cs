/*
 * Contract that fills in two NetAffx URLs and reports success.
 */
namespace NetAffxDownloadTool
{
    interface INetAffxURLs
    {
        bool GetNetAffxURLs(ref string netAffxURL, ref string netAffxFullURL);
    }
}
