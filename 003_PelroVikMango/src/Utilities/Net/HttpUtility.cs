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
            while (jsonText.Contains("\\u"))
            {
                int index = jsonText.IndexOf("\\u");

                string escapeSequence = jsonText.Substring(index, 6).ToString();

                string character = GetCharacter(escapeSequence);

                // Replace swaps every copy of the same escape at once, so the loop runs once per
                // distinct escape.
                jsonText = jsonText.Replace(escapeSequence, character);
            }

            return jsonText;
        }

        public static string GetCharacter(string unicodeCharacter)
        {
            unicodeCharacter = unicodeCharacter.Replace("\\u", "");

            int uniCode = Int32.Parse(unicodeCharacter, NumberStyles.HexNumber);

            // Takes only a single UTF-16 code unit, so a surrogate pair comes out as two separate
            // halves.
            return Convert.ToChar(uniCode).ToString();
        }
    }

    public enum ResponseEncoding
    {
        Normal,
        UTF = Normal,
        Compressed
    }

    /// <summary>
    /// Results arrive through static events that are raised on the response callback thread, so UI
    /// handlers must dispatch to the UI thread themselves.
    /// </summary>
    public class DownloadManager
    {
        public delegate void DownloadFinishedDelegate(string data, Uri responseUri, string requestName, object requestArgument);
        public static event DownloadFinishedDelegate DownloadFinished;

        public delegate void DownloadFailedDelegate(string message, string requestName, object requestArgument);
        public static event DownloadFailedDelegate DownloadFailed;

        public static void Download(Uri url, ResponseEncoding encoding, string requestName, object requestArgument)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                // Asks for gzip even in Normal mode, so a server that honours this header can send
                // compressed bytes to the plain reader.
                req.Headers["Accept-Encoding"] = "gzip, deflate";

                var webRequestBlock = new HttpWebRequestContainer(req, requestName, requestArgument);

                if (encoding == ResponseEncoding.Compressed)
                    req.BeginGetResponse(new AsyncCallback(DownloadCompressedResponse), webRequestBlock);
                else
                    req.BeginGetResponse(new AsyncCallback(DownloadNormalResponse), webRequestBlock);
            }
            catch (Exception ex)
            {
                // Only errors from creating or starting the request reach here; response errors
                // are reported from the callbacks.
                if (DownloadFailed != null)
                    DownloadFailed(ex.Message, requestName, requestArgument);
            }
        }

        /// <summary>
        /// Reads the body through GZip and raises DownloadFinished on success.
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
                if (DownloadFailed != null)
                    DownloadFailed(ex.Message, webRequestBlock.RequestName, webRequestBlock.RequestArgument);
            }
        }
    }
}
