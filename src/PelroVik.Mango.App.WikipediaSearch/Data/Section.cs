/*
 * Defines one table-of-contents entry of an article as a data contract with five required members.
 * It also defines a one-way binding converter that turns a section's nesting level into a run of
 * spaces for indenting its title. Wikipedia.ParseTableOfContents fills the entries from the
 * toclevel, level, number, line and anchor attributes of the parse API, and adds a first entry
 * that points at the top of the page.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace PelroVik.Mango.App.WikipediaSearch.Data
{
    /// <summary>
    /// Maps level 1 to no padding, level 2 to three spaces and level 3 to seven spaces. Any other
    /// level gets no padding, so sections nested deeper than 3 line up with level 1.
    /// </summary>
    public class SectionToSpaceConverter : IValueConverter
    {
           #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert here is System.Convert, because the explicit interface method cannot be
            // called by that name. A null value becomes 0 and falls to the default case. A value
            // that cannot be turned into an int, such as a non-numeric string, throws.
            int level = Convert.ToInt32(value);

            switch (level)
            {
                case 1:
                    return "";
                case 2:
                    return "   ";
                case 3:
                    return "       ";
                default:
                    return "";
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that tries to write back through this converter gets a
            // NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }

    [System.Runtime.Serialization.DataContract(Name = "Section")]
    public class Section
    {
        #region Private Members

        private int _tocLevel;
        private int _level;
        private string _number = string.Empty ;
        private string _line = string.Empty;
        private string _anchor = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Used by the parser and by deserialization code. No value is checked, so null strings are
        /// stored as given.
        /// </summary>
        public Section(int tocLevel, int level, string number, string line, string anchor)
        {
            _tocLevel = tocLevel;
            _level = level;
            _number = number;
            _line = line;
            _anchor = anchor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the TOC Level.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "TocLevel", IsRequired = true, Order = 1)]
        public int TocLevel
        {
            get { return _tocLevel; }
            set { _tocLevel = value; }
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Level", IsRequired = true, Order = 2)]
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Number", IsRequired = true, Order = 3)]
        public string Number
        {
            get { return _number; }
            set { _number = value; }
        }
        /// <summary>
        /// Gets or sets the text line.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Line", IsRequired = true, Order = 4)]
        public string Line
        {
            get { return _line; }
            set { _line = value; }
        }

        /// <summary>
        /// Gets or sets the anchor.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Anchor", IsRequired = true, Order = 5)]
        public string Anchor
        {
            get { return _anchor; }
            set { _anchor = value; }
        }

        #endregion
    }
}
