// Stand-in for the phone SDK: the Microsoft.Phone types, navigation and phone services that the
// project uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public PhoneApplicationPage()
        {
            NavigationContext = new NavigationContext(new Dictionary<string, string>());
            Orientation = PageOrientation.Portrait;
            SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
                BackKeyPress(this, e);
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        /// <summary>
        /// The hardware back key; true when the page cancelled it.
        /// </summary>
        internal bool PressBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnBackKeyPress(e);
            return e.Cancel;
        }

        /// <summary>
        /// Turns the phone between portrait and landscape; false when the page stays portrait.
        /// </summary>
        internal bool Rotate()
        {
            if (SupportedOrientations != SupportedPageOrientation.PortraitOrLandscape)
                return false;
            Orientation = (Orientation & PageOrientation.Portrait) != 0 ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
            // A page cannot override OnOrientationChanged here and only the event is raised,
            // whereas the phone's page has that protected virtual method.
            if (OrientationChanged != null)
                OrientationChanged(this, new OrientationChangedEventArgs(Orientation));
            return true;
        }
    }

    /// <summary>
    /// Shows one page at a time and keeps the pages navigated away from on a back stack.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService _navigationService;

        public PhoneApplicationFrame()
        {
            _navigationService = new NavigationService(this);
            // The first frame the app makes is the one the phone navigates.
            if (Root == null)
                Root = this;
        }

        internal static PhoneApplicationFrame Root { get; private set; }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>
        /// Navigation happens on the dispatcher, after the caller's code has run, as on the phone.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // An empty back stack does nothing here, whereas the phone's GoBack throws
                // InvalidOperationException when CanGoBack is false.
                if (_backStack.Count > 0)
                    Show(_backStack.Pop(), null);
            });
        }

        private void NavigateNow(Uri source)
        {
            string text = source.OriginalString;
            int queryStart = text.IndexOf('?');
            string path = (queryStart < 0 ? text : text.Substring(0, queryStart)).TrimStart('/');
            Assembly assembly = Application.Current.GetType().Assembly;
            string className = XamlLoader.ReadClassName(assembly, path);
            if (className == null)
            {
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs(source, new InvalidOperationException("No XAML at " + text));
                if (NavigationFailed != null)
                    NavigationFailed(this, failed);
                if (!failed.Handled)
                    throw failed.Exception;
                return;
            }

            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            Dictionary<string, string> query = new Dictionary<string, string>();
            if (queryStart >= 0)
            {
                foreach (string pair in text.Substring(queryStart + 1).Split('&'))
                {
                    string[] parts = pair.Split(new char[] { '=' }, 2);
                    query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
                }
            }
            page.NavigationContext = new NavigationContext(query);

            // The frame raises no Navigating event and the page left gets no OnNavigatedFrom
            // before the switch, whereas the phone's frame raises both.
            PhoneApplicationPage current = Content as PhoneApplicationPage;
            if (current != null)
                _backStack.Push(current);
            Show(page, source);
        }

        /// <summary>
        /// Unloaded on the page left, then OnNavigatedTo, Loaded and LayoutUpdated on the page
        /// shown, then Navigated.
        /// </summary>
        private void Show(PhoneApplicationPage page, Uri source)
        {
            PhoneApplicationPage left = Content as PhoneApplicationPage;
            if (left != null)
                left.RaiseUnloaded();
            Content = page;
            page.NavigationService = _navigationService;
            NavigationEventArgs e = new NavigationEventArgs(page, source);
            page.NavigatedTo(e);
            page.RaiseLoaded();
            page.RaiseLayoutUpdated();
            if (Navigated != null)
                Navigated(this, e);
        }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// Keeps the HTML it is given; it lays out and runs nothing. Script calls are written to the
    /// phone's screen, and fail as on the phone when the page defines no such function.
    /// </summary>
    public class WebBrowser : Control
    {
        public bool IsScriptEnabled { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NotifyEventArgs> ScriptNotify;
        public event LoadCompletedEventHandler LoadCompleted;

        internal string Html { get; private set; }

        public void NavigateToString(string html)
        {
            Html = html;
            // Only LoadCompleted follows, queued on the dispatcher, whereas the phone's browser
            // also raises Navigated.
            Dispatcher.BeginInvoke(() =>
            {
                if (LoadCompleted != null)
                    LoadCompleted(this, new NavigationEventArgs(null, null));
            });
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            if (Html == null || !IsScriptEnabled || !Regex.IsMatch(Html, @"function\s+" + Regex.Escape(scriptName) + @"\s*\("))
                throw new SystemException("An unknown error has occurred. Error: 80020006.");
            Screen.WriteLine(string.Format("{0} runs {1}({2})", Name, scriptName, args.Length > 0 ? "'" + string.Join("', '", args) + "'" : string.Empty));
            // This always returns null, whereas the phone's browser returns the value of the
            // script function it called.
            return null;
        }

        /// <summary>
        /// A link tapped in the page; true when the app let the browser follow it.
        /// </summary>
        internal bool FollowLink(Uri uri)
        {
            NavigatingEventArgs e = new NavigatingEventArgs(uri);
            if (Navigating != null)
                Navigating(this, e);
            return !e.Cancel;
        }

        internal void Notify(string value)
        {
            if (ScriptNotify != null)
                ScriptNotify(this, new NotifyEventArgs(value));
        }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }

        /// <summary>
        /// The first pivot item is shown from the start, without a SelectionChanged.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0)
                Select(0, false);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                UIElement selected = SelectedItem as UIElement;
                return selected != null ? new UIElement[] { selected } : new UIElement[0];
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }

        internal override void PerformTap()
        {
            Pivot pivot = Parent as Pivot;
            if (pivot != null)
                pivot.SelectedItem = this;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        private readonly List<object> _buttons = new List<object>();
        private readonly List<object> _menuItems = new List<object>();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }

        /// <summary>
        /// This takes any number of buttons, whereas the phone's application bar allows at most
        /// four.
        /// </summary>
        public IList Buttons
        {
            get { return _buttons; }
        }

        public IList MenuItems
        {
            get { return _menuItems; }
        }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        internal void PerformClick()
        {
            if (IsEnabled && Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app's lifetime, raised by the phone.
    /// </summary>
    public class PhoneApplicationService
    {
        /// <summary>
        /// The phone's service also has a static Current and a State dictionary for keeping data
        /// while the app is deactivated, but this one has neither.
        /// </summary>
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone
{
    /// <summary>
    /// What the phone shows besides the page: the launchers it opens and the scripts it runs.
    /// The phone host points it at its screen.
    /// </summary>
    internal static class Screen
    {
        internal static TextWriter Out;

        internal static void WriteLine(string line)
        {
            if (Out != null)
                Out.WriteLine(line.Replace("\r\n", "\\n").Replace("\n", "\\n"));
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Every task's Show in this namespace only writes a line, whereas on the phone Show opens
        /// the launcher and the app is deactivated.
        /// </summary>
        public void Show()
        {
            Screen.WriteLine(string.Format("phone opens email: subject \"{0}\", body \"{1}\"", Subject, Body));
        }
    }

    public sealed class SmsComposeTask
    {
        public string Body { get; set; }

        public void Show()
        {
            Screen.WriteLine(string.Format("phone opens text message: body \"{0}\"", Body));
        }
    }

    public sealed class ShareStatusTask
    {
        public string Status { get; set; }

        public void Show()
        {
            Screen.WriteLine(string.Format("phone opens social networks: status \"{0}\"", Status));
        }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Screen.WriteLine(string.Format("phone opens browser: {0}", Uri));
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public void Show()
        {
            Screen.WriteLine("phone opens store: this app's page");
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            Screen.WriteLine("phone opens store: review of this app");
        }
    }

    public sealed class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }

        public void Show()
        {
            Screen.WriteLine(string.Format("phone opens store: search \"{0}\"", SearchTerms));
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// The store's licence for this app, which is unpaid: a trial.
    /// </summary>
    public sealed class LicenseInformation
    {
        /// <summary>
        /// Set only by a test's own call.
        /// </summary>
        internal static bool Purchased;

        public bool IsTrial()
        {
            return !Purchased;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        /// <summary>
        /// Only None and Wireless80211 exist here, whereas the phone's enum also has kinds such as
        /// Ethernet and MobileBroadbandGsm.
        /// </summary>
        None,
        Wireless80211
    }

    public static class NetworkInterface
    {
        static NetworkInterface()
        {
            NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
        }

        /// <summary>
        /// The phone's connection; the host switches it off and on.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType { get; internal set; }
    }
}

namespace System.Net
{
    /// <summary>
    /// The phone's HttpUtility, over the framework's WebUtility.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }

        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }
    }
}
