// Part of the stand-in for Wikipedia's servers used when the real ones can't be reached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WikipediaServer
{
    /// <summary>
    /// An HTTP proxy on the loopback address that answers the requests made to
    /// http://LANG.wikipedia.org and http://LANG.m.wikipedia.org from a local article store.
    /// </summary>
    public sealed class ProxyServer
    {
        #region Nested Types

        private sealed class StoredArticle
        {
            public string Title;
            public string Html;
            public int PageId;
        }

        private sealed class Response
        {
            public int Status;
            public string ContentType;
            public string Body;
            public string Location;
        }

        #endregion

        #region Members

        private const string JsonType = "application/json; charset=utf-8";
        private const string XmlType = "text/xml; charset=utf-8";
        private const string HtmlType = "text/html; charset=utf-8";

        private static readonly Regex HeadingRegex = new Regex(@"<h([23])(\s[^>]*)?>(.*?)</h\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex IdRegex = new Regex("\\bid\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
        private static readonly Regex TagRegex = new Regex("<[^>]*>", RegexOptions.Singleline);

        private readonly Dictionary<string, List<StoredArticle>> _articles = new Dictionary<string, List<StoredArticle>>();
        private readonly List<List<KeyValuePair<string, string>>> _subjects = new List<List<KeyValuePair<string, string>>>();
        private readonly Dictionary<string, string> _languageNames = new Dictionary<string, string> { { "en", "English" }, { "de", "Deutsch" } };
        private readonly HashSet<TcpClient> _connections = new HashSet<TcpClient>();
        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private TcpListener _listener;
        private Thread _acceptThread;
        private int _port;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a proxy answering from the article store in the given directory: one folder
        /// per language holding an HTML fragment per article, and languages.txt.
        /// </summary>
        /// <param name="storeDirectory">The article store directory.</param>
        public ProxyServer(string storeDirectory)
        {
            LoadStore(storeDirectory);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the store directory next to the program: the "store" folder in its base directory.
        /// </summary>
        public static string DefaultStoreDirectory
        {
            get { return Path.Combine(AppContext.BaseDirectory, "store"); }
        }

        /// <summary>
        /// Gets the port the proxy listens on, once started.
        /// </summary>
        public int Port
        {
            get { return _port; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts listening on 127.0.0.1.
        /// </summary>
        /// <param name="port">The port to listen on; 0 picks a free port.</param>
        public void Start(int port)
        {
            lock (_lock)
            {
                if (_listener != null)
                {
                    throw new InvalidOperationException("The proxy is already running.");
                }

                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();

                _listener = listener;
                _port = ((IPEndPoint)listener.LocalEndpoint).Port;
                _acceptThread = new Thread(AcceptLoop);
                _acceptThread.IsBackground = true;
                _acceptThread.Start(listener);
            }
        }

        /// <summary>
        /// Stops listening and closes every open connection.
        /// </summary>
        public void Stop()
        {
            TcpListener listener;
            Thread acceptThread;
            List<TcpClient> connections;

            lock (_lock)
            {
                listener = _listener;
                acceptThread = _acceptThread;
                connections = new List<TcpClient>(_connections);
                _listener = null;
                _acceptThread = null;
                _connections.Clear();
            }

            if (listener != null)
            {
                listener.Stop();
            }

            foreach (TcpClient connection in connections)
            {
                connection.Close();
            }

            if (acceptThread != null)
            {
                acceptThread.Join(2000);
            }
        }

        #endregion

        #region Connections

        private void AcceptLoop(object state)
        {
            TcpListener listener = (TcpListener)state;

            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                lock (_lock)
                {
                    if (_listener != listener)
                    {
                        client.Close();
                        return;
                    }

                    _connections.Add(client);
                }

                Thread thread = new Thread(HandleConnection);
                thread.IsBackground = true;
                thread.Start(client);
            }
        }

        private void HandleConnection(object state)
        {
            TcpClient client = (TcpClient)state;
            try
            {
                client.ReceiveTimeout = 10000;
                client.SendTimeout = 10000;
                NetworkStream stream = client.GetStream();

                string head = ReadHead(stream);
                if (head != null)
                {
                    Response response = Answer(head);
                    byte[] body = Encoding.UTF8.GetBytes(response.Body);
                    StringBuilder header = new StringBuilder();
                    header.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(ReasonPhrase(response.Status)).Append("\r\n");
                    header.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
                    header.Append("Content-Length: ").Append(body.Length).Append("\r\n");
                    if (response.Location != null)
                    {
                        header.Append("Location: ").Append(response.Location).Append("\r\n");
                    }
                    header.Append("Connection: close\r\n\r\n");

                    byte[] headerBytes = Encoding.ASCII.GetBytes(header.ToString());
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    stream.Write(body, 0, body.Length);
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
            finally
            {
                lock (_lock)
                {
                    _connections.Remove(client);
                }

                client.Close();
            }
        }

        /// <summary>
        /// Reads the request line and headers, up to the empty line. Returns null if the
        /// connection ends first or the head is too long.
        /// </summary>
        private static string ReadHead(NetworkStream stream)
        {
            MemoryStream received = new MemoryStream();
            byte[] buffer = new byte[4096];

            while (received.Length < 65536)
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    return null;
                }

                received.Write(buffer, 0, count);
                string text = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
                int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (end < 0)
                {
                    end = text.IndexOf("\n\n", StringComparison.Ordinal);
                }

                if (end >= 0)
                {
                    return text.Substring(0, end);
                }
            }

            return null;
        }

        private static string ReasonPhrase(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 302: return "Found";
                default: return "Not Found";
            }
        }

        #endregion

        #region Requests

        private Response Answer(string head)
        {
            string[] lines = head.Split('\n');
            string[] requestLine = lines[0].Trim().Split(' ');
            if (requestLine.Length < 2 || requestLine[0] != "GET")
            {
                return NotFound();
            }

            // A proxy receives the absolute URI; a plain request names its host in the Host header.
            string target = requestLine[1];
            string host = string.Empty;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                target = target.Substring("http://".Length);
                int pathStart = target.IndexOfAny(new char[] { '/', '?' });
                host = pathStart < 0 ? target : target.Substring(0, pathStart);
                target = pathStart < 0 ? "/" : target.Substring(pathStart);
            }
            else
            {
                for (int i = 1; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        host = lines[i].Substring("Host:".Length).Trim();
                    }
                }
            }

            host = host.ToLowerInvariant();
            if (host.Contains(":"))
            {
                host = host.Substring(0, host.IndexOf(':'));
            }

            if (!host.EndsWith(".wikipedia.org", StringComparison.Ordinal))
            {
                return NotFound();
            }

            string language = host.Substring(0, host.IndexOf('.'));
            int fragment = target.IndexOf('#');
            if (fragment >= 0)
            {
                target = target.Substring(0, fragment);
            }

            int queryStart = target.IndexOf('?');
            string path = queryStart < 0 ? target : target.Substring(0, queryStart);
            string query = queryStart < 0 ? string.Empty : target.Substring(queryStart + 1);

            if (path.StartsWith("/wiki/", StringComparison.Ordinal))
            {
                return AnswerPage(language, Decode(path.Substring("/wiki/".Length), false));
            }

            if (path == "/w/api.php")
            {
                return AnswerApi(language, ParseQuery(query));
            }

            return NotFound();
        }

        private Response AnswerApi(string language, Dictionary<string, string> parameters)
        {
            // This stub ignores the format parameter: query and opensearch always answer in JSON
            // and parse always in XML, whereas the MediaWiki API picks its output format from that
            // parameter.
            string action = Parameter(parameters, "action");
            if (action == "opensearch")
            {
                string search = Parameter(parameters, "search");
                int limit;
                if (!int.TryParse(Parameter(parameters, "limit"), NumberStyles.Integer, CultureInfo.InvariantCulture, out limit))
                {
                    limit = 10;
                }

                StringBuilder json = new StringBuilder();
                json.Append('[').Append(JsonString(search)).Append(",[");
                int count = 0;
                foreach (StoredArticle article in Articles(language))
                {
                    // MediaWiki's opensearch returns a four-element array (the search term,
                    // titles, descriptions and URLs); this stub writes only the first two
                    // elements.
                    if (count < limit && article.Title.StartsWith(search, StringComparison.OrdinalIgnoreCase))
                    {
                        json.Append(count > 0 ? "," : string.Empty).Append(JsonString(article.Title));
                        count++;
                    }
                }

                json.Append("]]");
                return Ok(JsonType, json.ToString());
            }

            if (action == "query")
            {
                string titles = Parameter(parameters, "titles");
                StoredArticle article = FindArticle(language, titles);
                if (article == null)
                {
                    return Ok(JsonType, "{\"query\":{\"pages\":{\"-1\":{\"ns\":0,\"title\":" + JsonString(titles) + ",\"missing\":\"\"}}}}");
                }

                string id = article.PageId.ToString(CultureInfo.InvariantCulture);
                return Ok(JsonType, "{\"query\":{\"pages\":{\"" + id + "\":{\"pageid\":" + id + ",\"ns\":0,\"title\":" + JsonString(article.Title) + "}}}}");
            }

            string prop = Parameter(parameters, "prop");
            if (action == "parse" && (prop == "sections" || prop == "languageshtml"))
            {
                StoredArticle article = FindArticle(language, Parameter(parameters, "page"));
                if (article == null)
                {
                    return Ok(XmlType, "<?xml version=\"1.0\"?><api><error code=\"missingtitle\" info=\"The page you specified doesn't exist\" /></api>");
                }

                string content = prop == "sections" ? Sections(article) : LanguagesHtml(language, article);
                return Ok(XmlType, "<?xml version=\"1.0\"?><api><parse title=\"" + XmlEscape(article.Title) + "\">" + content + "</parse></api>");
            }

            // An action or prop this stub does not know gets HTTP 404. The MediaWiki API instead
            // reports unknown or bad parameters as an error inside a normal response.
            return NotFound();
        }

        private Response AnswerPage(string language, string title)
        {
            StoredArticle article = FindArticle(language, title);
            if (article != null)
            {
                string name = XmlEscape(article.Title);
                string html = "<html><head><title>" + name + "</title></head><body><div id=\"content_wrapper\"><h1>" + name + "</h1>" + article.Html + "</div></body></html>";
                return Ok(HtmlType, html);
            }

            // A special page such as Special:Random leads to a random stored article.
            List<StoredArticle> articles = Articles(language);
            // Any missing title containing a colon redirects to a random stored article here. On
            // Wikipedia only Special:Random does this, and other titles with a colon name ordinary
            // pages or special pages.
            if (title.Contains(":") && articles.Count > 0)
            {
                StoredArticle chosen;
                lock (_random)
                {
                    chosen = articles[_random.Next(articles.Count)];
                }

                Response redirect = Ok(HtmlType, string.Empty);
                redirect.Status = 302;
                redirect.Location = "http://" + language + ".m.wikipedia.org/wiki/" + UrlTitle(chosen.Title);
                return redirect;
            }

            return NotFound();
        }

        private static string Sections(StoredArticle article)
        {
            StringBuilder xml = new StringBuilder("<sections>");
            int sectionCount = 0;
            int subsectionCount = 0;
            int index = 0;

            foreach (Match match in HeadingRegex.Matches(article.Html))
            {
                bool isSection = match.Groups[1].Value == "2";
                string number;
                if (isSection)
                {
                    sectionCount++;
                    subsectionCount = 0;
                    number = sectionCount.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    subsectionCount++;
                    number = sectionCount.ToString(CultureInfo.InvariantCulture) + "." + subsectionCount.ToString(CultureInfo.InvariantCulture);
                }

                index++;
                string line = WebUtility.HtmlDecode(TagRegex.Replace(match.Groups[3].Value, string.Empty)).Trim();
                Match id = IdRegex.Match(match.Groups[2].Value);
                string anchor = id.Success ? WebUtility.HtmlDecode(id.Groups[1].Value) : line.Replace(' ', '_');

                // This stub always writes byteoffset 0. The MediaWiki API gives each section's
                // real byte offset within the page's wikitext.
                xml.AppendFormat(CultureInfo.InvariantCulture,
                    "<s toclevel=\"{0}\" level=\"{1}\" line=\"{2}\" number=\"{3}\" index=\"{4}\" fromtitle=\"{5}\" byteoffset=\"0\" anchor=\"{6}\" />",
                    isSection ? 1 : 2, isSection ? 2 : 3, XmlEscape(line), number, index, XmlEscape(article.Title.Replace(' ', '_')), XmlEscape(anchor));
            }

            return xml.Append("</sections>").ToString();
        }

        private string LanguagesHtml(string language, StoredArticle article)
        {
            StringBuilder links = new StringBuilder();
            foreach (List<KeyValuePair<string, string>> subject in _subjects)
            {
                if (!subject.Exists(entry => entry.Key == language && string.Equals(entry.Value, article.Title, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                foreach (KeyValuePair<string, string> entry in subject)
                {
                    StoredArticle other = entry.Key == language ? null : FindArticle(entry.Key, entry.Value);
                    if (other != null)
                    {
                        string name;
                        if (!_languageNames.TryGetValue(entry.Key, out name))
                        {
                            name = entry.Key;
                        }

                        links.Append(XmlEscape("<a href=\"http://" + entry.Key + ".wikipedia.org/wiki/" + UrlTitle(other.Title) + "\" title=\"" + XmlEscape(other.Title) + "\">" + XmlEscape(name) + "</a>"));
                    }
                }
            }

            return "<languageshtml xml:space=\"preserve\">" + links + "</languageshtml>";
        }

        private static Response Ok(string contentType, string body)
        {
            return new Response { Status = 200, ContentType = contentType, Body = body };
        }

        private static Response NotFound()
        {
            return new Response { Status = 404, ContentType = HtmlType, Body = "<html><head><title>Not Found</title></head><body><h1>Not Found</h1></body></html>" };
        }

        #endregion

        #region Store

        private void LoadStore(string storeDirectory)
        {
            if (!Directory.Exists(storeDirectory))
            {
                return;
            }

            foreach (string languageDirectory in Directory.GetDirectories(storeDirectory))
            {
                List<StoredArticle> articles = new List<StoredArticle>();
                foreach (string file in Directory.GetFiles(languageDirectory, "*.html"))
                {
                    string title = Path.GetFileNameWithoutExtension(file).Replace('_', ' ').Normalize(NormalizationForm.FormC);
                    articles.Add(new StoredArticle { Title = title, Html = File.ReadAllText(file, Encoding.UTF8) });
                }

                articles.Sort((first, second) => string.CompareOrdinal(first.Title, second.Title));
                for (int i = 0; i < articles.Count; i++)
                {
                    // Page ids here are simply 1, 2, 3 and so on in ordinal title order,
                    // renumbered on each load. Wikipedia's page ids are fixed for each page and do
                    // not follow title order.
                    articles[i].PageId = i + 1;
                }

                _articles[Path.GetFileName(languageDirectory).ToLowerInvariant()] = articles;
            }

            // Each line lists one subject as "en:Title|de:Titel".
            string languagesFile = Path.Combine(storeDirectory, "languages.txt");
            if (File.Exists(languagesFile))
            {
                foreach (string line in File.ReadAllLines(languagesFile, Encoding.UTF8))
                {
                    List<KeyValuePair<string, string>> subject = new List<KeyValuePair<string, string>>();
                    foreach (string entry in line.Split('|'))
                    {
                        int colon = entry.IndexOf(':');
                        if (colon > 0)
                        {
                            subject.Add(new KeyValuePair<string, string>(entry.Substring(0, colon).Trim().ToLowerInvariant(), entry.Substring(colon + 1).Trim().Normalize(NormalizationForm.FormC)));
                        }
                    }

                    if (subject.Count > 1)
                    {
                        _subjects.Add(subject);
                    }
                }
            }
        }

        private List<StoredArticle> Articles(string language)
        {
            List<StoredArticle> articles;
            return _articles.TryGetValue(language, out articles) ? articles : new List<StoredArticle>();
        }

        private StoredArticle FindArticle(string language, string title)
        {
            string wanted = title.Replace('_', ' ').Trim();
            // Titles here match without regard to case in every letter. Wikipedia treats only the
            // first letter of a title as case-insensitive, and the rest must match exactly.
            return Articles(language).Find(article => string.Equals(article.Title, wanted, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Encoding

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = Decode(equals < 0 ? pair : pair.Substring(0, equals), true);
                parameters[name] = equals < 0 ? string.Empty : Decode(pair.Substring(equals + 1), true);
            }

            return parameters;
        }

        private static string Parameter(Dictionary<string, string> parameters, string name)
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static string Decode(string text, bool plusIsSpace)
        {
            if (plusIsSpace)
            {
                text = text.Replace('+', ' ');
            }

            return Uri.UnescapeDataString(text).Normalize(NormalizationForm.FormC);
        }

        private static string UrlTitle(string title)
        {
            return Uri.EscapeDataString(title.Replace(' ', '_'));
        }

        private static string JsonString(string text)
        {
            StringBuilder json = new StringBuilder("\"");
            foreach (char c in text)
            {
                if (c == '"' || c == '\\')
                {
                    json.Append('\\').Append(c);
                }
                else if (c < 0x20 || c > 0x7e)
                {
                    json.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
                else
                {
                    json.Append(c);
                }
            }

            return json.Append('"').ToString();
        }

        private static string XmlEscape(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        #endregion
    }
}
