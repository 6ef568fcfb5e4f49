using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PelroVik.Mango.App.WikipediaSearch.Resources;
using PelroVik.Mango.App.WikipediaSearch.Data;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public partial class App : Application
    {
        #region Properties

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public TransitionFrame RootFrame { get; private set; }

        /// <summary>
        /// The current theme of the application
        /// </summary>
        public static Theme CurrentTheme { get; private set; }

        /// <summary>
        /// Wikipedia
        /// </summary>
        public static Wikipedia Wikipedia { get; private set; }

        #endregion

        #region Main Methods

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // The dark theme is detected by the exact text of the phone's background colour; any
            // other value counts as light.
            string color = Application.Current.Resources["PhoneBackgroundColor"].ToString();
            if (color == "#FF000000")
            {
                CurrentTheme = Theme.Dark;
            }
            else
            {
                CurrentTheme = Theme.Light;
            }

            // Created once per process, after the phone frame is set up.
            Wikipedia = new Wikipedia();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Launching and Activated both reload settings, so the static caches are filled before any
        /// page reads them.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Settings.Load();
        }
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Settings.Load();
        }
        /// <summary>
        /// Deactivation keeps the back and forward lists so navigation can resume after a return to
        /// the app.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            Settings.Save();
        }
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // On a real close the back and forward lists are cleared and the nulls saved, so the
            // next launch starts with empty lists.
            Settings.PreviousArticles = null;
            Settings.NextArticles = null;
            Settings.Save();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed, break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred, break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        #endregion

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against running a second time; the frame and its handlers are set up only
            // once.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The frame becomes the root visual only after the first navigation, so the splash
            // screen stays up until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

    }
}
