/*
 * Exposes the CURL download manager base class as a service type, with no added members.
 */
using com.jalbero.jm.unity.net.curl;

public class DownloadManagerService : CURLDownloadManager
{
    
}
