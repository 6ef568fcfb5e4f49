/*
 * Runs an in-page message box overlay for a phone page. Show saves and hides the page's
 * application bar, picks which buttons are visible, stores the command name and argument, sizes
 * the overlay to the page and hooks the page's back key. A button click closes the overlay and
 * then raises ButtonClicked with the result, command name and argument. The back key only closes
 * it, without raising the event. Every path relies on CurrentPage, which assumes the root visual
 * is a PhoneApplicationFrame showing a PhoneApplicationPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.ComponentModel;

namespace PelroVik.Mango.Controls
{
    /// <summary>
    /// Chooses which of the four buttons Show makes visible.
    /// </summary>
    public enum MessageBoxButtons : int
    {
        OK,
        OKCancel,
        YesNo
    }

    public enum MessageBoxResult : int
    {
        Yes,
        No,
        OK,
        Cancel
    }

    public partial class MessageBoxNoBeep : UserControl
    {
        #region Delegates and Events
        public delegate void ButtonClickedDelegate(MessageBoxResult buttonClicked, string commandName, object returnArgument);

        private ButtonClickedDelegate _onButtonClicked;
        /// <summary>
        /// Both accessors swap the handler list without a lock. They build the combined or reduced
        /// delegate from a snapshot of the field and retry whenever another thread changed the
        /// field in between.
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
                    // CompareExchange returns the value the field held. If that equals oldHandler,
                    // the new delegate was stored. Otherwise the loop repeats with the fresher
                    // value.
                    curHandler = System.Threading.Interlocked.CompareExchange<ButtonClickedDelegate>(
                        ref _onButtonClicked,
                        (ButtonClickedDelegate)Delegate.Combine(oldHandler, value),
                        oldHandler);
                }
                while (curHandler != oldHandler);
            }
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

        /// <summary>
        /// Application bar state captured by Show before it hides the bar; CloseSimpleMessageBox
        /// writes it back. These fields are only set when the page has an application bar.
        /// </summary>
        private bool _applicationBarVisible;
        private bool _applicationBarEnabled;
        /// <summary>
        /// Set by Show and handed unchanged to ButtonClicked handlers, so a consumer can tell which
        /// request a click answers.
        /// </summary>
        private object _returnArgument;
        private string _commandName = String.Empty;
        #endregion

        #region Private helpers
        /// <summary>
        /// The current PhonePageApplication, to remove the Application bar.
        /// </summary>
        private PhoneApplicationPage CurrentPage
        {
            get
            {
                return (Application.Current.RootVisual as PhoneApplicationFrame).Content as PhoneApplicationPage;
            }
        }
        #endregion

        #region Constructor
        public MessageBoxNoBeep()
        {
            InitializeComponent();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Show the popup with the specified buttons, with no argument to pass back
        /// </summary>
        public void Show(string title, string message, MessageBoxButtons buttons, string commandName)
        {
            Show(title, message, buttons, commandName, null);
        }

        /// <summary>
        /// Show the popup with the specified buttons
        /// </summary>
        /// <param name="buttons">Buttons to show</param>
        public void Show(string title, string message, MessageBoxButtons buttons, string commandName, object returnArgument)
        {
            // Ignoring a second Show while the overlay is open keeps the first call's command and
            // argument. It also stops the saved bar state being overwritten with the
            // already-hidden values, which would leave the bar hidden after close.
            if(this.Visibility == Visibility.Visible)
            {
                // No need to do anything
                return;
            }

            // The bar state must be read here, before the next block sets both flags to false.
            if (CurrentPage.ApplicationBar != null)
            {
                _applicationBarVisible = CurrentPage.ApplicationBar.IsVisible;
                _applicationBarEnabled = CurrentPage.ApplicationBar.IsMenuEnabled;
            }

            // If application bar exists, hide it
            if (CurrentPage.ApplicationBar != null)
            {
                CurrentPage.ApplicationBar.IsVisible = false;
                CurrentPage.ApplicationBar.IsMenuEnabled = false;
            }

            // Toggle visibility of the buttons
            switch (buttons)
            {
                // A value outside the three defined members matches no case, so the buttons keep
                // whatever visibility they last had.
                case MessageBoxButtons.OK:
                    YesButton.Visibility = Visibility.Collapsed;
                    NoButton.Visibility = Visibility.Collapsed;
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButtons.OKCancel:
                    YesButton.Visibility = Visibility.Collapsed;
                    NoButton.Visibility = Visibility.Collapsed;
                    OkButton.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButtons.YesNo:
                    YesButton.Visibility = Visibility.Visible;
                    NoButton.Visibility = Visibility.Visible;
                    OkButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Collapsed;
                    break;
            }

            // Stored for FireButtonClickedEvent, which passes them to handlers.
            _returnArgument = returnArgument;
            _commandName = commandName;
            TitleText.Text = title;
            MessageText.Text = message;

            // Show the message box
            this.Width = CurrentPage.Width;
            // The overlay takes the page's full size so it covers the page content.
            this.Height = CurrentPage.Height;
            CurrentPage.Focus();
            // While the overlay is open, the back key closes it instead of navigating back.
            // CloseSimpleMessageBox removes this handler again.
            CurrentPage.BackKeyPress += new EventHandler<CancelEventArgs>(CurrentPage_BackKeyPress);
            // The overlay is shown only after the buttons, texts and handlers are in place.
            this.Visibility = Visibility.Visible;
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

            // Close the MessageBox
            CloseSimpleMessageBox();
        }
        #endregion
        #region Event handlers
        /// <summary>
        /// Each click handler maps its button to the matching MessageBoxResult and goes through
        /// FireButtonClickedEvent.
        /// </summary>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(MessageBoxResult.Yes);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(MessageBoxResult.No);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(MessageBoxResult.OK);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            FireButtonClickedEvent(MessageBoxResult.Cancel);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Close the MessageBox, revert the page's application bar, deregister the handlers and
        /// collapse the control.
        /// </summary>
        private void CloseSimpleMessageBox()
        {
            // Re-show the application bar
            if (CurrentPage.ApplicationBar != null)
            {
                CurrentPage.ApplicationBar.IsVisible = _applicationBarVisible;
                CurrentPage.ApplicationBar.IsMenuEnabled = _applicationBarEnabled;
            }

            // Removal with a new delegate instance still works, because delegates with the same
            // target and method compare equal.
            CurrentPage.BackKeyPress -= new EventHandler<CancelEventArgs>(CurrentPage_BackKeyPress);
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fire the ButtonClicked event back to the consumer
        /// </summary>
        /// <param name="buttonClicked"></param>
        private void FireButtonClickedEvent(MessageBoxResult buttonClicked)
        {
            // Closing first means handlers see the bar restored and the overlay collapsed. A
            // handler may therefore call Show again, since the visibility guard then lets the call
            // through.
            CloseSimpleMessageBox();

            // With no subscribers, the click only closes the overlay.
            if (_onButtonClicked != null)
            {
                _onButtonClicked(buttonClicked, _commandName, _returnArgument);
            }
        }
        #endregion
    }
}
