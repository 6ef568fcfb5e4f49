// Stand-in for the phone: it starts an app assembly, shows its screen as text and takes touches
// as typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Xml.Linq;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    /// <summary>
    /// The phone: it loads the app, raises its lifetime events, navigates its frame, runs its
    /// dispatcher and prints its screen after every command.
    /// </summary>
    public class Phone
    {
        #region Fields

        /// <summary>
        /// After a command, the dispatcher runs until nothing has been queued for this long.
        /// </summary>
        private const int QuietMilliseconds = 200;
        private const int LongestRunMilliseconds = 10000;

        private const string Usage = "commands: tap NAME | type NAME TEXT | key NAME KEY | select NAME INDEX | hold NAME INDEX HEADER | doubletap header | appbar INDEX | menu INDEX | link HREF | notify TEXT | rotate | back | offline | online | home | resume | screen | quit";

        private readonly string _appAssemblyPath;
        private readonly StringWriter _output = new StringWriter();
        private Application _application;
        private PhoneApplicationService _service;
        private bool _inBackground;

        #endregion

        public Phone(string appAssemblyPath)
        {
            _appAssemblyPath = Path.GetFullPath(appAssemblyPath);
        }

        /// <summary>
        /// True once the app has closed or stopped.
        /// </summary>
        public bool IsClosed { get; private set; }

        #region Public methods

        /// <summary>
        /// Starts the app on the page its manifest names and returns the first screen.
        /// </summary>
        public string Start()
        {
            Screen.Out = _output;
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(Phone).Assembly);
            string directory = Path.GetDirectoryName(_appAssemblyPath);
            context.Resolving += (loadContext, name) =>
            {
                string file = Path.Combine(directory, name.Name + ".dll");
                return File.Exists(file) ? loadContext.LoadFromAssemblyPath(file) : null;
            };
            string appName = AssemblyName.GetAssemblyName(_appAssemblyPath).Name;
            Assembly app = context.Assemblies.FirstOrDefault(a => a.GetName().Name == appName) ?? context.LoadFromAssemblyPath(_appAssemblyPath);

            Run(() =>
            {
                Type appType = app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
                try
                {
                    _application = (Application)Activator.CreateInstance(appType);
                }
                catch (TargetInvocationException ex)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
                }
                _service = _application.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();
                _service.RaiseLaunching();

                XElement manifest;
                using (Stream stream = app.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                {
                    manifest = XElement.Load(stream);
                }
                string startPage = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
                PhoneApplicationFrame.Root.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });
            return Finish();
        }

        /// <summary>
        /// Carries out one command, as a person would with a finger or a key, and returns what the
        /// phone shows then.
        /// </summary>
        public string Do(string command)
        {
            if (IsClosed)
                return "the app is closed" + Environment.NewLine;
            string[] words = command.Trim().Split(new char[] { ' ' }, 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1] : string.Empty;
            Run(() => Perform(verb, rest));
            return Finish();
        }

        #endregion

        #region Commands

        private void Perform(string verb, string rest)
        {
            if (_inBackground && verb != "resume" && verb != "quit" && verb != "screen")
            {
                Say("the app is in the background: resume it first");
                return;
            }

            string[] arguments = rest.Split(new char[] { ' ' }, 3);
            PhoneApplicationPage page = CurrentPage;
            switch (verb)
            {
                case "tap":
                    Find(rest).PerformTap();
                    break;
                case "type":
                    TextBox textBox = (TextBox)Find(arguments[0]);
                    string text = rest.Length > arguments[0].Length ? rest.Substring(arguments[0].Length + 1) : string.Empty;
                    textBox.Focus();
                    // A phone keyboard raises a key event for each character. Here the whole text
                    // is set at once, followed by one KeyUp: Back when the new text is shorter
                    // than the old, Unknown otherwise.
                    Key key = text.Length < textBox.Text.Length ? Key.Back : Key.Unknown;
                    textBox.Text = text;
                    textBox.RaiseKeyUp(key);
                    break;
                case "key":
                    Find(arguments[0]).RaiseKeyUp((Key)Enum.Parse(typeof(Key), arguments[1], true));
                    break;
                case "select":
                    ((Selector)Find(arguments[0])).SelectedIndex = int.Parse(arguments[1]);
                    break;
                case "hold":
                    Hold((ItemsControl)Find(arguments[0]), int.Parse(arguments[1]), rest.Split(new char[] { ' ' }, 3)[2]);
                    break;
                case "doubletap":
                    DoubleTapHeader();
                    break;
                case "appbar":
                case "menu":
                    ApplicationBar bar = page.ApplicationBar;
                    if (bar == null || !bar.IsVisible || (verb == "menu" && !bar.IsMenuEnabled))
                        throw new ArgumentException("no app bar " + (verb == "menu" ? "menu " : string.Empty) + "is shown");
                    ((ApplicationBarMenuItem)(verb == "menu" ? bar.MenuItems : bar.Buttons)[int.Parse(rest)]).PerformClick();
                    break;
                case "link":
                    string href = rest.StartsWith("/") ? "about:" + rest : rest.StartsWith("#") ? "about:blank" + rest : rest;
                    Browser.FollowLink(new Uri(href));
                    break;
                case "notify":
                    Browser.Notify(rest);
                    break;
                case "rotate":
                    if (!page.Rotate())
                        Say("the page stays in portrait");
                    break;
                case "back":
                    if (!page.PressBack())
                    {
                        if (PhoneApplicationFrame.Root.CanGoBack)
                            PhoneApplicationFrame.Root.GoBack();
                        else
                            Close();
                    }
                    break;
                case "offline":
                    NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.None;
                    break;
                case "online":
                    NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
                    break;
                case "home":
                    _service.RaiseDeactivated();
                    _inBackground = true;
                    break;
                case "resume":
                    if (_inBackground)
                    {
                        _inBackground = false;
                        _service.RaiseActivated();
                        page.NavigatedTo(new NavigationEventArgs(page, null));
                        page.RaiseLayoutUpdated();
                    }
                    break;
                case "screen":
                    break;
                case "quit":
                    Close();
                    break;
                default:
                    Say(Usage);
                    break;
            }
        }

        /// <summary>
        /// Holds a finger on a list entry and picks the context menu item with this header.
        /// </summary>
        private static void Hold(ItemsControl list, int index, string header)
        {
            foreach (UIElement element in Descendants((UIElement)list.Containers[index]))
            {
                ContextMenu menu = ContextMenuService.GetContextMenu(element);
                if (menu == null)
                    continue;
                MenuItem item = menu.Items.OfType<MenuItem>().FirstOrDefault(m => string.Equals(Convert.ToString(m.Header), header, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                    throw new ArgumentException("the menu has no item " + header);
                item.PerformTap();
                return;
            }
            throw new ArgumentException("that entry has no menu");
        }

        /// <summary>
        /// Two taps on the header of the pivot item shown, above its content.
        /// </summary>
        private void DoubleTapHeader()
        {
            Pivot pivot = (Pivot)Descendants(CurrentPage).First(e => e is Pivot);
            TextBlock header = new TextBlock { Text = Convert.ToString(((PivotItem)pivot.SelectedItem).Header) };
            GestureService.GetGestureListener(pivot).RaiseDoubleTap(new Microsoft.Phone.Controls.GestureEventArgs(header, new Point(0, -20)));
        }

        private void Close()
        {
            _service.RaiseClosing();
            IsClosed = true;
            Say("the app has closed");
        }

        #endregion

        #region Running the app

        private PhoneApplicationPage CurrentPage
        {
            get { return (PhoneApplicationPage)PhoneApplicationFrame.Root.Content; }
        }

        private WebBrowser Browser
        {
            get { return (WebBrowser)Descendants(CurrentPage).First(e => e is WebBrowser); }
        }

        /// <summary>
        /// Runs app code as the phone does: an exception the app does not handle ends it.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (ArgumentException ex)
            {
                Say(ex.Message);
            }
            catch (Exception ex)
            {
                if (_application == null || !_application.RaiseUnhandledException(ex))
                {
                    IsClosed = true;
                    Say("the app has stopped: " + ex);
                }
            }
        }

        /// <summary>
        /// Runs the dispatcher until nothing has been queued for a short while, then prints the
        /// screen, after the texts that were shown only while the app waited.
        /// </summary>
        private string Finish()
        {
            List<string> shownWhileWaiting = new List<string>();
            Stopwatch watch = Stopwatch.StartNew();
            bool ran = true;
            // A real phone's dispatcher keeps running between touches. Here queued work and timers
            // run only inside this loop after a command. The loop ends when a wait of
            // QuietMilliseconds brings nothing, when the app closes, or after
            // LongestRunMilliseconds.
            while (ran && !IsClosed && watch.ElapsedMilliseconds < LongestRunMilliseconds)
            {
                Run(() => ran = Deployment.Current.Dispatcher.RunNext(0));
                if (ran || IsClosed)
                    continue;
                if (!_inBackground && PhoneApplicationFrame.Root != null && CurrentPage != null)
                    shownWhileWaiting.AddRange(ShownTexts().Except(shownWhileWaiting));
                Run(() => ran = Deployment.Current.Dispatcher.RunNext(QuietMilliseconds));
            }

            if (!IsClosed && !_inBackground && PhoneApplicationFrame.Root != null && CurrentPage != null)
            {
                string[] brief = shownWhileWaiting.Except(ShownTexts()).ToArray();
                if (brief.Length > 0)
                    Say("shown for a moment: " + string.Join(" | ", brief));
                PrintScreen();
            }
            string text = _output.ToString();
            _output.GetStringBuilder().Clear();
            return text;
        }

        private IEnumerable<string> ShownTexts()
        {
            return Descendants(CurrentPage).OfType<TextBlock>().Select(t => t.Text).Where(t => t.Trim().Length > 0);
        }

        private void Say(string line)
        {
            _output.WriteLine(line);
        }

        #endregion

        #region Screen

        private void PrintScreen()
        {
            PhoneApplicationPage page = CurrentPage;
            Say("== " + page.GetType().Name + (page.Orientation == PageOrientation.LandscapeLeft ? " (landscape)" : string.Empty));
            Print((UIElement)page.Content, string.Empty);
            ApplicationBar bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                Say("AppBar: " + Describe(bar.Buttons));
                if (bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                    Say("Menu: " + Describe(bar.MenuItems));
            }
        }

        private static string Describe(System.Collections.IList items)
        {
            return string.Join(" | ", items.Cast<ApplicationBarMenuItem>().Select((item, i) => i + " " + item.Text + (item.IsEnabled ? string.Empty : " (disabled)")));
        }

        private void Print(UIElement element, string indent)
        {
            if (element == null || element.Visibility != Visibility.Visible)
                return;
            FrameworkElement frameworkElement = element as FrameworkElement;
            string label = indent + element.GetType().Name + (frameworkElement != null && !string.IsNullOrEmpty(frameworkElement.Name) ? " " + frameworkElement.Name : string.Empty);
            Control control = element as Control;
            string disabled = control != null && !control.IsEnabled ? " (disabled)" : string.Empty;

            if (element is Pivot)
            {
                Pivot pivot = (Pivot)element;
                Say(label + ": " + pivot.Title);
                Say(indent + "  " + string.Join("  ", pivot.Items.Cast<PivotItem>().Select(item => item == pivot.SelectedItem ? "[" + item.Header + "]" : Convert.ToString(item.Header))));
                foreach (UIElement child in element.VisualChildren)
                    Print(child, indent + "  ");
            }
            else if (element is ListPicker)
            {
                ListPicker picker = (ListPicker)element;
                Say(label + ": " + picker.Header + ": " + picker.SelectedItem);
                Say(indent + "  choices: " + string.Join(" | ", Enumerable.Range(0, picker.Items.Count).Select(i => i + " " + picker.ItemText(i))));
            }
            else if (element is Selector)
            {
                Selector list = (Selector)element;
                Say(label + disabled);
                for (int i = 0; i < list.Items.Count; i++)
                    Say(indent + (i == list.SelectedIndex ? "  > " : "    ") + i + " " + list.ItemText(i));
            }
            else if (element is TextBox)
            {
                Say(label + ": \"" + ((TextBox)element).Text + "\"" + disabled);
            }
            else if (element is CheckBox)
            {
                CheckBox checkBox = (CheckBox)element;
                Say(label + ": [" + (checkBox.IsChecked == true ? "x" : " ") + "] " + checkBox.Content + disabled);
            }
            else if (element is Button)
            {
                Say(label + ": " + ((Button)element).Content + disabled);
            }
            else if (element is TextBlock)
            {
                TextBlock textBlock = (TextBlock)element;
                if (!string.IsNullOrEmpty(textBlock.Text.Trim()))
                {
                    string[] lines = textBlock.Text.Replace("\r\n", "\n").Split('\n');
                    Say(label + (textBlock.Foreground != null ? " (" + textBlock.Foreground + ")" : string.Empty) + ": " + lines[0]);
                    foreach (string line in lines.Skip(1))
                        Say(indent + "  " + line);
                }
            }
            else if (element is WebBrowser)
            {
                Say(label + ":");
                PrintPage(((WebBrowser)element).Html, indent + "  ");
            }
            else if (element is Rectangle)
            {
                Rectangle rectangle = (Rectangle)element;
                Say(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: height {1:0.#}, top {2:0.#}", label, rectangle.Height, rectangle.Margin.Top));
            }
            else if (element is PerformanceProgressBar)
            {
                Say(label + ": working");
            }
            else
            {
                foreach (UIElement child in element.VisualChildren)
                    Print(child, indent);
            }
        }

        /// <summary>
        /// The web page's text, line by line, then its links.
        /// </summary>
        private void PrintPage(string html, string indent)
        {
            if (html == null)
                return;
            string body = Regex.Replace(html, @"<(script|style|head)\b.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"<img\b[^>]*>", "[image]", RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"</?(h\d|p|div|li|ul|br|body|html)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            body = WebUtility.HtmlDecode(Regex.Replace(body, @"<[^>]*>", string.Empty));
            foreach (string line in body.Split('\n'))
            {
                string text = Regex.Replace(line, @"\s+", " ").Trim();
                if (text.Length > 0)
                    Say(indent + text);
            }
            foreach (Match link in Regex.Matches(html, "<a\\b[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                Say(indent + "link " + link.Groups[1].Value + " \"" + WebUtility.HtmlDecode(Regex.Replace(link.Groups[2].Value, @"<[^>]*>", string.Empty)) + "\"");
        }

        /// <summary>
        /// The visible element with this name or, failing that, showing this text.
        /// </summary>
        private UIElement Find(string nameOrText)
        {
            List<UIElement> visible = Descendants(CurrentPage).ToList();
            UIElement found = visible.FirstOrDefault(e => e is FrameworkElement && ((FrameworkElement)e).Name == nameOrText)
                ?? visible.FirstOrDefault(e => string.Equals(ShownText(e), nameOrText, StringComparison.OrdinalIgnoreCase));
            if (found == null)
                throw new ArgumentException("nothing on the screen is called " + nameOrText);
            return found;
        }

        private static string ShownText(UIElement element)
        {
            if (element is TextBlock)
                return ((TextBlock)element).Text;
            if (element is PivotItem)
                return Convert.ToString(((PivotItem)element).Header);
            if (element is ContentControl)
                return Convert.ToString(((ContentControl)element).Content);
            return null;
        }

        /// <summary>
        /// The element and the visible elements inside it, depth first; the pivot items that are
        /// not shown still count, since their headers are.
        /// </summary>
        private static IEnumerable<UIElement> Descendants(UIElement element)
        {
            if (element == null || element.Visibility != Visibility.Visible)
                yield break;
            yield return element;
            Pivot pivot = element as Pivot;
            if (pivot != null)
            {
                foreach (UIElement item in pivot.Items.Cast<UIElement>().Where(i => i != pivot.SelectedItem && i.Visibility == Visibility.Visible))
                    yield return item;
            }
            IEnumerable<UIElement> children = element.VisualChildren;
            ItemsControl items = element as ItemsControl;
            if (items != null && pivot == null)
                children = children.Concat(items.Containers.OfType<UIElement>());
            foreach (UIElement child in children)
            {
                foreach (UIElement descendant in Descendants(child))
                    yield return descendant;
            }
        }

        #endregion
    }
}
