using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using System.Diagnostics;

namespace PelroVik.Mango.Controls
{
    #region Enums
    public enum ShareBoxResult : int
    {
        Email,
        Sms,
        SocialMedia
    }
    #endregion

    public partial class ShareBox : UserControl
    {
        #region Delegates and Events
        public delegate void ButtonClickedDelegate(ShareBoxResult buttonClicked);

        private ButtonClickedDelegate _onButtonClicked;
        /// <summary>
        /// Lock-free subscription: the combined delegate is swapped in only if the field still
        /// holds the value read, otherwise the loop retries with the newer list.
        /// </summary>
        public event ButtonClickedDelegate ButtonClicked
        {
            add
            {
                ButtonClickedDelegate oldHandler;
                ButtonClickedDelegate curHandler = _onButtonClicked;
                do
                {
                    oldHandler = curHandler;
                    curHandler = System.Threading.Interlocked.CompareExchange<ButtonClickedDelegate>(
                        ref _onButtonClicked, 
                        (ButtonClickedDelegate)Delegate.Combine(oldHandler, value), 
                        oldHandler);
                }
                while (curHandler != oldHandler);
            }
            // Same compare-and-swap retry as add; removing a handler that was never added leaves
            // the list unchanged.
            remove
            {
                ButtonClickedDelegate oldHandler;
                ButtonClickedDelegate curHandler = _onButtonClicked;
                do
                {
                    oldHandler = curHandler;
                    curHandler = System.Threading.Interlocked.CompareExchange<ButtonClickedDelegate>(
                        ref _onButtonClicked, 
                        (ButtonClickedDelegate)Delegate.Remove(oldHandler, value), 
                        oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }
        #endregion

        #region Private data

        private bool _applicationBarVisible;
        private bool _applicationBarEnabled;

        #endregion

        #region Private helpers
        /// <summary>
        /// The current PhonePageApplication, to remove the Application bar.
        /// </summary>
        private PhoneApplicationPage CurrentPage
        {
            get
            {
                // Throws NullReferenceException if the root visual is not a PhoneApplicationFrame;
                // returns null when the frame content is not a PhoneApplicationPage, which the
                // callers do not check.
                return (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
            }
        }
        #endregion
        #region Constructor
        public ShareBox()
        {
            InitializeComponent();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Show the popup
        /// </summary>
        public void Show()
        {
            // Guards against a second Show stacking another BackKeyPress subscription and
            // overwriting the saved app bar state with the already hidden values.
            if (this.Visibility == Visibility.Visible)
            {
                // No need to do anything
                return;
            }

            if (CurrentPage.ApplicationBar != null)
            {
                // The app bar state is saved before hiding so CloseShareBox can restore exactly
                // what the page had, not simply true.
                _applicationBarVisible = CurrentPage.ApplicationBar.IsVisible;
                _applicationBarEnabled = CurrentPage.ApplicationBar.IsMenuEnabled;
            }

            // If application bar exists, hide it
            if (CurrentPage.ApplicationBar != null)
            {
                CurrentPage.ApplicationBar.IsVisible = false;
                CurrentPage.ApplicationBar.IsMenuEnabled = false;
            }

            // Show the message box
            this.Width = CurrentPage.Width;
            this.Height = CurrentPage.Height;
            // Focus moves to the page so the back key reaches its BackKeyPress handler while the
            // control is shown.
            CurrentPage.Focus();
            // Subscribed only while open; CloseShareBox removes it, so the back key navigates
            // normally again once the box is collapsed.
            CurrentPage.BackKeyPress += new EventHandler<CancelEventArgs>(CurrentPage_BackKeyPress);
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Open the Email compose task
        /// </summary>
        public void OpenEmail(string subject, string body)
        {
            EmailComposeTask task = new EmailComposeTask();
            task.Body = body;
            task.Subject = subject;
            task.Show();
        }

        /// <summary>
        /// Open the Sms compose task
        /// </summary>
        public void OpenSms(string body)
        {
            SmsComposeTask task = new SmsComposeTask();
            task.Body = body;
            task.Show();
        }

        /// <summary>
        /// Open the Social Media compose task
        /// </summary>
        public void OpenSocialMedia(string status)
        {
            ShareStatusTask task = new ShareStatusTask();
            task.Status = status;
            task.Show();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Redirect the back key to the control. This cancels navigation backwards until the control is closed.
        /// </summary>
        private void CurrentPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Go back to normal
            e.Cancel = true;
            
            // Close the sharebox
            CloseShareBox();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Process the button click event, reset everything and close.
        /// </summary>
        private void EmailButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(ShareBoxResult.Email);
        }

        /// <summary>
        /// Process the button click event, reset everything and close.
        /// </summary>
        private void SmsButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(ShareBoxResult.Sms);
        }

        /// <summary>
        /// Process the button click event, reset everything and close.
        /// </summary>
        private void SocialMediaButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(ShareBoxResult.SocialMedia);
        }

        /// <summary>
        /// Process the tap event, reset everything and close.
        /// </summary>
        private void UserControl_Tap(object sender, GestureEventArgs e)
        {
            // Any tap on the control closes it without raising ButtonClicked, so consumers get no
            // result for a dismissal.
            CloseShareBox();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Close the Sharebox, revert the page's application bar, deregister the handlers and
        /// collapse the control.
        /// </summary>
        private void CloseShareBox()
        {
            // Re-show the application bar
            if (CurrentPage.ApplicationBar != null)
            {
                CurrentPage.ApplicationBar.IsVisible = _applicationBarVisible;
                CurrentPage.ApplicationBar.IsMenuEnabled = _applicationBarEnabled;
            }

            // A new delegate for the same instance method compares equal, so this removes the one
            // added in Show.
            CurrentPage.BackKeyPress -= new EventHandler<CancelEventArgs>(CurrentPage_BackKeyPress);
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fire the ButtonClicked event back to the consumer
        /// </summary>
        /// <param name="buttonClicked"></param>
        private void FireButtonClickedEvent(ShareBoxResult buttonClicked)
        {
            // Closed before notifying, so a handler may call Show again without tripping the
            // already-visible guard.
            CloseShareBox();

            // Null when no one subscribed; then the box just closes.
            if (_onButtonClicked != null)
            {
                _onButtonClicked(buttonClicked);
            }
        }
        #endregion
    }
}
