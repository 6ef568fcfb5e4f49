/*
 * Tests the app's HtmlContent control and the controls library on their own, without the scripted
 * phone. They check how HTML is laid out into text blocks and which link target a tap raises, the
 * buttons and answers of MessageBoxNoBeep, how the back key closes it, how ShareBox closes, and
 * the launcher text. ShowPage sets up an application whose frame holds a page with an app bar, so
 * the tests can see the boxes hide and restore that bar.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PelroVik.Mango.App.WikipediaSearch.Controls;
using PelroVik.Mango.Controls;
using Xunit;

namespace PelroVik.Mango.Tests
{
    /// <summary>
    /// The app's HtmlContent and the controls library, used directly as their callers use them.
    /// </summary>
    public class PartsTests
    {
        [Fact]
        public void HtmlContentLaysOutWordsAndLinksAndRaisesTheTappedArticle()
        {
            HtmlContent content = new HtmlContent();
            List<string> clicked = new List<string>();
            content.LinkClicked += link => clicked.Add(link);

            content.Text = "<p>The <b>tower</b> stands in <a href=\"/wiki/Paris\" title=\"Paris\">Paris</a>, France.[break]See <a href=\"/wiki/Eiffel_Tower\">the tower</a> !</p>";

            WrapPanel panel = (WrapPanel)content.FindName("WrapPanel");
            string shown = string.Empty;
            foreach (TextBlock block in panel.Children)
            {
                // Each block adds its own text, and separators come from the blocks themselves.
                // The block tagged NEWLINE, made from the [break] marker, is shown as "|" and
                // underlined link blocks are wrapped in underscores.
                shown += "NEWLINE".Equals(block.Tag) ? "|" : block.TextDecorations == TextDecorations.Underline ? "_" + block.Text + "_" : block.Text;
            }
            // The space before "!" in the source does not appear in the laid-out text.
            Assert.Equal("The tower stands in _Paris_, France. |See _the tower_!", shown);

            // The raised value is the part of the href after "/wiki/"; the second link has no
            // title attribute and still raises "Eiffel_Tower".
            panel.Children.OfType<TextBlock>().First(block => block.Text == "Paris").PerformTap();
            Assert.Equal(new string[] { "Paris" }, clicked);
            panel.Children.OfType<TextBlock>().First(block => block.Text == "the tower").PerformTap();
            Assert.Equal(new string[] { "Paris", "Eiffel_Tower" }, clicked);
        }

        [Fact]
        public void MessageBoxShowsItsButtonsAndAnswersWithTheCommandAndArgument()
        {
            PhoneApplicationPage page = ShowPage();
            MessageBoxNoBeep box = new MessageBoxNoBeep();
            List<string> answers = new List<string>();
            box.ButtonClicked += (result, command, argument) => answers.Add(result + " " + command + " " + argument);

            box.Show("Delete", "Are you sure?", MessageBoxButtons.OKCancel, "DeleteItem", 7);
            // Only the buttons that match the button set are visible, and the app bar is hidden
            // while the box is shown.
            Assert.Equal("Delete: Are you sure? [OK] [Cancel]", Shown(box));
            Assert.False(page.ApplicationBar.IsVisible);
            Press(box, "CancelButton");
            box.Show("Limited", "Buy?", MessageBoxButtons.YesNo, "Buy");
            Assert.Equal("Limited: Buy? [Yes] [No]", Shown(box));
            Press(box, "YesButton");
            box.Show("Favorite", "Added", MessageBoxButtons.OK, "Favorite");
            Assert.Equal("Favorite: Added [OK]", Shown(box));
            Press(box, "OkButton");

            // Each answer carries the result, the command and the argument, and a missing argument
            // shows as empty.
            Assert.Equal(new string[] { "Cancel DeleteItem 7", "Yes Buy ", "OK Favorite " }, answers);
            Assert.Equal(Visibility.Collapsed, box.Visibility);
            Assert.True(page.ApplicationBar.IsVisible);
            // Once closed, the box restores the app bar but leaves its menu off, as it was before.
            Assert.False(page.ApplicationBar.IsMenuEnabled);
        }

        [Fact]
        public void BackKeyClosesTheMessageBoxWithoutLeavingThePage()
        {
            PhoneApplicationPage page = ShowPage();
            MessageBoxNoBeep box = new MessageBoxNoBeep();
            box.Show("Delete", "Are you sure?", MessageBoxButtons.OKCancel, "DeleteItem");

            // The first back press is consumed closing the box. The second has no box to close, so
            // it is not handled and would leave the page.
            Assert.True(page.PressBack());
            Assert.Equal(Visibility.Collapsed, box.Visibility);
            Assert.True(page.ApplicationBar.IsVisible);
            Assert.False(page.PressBack());
        }

        [Fact]
        public void ShareBoxClosesOnATapWithNoAnswer()
        {
            PhoneApplicationPage page = ShowPage();
            ShareBox box = new ShareBox();
            List<ShareBoxResult> answers = new List<ShareBoxResult>();
            box.ButtonClicked += result => answers.Add(result);

            box.Show();
            Assert.False(page.ApplicationBar.IsVisible);
            // Tapping the box itself closes it and restores the app bar without raising
            // ButtonClicked.
            box.PerformTap();
            Assert.Equal(Visibility.Collapsed, box.Visibility);
            Assert.True(page.ApplicationBar.IsVisible);
            Assert.Empty(answers);

            box.Show();
            Press(box, "SmsButton");
            Assert.Equal(new ShareBoxResult[] { ShareBoxResult.Sms }, answers);
        }

        [Fact]
        public void ShareBoxStartsTheLaunchersWithWhatItIsGiven()
        {
            StringWriter screen = new StringWriter();
            // The launchers write to this writer, and the finally block resets it to null so other
            // tests do not write into it.
            Microsoft.Phone.Screen.Out = screen;
            try
            {
                ShareBox box = new ShareBox();
                box.OpenEmail("Paris", "http://en.wikipedia.org/wiki/Paris");
                box.OpenSms("Paris http://en.wikipedia.org/wiki/Paris");
                box.OpenSocialMedia("Reading about Paris");
            }
            finally
            {
                Microsoft.Phone.Screen.Out = null;
            }
            Assert.Equal("phone opens email: subject \"Paris\", body \"http://en.wikipedia.org/wiki/Paris\"\n"
                + "phone opens text message: body \"Paris http://en.wikipedia.org/wiki/Paris\"\n"
                + "phone opens social networks: status \"Reading about Paris\"\n", screen.ToString().Replace("\r\n", "\n"));
        }

        /// <summary>
        /// An app whose frame shows a page with an app bar, whose menu is off.
        /// </summary>
        private static PhoneApplicationPage ShowPage()
        {
            PhoneApplicationFrame frame = new PhoneApplicationFrame();
            PhoneApplicationPage page = new PhoneApplicationPage();
            page.ApplicationBar = new ApplicationBar();
            page.ApplicationBar.IsMenuEnabled = false;
            frame.Content = page;
            // Making the frame the root visual of a new Application is what lets the boxes find
            // the current page and its app bar.
            new Application().RootVisual = frame;
            return page;
        }

        /// <summary>
        /// Title and message, followed by the visible buttons in a fixed order, or null when the
        /// box is hidden.
        /// </summary>
        private static string Shown(MessageBoxNoBeep box)
        {
            string shown = ((TextBlock)box.FindName("TitleText")).Text + ": " + ((TextBlock)box.FindName("MessageText")).Text;
            foreach (string name in new string[] { "OkButton", "CancelButton", "YesButton", "NoButton" })
            {
                Button button = (Button)box.FindName(name);
                if (button.Visibility == Visibility.Visible)
                {
                    shown += " [" + button.Content + "]";
                }
            }
            return box.Visibility == Visibility.Visible ? shown : null;
        }

        /// <summary>
        /// Taps the named button inside the box, the way a user would.
        /// </summary>
        private static void Press(UserControl box, string buttonName)
        {
            ((Button)box.FindName(buttonName)).PerformTap();
        }
    }
}
