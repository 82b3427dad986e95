// Stand-in for HttpClientAdapter (the updater's download client, Plugins\AppUpdate\HttpClientAdapter.dll; not
// served by any registry): downloads the update file with the framework's WebClient, reporting progress.
using System;
using System.IO;
using System.Net;

/// <summary>Download progress: percent done (0..100), total bytes (-1 when unknown), bytes received. Returning
/// false cancels the download.</summary>
public delegate bool ProgressCallbackDelegate(double dProgress, int nTotalSize, int nRecevied);

public class HttpClientAdapter
{
    /// <summary>The update server: a web address or a folder (the AppUpdate.dll stand-in reads the same).</summary>
    private const string ServerVariable = "APPUPDATE_SERVER_DIR";

    private readonly ProgressCallbackDelegate progressCallback;

    /// <param name="appUpdatePath">Path of the update client library (AppUpdate.dll).</param>
    public HttpClientAdapter(string appUpdatePath, ProgressCallbackDelegate progressCallback)
    {
        this.progressCallback = progressCallback;
    }

    /// <summary>
    /// Downloads serverFile to localFile and returns whether it arrived whole. serverFile is an absolute
    /// address (http, https, file) or a name under the server named by APPUPDATE_SERVER_DIR.
    /// </summary>
    public bool DownLoadFile(string serverFile, string localFile)
    {
        Uri source;
        if (!Uri.TryCreate(serverFile, UriKind.Absolute, out source))
        {
            var server = Environment.GetEnvironmentVariable(ServerVariable);
            Uri baseUri;
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server.TrimEnd('/', '\\') + "/", UriKind.Absolute, out baseUri)
                || !Uri.TryCreate(baseUri, serverFile, out source))
                return false;
        }

        var partFile = localFile + ".part";
        var whole = false;
        try
        {
            using (var response = WebRequest.Create(source).GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(partFile))
            {
                var total = response.ContentLength;
                var buffer = new byte[81920];
                long received = 0;
                int read;
                var cancelled = false;
                while (!cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    received += read;
                    var percent = total > 0 ? 100.0 * received / total : 0;
                    cancelled = progressCallback != null && !progressCallback(percent, (int)total, (int)received);
                }
                whole = !cancelled && (total < 0 || received == total);
            }
        }
        catch (WebException)
        {
        }
        catch (IOException)
        {
        }

        if (!whole)
        {
            File.Delete(partFile);
            return false;
        }
        if (File.Exists(localFile))
            File.Delete(localFile);
        File.Move(partFile, localFile);
        return true;
    }
}
