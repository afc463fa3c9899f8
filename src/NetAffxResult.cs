/*
 * Outcome codes of a download run; NoFilesDownloaded is -1.
 */
namespace NetAffxDownloadTool
{
    public enum NetAffxResult
    {
        NoFilesDownloaded = -1,
        Success = 0,
        Failed = 1,
        SuccessAndFailed = 2,
        Cancel = 3,
        CorrectUserInfo = 4
    }
}
