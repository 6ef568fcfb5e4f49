using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Globalization;

namespace PelroVik.Mango.Utilities.Net
{
    public class HttpUtility
    {
        public static string CorrectEncoding(string jsonText)
        {
            int index = jsonText.IndexOf('\\');

            while (index >= 0 && index + 1 < jsonText.Length)
            {
                int uniCode;

                // Only a backslash, u and four hex digits make an escape. Any other escape, such as
                // the escaped backslash of a path like "C:\\users", is passed over whole.
                if (jsonText[index + 1] == 'u' && index + 6 <= jsonText.Length &&
                    Int32.TryParse(jsonText.Substring(index + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uniCode))
                {
                    string escapeSequence = jsonText.Substring(index, 6);

                    string character = GetCharacter(escapeSequence);

                    // Only this escape is replaced, so text after it is read as it came.
                    jsonText = jsonText.Remove(index, 6).Insert(index, character);
                    // The search restarts one past the inserted character, so even an inserted
                    // backslash is not read again as an escape start.
                    index = jsonText.IndexOf('\\', index + 1);
                }
                else
                {
                    // Skips the backslash and the character it escapes, so the second backslash of
                    // an escaped backslash is never taken as a new escape.
                    index = jsonText.IndexOf('\\', index + 2);
                }
            }

            return jsonText;
        }

        public static string GetCharacter(string unicodeCharacter)
        {
            unicodeCharacter = unicodeCharacter.Replace("\\u", "");

            int uniCode = Int32.Parse(unicodeCharacter, NumberStyles.HexNumber);

            return Convert.ToChar(uniCode).ToString();
        }
    }

    /// <summary>
    /// UTF has the same value as Normal, so both select the plain reader.
    /// </summary>
    public enum ResponseEncoding
    {
        Normal,
        UTF = Normal,
        Compressed
    }

    public class DownloadManager
    {
        public delegate void DownloadFinishedDelegate(string data, Uri responseUri, string requestName, object requestArgument);
        /// <summary>
        /// Static, so every handler sees every download's result; requestName and requestArgument
        /// tell the downloads apart.
        /// </summary>
        public static event DownloadFinishedDelegate DownloadFinished;

        public delegate void DownloadFailedDelegate(string message, string requestName, object requestArgument);
        public static event DownloadFailedDelegate DownloadFailed;

        public static void Download(Uri url, ResponseEncoding encoding, string requestName, object requestArgument)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                // Asks for gzip only in Compressed mode, since the Normal reader reads the bytes
                // as plain text.
                if (encoding == ResponseEncoding.Compressed)
                    req.Headers["Accept-Encoding"] = "gzip, deflate";

                // Passed as the async state so the callback can get back the request and hand the
                // name and argument to the events.
                var webRequestBlock = new HttpWebRequestContainer(req, requestName, requestArgument);

                if (encoding == ResponseEncoding.Compressed)
                    req.BeginGetResponse(new AsyncCallback(DownloadCompressedResponse), webRequestBlock);
                else
                    req.BeginGetResponse(new AsyncCallback(DownloadNormalResponse), webRequestBlock);
            }
            catch (Exception ex)
            {
                // Only errors thrown while creating or starting the request land here; later
                // failures arrive in the callbacks.
                if (DownloadFailed != null)
                    DownloadFailed(ex.Message, requestName, requestArgument);
            }
        }

        /// <summary>
        /// A failure here is never reported directly: the Normal retry raises DownloadFailed if it
        /// fails too.
        /// </summary>
        private static void DownloadCompressedResponse(IAsyncResult asyncResult)
        {
            var webRequestBlock = (HttpWebRequestContainer)asyncResult.AsyncState;

            try
            {
                string data = String.Empty;
                Uri responseUri;

                using (HttpWebResponse response = (HttpWebResponse)webRequestBlock.HttpWebRequest.EndGetResponse(asyncResult))
                {
                    responseUri = response.ResponseUri;

                    using (ICSharpCode.SharpZipLib.GZip.GZipInputStream gZipStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(response.GetResponseStream()))
                        using (StreamReader streamReader = new StreamReader(gZipStream))
                            data = streamReader.ReadToEnd();
                }

                if (DownloadFinished != null)
                    DownloadFinished(data, responseUri, webRequestBlock.RequestName, webRequestBlock.RequestArgument);
            }
            catch (Exception)
            {
                // Decompression failed, so download the uncompressed way...
                Download(webRequestBlock.HttpWebRequest.RequestUri, ResponseEncoding.Normal, webRequestBlock.RequestName, webRequestBlock.RequestArgument);
                return;
            }

        }

        private static void DownloadNormalResponse(IAsyncResult asyncResult)
        {
            var webRequestBlock = (HttpWebRequestContainer)asyncResult.AsyncState;

            try
            {
                string data = String.Empty;
                Uri responseUri;

                using (HttpWebResponse response = (HttpWebResponse)webRequestBlock.HttpWebRequest.EndGetResponse(asyncResult))
                {
                    responseUri = response.ResponseUri;

                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        data = streamReader.ReadToEnd();
                }

                if (DownloadFinished != null)
                    DownloadFinished(data, responseUri, webRequestBlock.RequestName, webRequestBlock.RequestArgument);
            }
            catch (Exception ex)
            {
                // Also covers EndGetResponse, which throws on an HTTP error status, and reading
                // the body.
                if (DownloadFailed != null)
                    DownloadFailed(ex.Message, webRequestBlock.RequestName, webRequestBlock.RequestArgument);
            }
        }
    }
}
