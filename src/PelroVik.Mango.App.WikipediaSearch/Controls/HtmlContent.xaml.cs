/*
 * Renders a simplified HTML fragment as a row of TextBlocks in WrapPanel, one block per word,
 * link, spacer or line break, so the panel can wrap between words. Setting Text clears the panel
 * and splits the input around anchor elements. It strips all other tags, collapses whitespace and
 * turns "[break]" markers into full-width blocks. Links are underlined, keep their href in Tag,
 * and raise LinkClicked when released. Each block's Tag tells plain words (null) apart from
 * "SPACE", "NEWLINE" and link blocks. The spacing helpers read the last child's Tag to decide
 * whether to add or remove a space.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace PelroVik.Mango.App.WikipediaSearch.Controls
{
    public partial class HtmlContent : UserControl
    {
        public delegate void LinkClickedDelegate(string link);
        /// <summary>
        /// Handlers receive the href with "/wiki/" removed, so "/wiki/Paris" arrives as "Paris".
        /// </summary>
        public event LinkClickedDelegate LinkClicked;

        public HtmlContent()
        {
            InitializeComponent();
        }

        public string Text
        {
            set
            {
                WrapPanel.Children.Clear();
                if (String.IsNullOrEmpty(value))
                    return;

                // Padding the marker with spaces makes it a separate word after the split. For
                // example, "end.[break]Next" yields "end.", "[break]" and "Next".
                value = value.Replace("[break]", " [break] ");
                // The capturing group makes Regex.Split keep each matched anchor in the array,
                // between the text pieces around it. The lazy quantifiers end each match at the
                // first closing "</a>".
                string[] links = Regex.Split(value, @"(<a[\s\S]*?>[\s\S]*?</a>)", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                foreach (string link in links)
                {
                    if (link.StartsWith("<a"))
                    {
                        string displayText = StripAllHtmlTags(link);
                        // Group 2 is the text between the quotes of the first href attribute. It
                        // is an empty string when the anchor has none.
                        string url = Regex.Match(link, "(href=\")([\\s\\S]*?)(\")", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[2].Value;
                        // A leading space is added only after a plain word. The AddSpace that
                        // follows the link separates it from the next text.
                        AddLeadingSpace();
                        AddLink(url, displayText);
                        AddSpace();
                    }
                    else
                    {
                        string contents = StripAllHtmlTags(link);
                        // Runs of whitespace, including newlines, become single spaces, so the
                        // split below yields only words.
                        contents = Regex.Replace(contents, @"\s+", " ", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        string[] words = contents.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < words.Length; i++)
                        {
                            string word = words[i];
                            // Lets a comma or period after a link sit directly against the link
                            // rather than after its spacer block.
                            ConditionallyRemovePreviousSpace(word);

                            if (word != "[break]")
                            {
                                // Every word but the last in a text piece carries its own trailing
                                // space. A link that follows the last word gets its gap from
                                // AddLeadingSpace, because that word's Tag is null.
                                word = (i != words.Length - 1) ? word + " " : word;
                                AddText(word);
                            }
                            else
                            {
                                AddNewLine();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pressing a link turns it italic as feedback. Release and MouseLeave restore the normal
        /// style.
        /// </summary>
        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (null != textBlock)
            {
                textBlock.FontStyle = FontStyles.Italic;
            }
        }

        private void textBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (null != textBlock)
            {
                textBlock.FontStyle = FontStyles.Normal;
                // Every "/wiki/" in the href is removed, not only a leading one.
                string link = textBlock.Tag.ToString().Replace("/wiki/", string.Empty);
                if (LinkClicked != null)
                    LinkClicked(link);
            }
        }

        private void textBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (null != textBlock)
            {
                textBlock.FontStyle = FontStyles.Normal;
            }
        }

        /// <summary>
        /// The "SPACE" tag lets ConditionallyRemovePreviousSpace find and remove this block, and
        /// makes AddLeadingSpace skip adding another.
        /// </summary>
        private void AddSpace()
        {
            TextBlock spaceTextBlock = new TextBlock();
            spaceTextBlock.Text = " ";
            spaceTextBlock.Tag = "SPACE";
            spaceTextBlock.FontSize = Constants.General.LANDSCAPEHEIGHT * 0.05;
            WrapPanel.Children.Add(spaceTextBlock);
        }

        /// <summary>
        /// No space is added at the start of the panel, or after any tagged block (a spacer, a line
        /// break or a link). This avoids doubled gaps and a gap at the start of a line.
        /// </summary>
        private void AddLeadingSpace()
        {
            bool addSpace = true;
            if (WrapPanel.Children.Count > 0)
            {
                // Every child this class adds is a TextBlock, so the cast holds for them.
                TextBlock previousTextBlock = (TextBlock)WrapPanel.Children[WrapPanel.Children.Count - 1];
                if (previousTextBlock.Tag != null)
                {
                    addSpace = false;
                }
            }
            else
            {
                addSpace = false;
            }
            if (addSpace)
            {
                AddSpace();
            }
        }

        /// <summary>
        /// The 1000 width and a single-space text make the block fill a row of its own, which
        /// pushes the following blocks onto the next line.
        /// </summary>
        private void AddNewLine()
        {
            TextBlock lineTextBlock = new TextBlock();
            lineTextBlock.Text = " ";
            lineTextBlock.Tag = "NEWLINE";
            lineTextBlock.Width = 1000;
            lineTextBlock.FontSize = Constants.General.LANDSCAPEHEIGHT * 0.05;
            lineTextBlock.TextWrapping = TextWrapping.Wrap;

            // A break before any content is dropped, so the control never starts with an empty
            // line.
            if (WrapPanel.Children.Count > 0)
            {
                WrapPanel.Children.Add(lineTextBlock);
            }
        }

        private void AddLink(string link, string text)
        {
            TextBlock linkTextBlock = new TextBlock();
            linkTextBlock.Tag = link;
            linkTextBlock.Text = text;
            linkTextBlock.FontSize = Constants.General.LANDSCAPEHEIGHT * 0.05;
            linkTextBlock.TextDecorations = TextDecorations.Underline;
            // NoWrap keeps each word or link whole. Line breaks happen only between blocks.
            linkTextBlock.TextWrapping = TextWrapping.NoWrap;
            linkTextBlock.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(textBlock_MouseLeftButtonUp);
            linkTextBlock.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(textBlock_MouseLeftButtonDown);
            linkTextBlock.MouseLeave += new System.Windows.Input.MouseEventHandler(textBlock_MouseLeave);
            WrapPanel.Children.Add(linkTextBlock);
        }

        private void AddText(string text)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.FontSize = Constants.General.LANDSCAPEHEIGHT * 0.05;
            textBlock.TextWrapping = TextWrapping.NoWrap;
            WrapPanel.Children.Add(textBlock);
        }

        /// <summary>
        /// Only a "SPACE" block is removed. A line break or link in front of the punctuation stays
        /// where it is.
        /// </summary>
        private void ConditionallyRemovePreviousSpace(string text)
        {
            if(!String.IsNullOrEmpty(text))
            {
                string punctuationMarks = ".,?!;:'\"";
                if (punctuationMarks.Contains(text[0]) && (WrapPanel.Children.Count > 0))
                {
                    TextBlock previousTextBlock = (TextBlock)WrapPanel.Children[(WrapPanel.Children.Count - 1)];
                    if(null != previousTextBlock && null != previousTextBlock.Tag && previousTextBlock.Tag.ToString().Equals("SPACE"))
                    {
                        WrapPanel.Children.Remove(previousTextBlock);
                    }
                }
            }
        }

        private string StripAllHtmlTags(string text)
        {
            // The lazy pattern removes each tag separately and keeps the text between tags.
            // Character entities are left as they are.
            return Regex.Replace(text, @"<[\s\S]*?>", string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }
    }
}
