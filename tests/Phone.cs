using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Threading;
using WikipediaServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelroVik.Mango.Tests
{
    /// <summary>
    /// The app on the stand-in phone, in a load context of its own: every start has the fresh
    /// statics of a new process, as when the phone starts the app.
    /// </summary>
    internal sealed class Phone
    {
        private readonly Func<string, string> _do;

        /// <param name="paid">Sets the store's licence stand-in to paid before the app reads it.</param>
        /// <param name="keepStorage">Keeps what an earlier start left in isolated storage.</param>
        public Phone(bool paid = false, bool keepStorage = false)
        {
            // A download that an earlier test left running may still be saving its page.
            for (int attempt = 0; !keepStorage; attempt++)
            {
                try
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                        store.Remove();
                    break;
                }
                catch (IsolatedStorageException) when (attempt < 20)
                {
                    Thread.Sleep(100);
                }
            }
            AssemblyLoadContext context = new FreshContext();
            if (paid)
            {
                Assembly sdk = context.LoadFromAssemblyName(new AssemblyName("Microsoft.Phone"));
                sdk.GetType("Microsoft.Phone.Marketplace.LicenseInformation").GetField("Purchased", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            }
            Type phoneType = context.LoadFromAssemblyName(new AssemblyName("PhoneHost")).GetType("PhoneHost.Phone");
            object phone = Activator.CreateInstance(phoneType, Path.Combine(AppContext.BaseDirectory, "PelroVik.Mango.App.WikipediaSearch.dll"));
            _do = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), phone, "Do");
            Screen = (string)phoneType.GetMethod("Start").Invoke(phone, null);
        }

        /// <summary>
        /// What the phone showed after the last command.
        /// </summary>
        public string Screen { get; private set; }

        public string Do(string command)
        {
            Screen = _do(command);
            return Screen;
        }

        /// <summary>
        /// Looks at the screen until it shows the text, for what arrives over the network.
        /// </summary>
        public string WaitFor(string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Screen.Contains(text) && watch.Elapsed < TimeSpan.FromSeconds(20))
                Do("screen");
            Assert.Contains(text, Screen);
            return Screen;
        }

        /// <summary>
        /// Searches the title from the main page and waits for its article; returns that screen.
        /// </summary>
        public string Open(string title)
        {
            Do("type SearchTextBox " + title);
            Do("key SearchTextBox Enter");
            return WaitFor("WebBrowser:\n  " + title + "\n");
        }

        private sealed class FreshContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName assemblyName)
            {
                string path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }

    /// <summary>
    /// The Wikipedia stand-in, started once for all tests before any request is made, since the
    /// proxy setting is read once per process.
    /// </summary>
    internal static class Wiki
    {
        public static ProxyServer Server { get; private set; }

        [ModuleInitializer]
        internal static void Start()
        {
            Server = new ProxyServer(ProxyServer.DefaultStoreDirectory);
            Server.Start(0);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Port);
            Environment.SetEnvironmentVariable("no_proxy", "localhost,127.0.0.1");
        }
    }
}
