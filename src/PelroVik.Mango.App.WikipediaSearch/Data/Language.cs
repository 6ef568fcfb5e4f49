/*
 * Describes one Wikipedia language edition: its display name, language code and random-article
 * extension, all stored through DataContract. Sorting and ToString use Name, while CacheManager
 * matches languages by LanguageCode, ignoring case.
 */
using System;
using System.Runtime.Serialization;
using PelroVik.Mango.Utilities.IO;

namespace PelroVik.Mango.App.WikipediaSearch.Data
{
    [DataContract(Name = "Language")]
    public class Language : IComparable
    {
        private string _name;
        private string _languageCode;
        private string _randomArticleExtension;
        
        public Language(string name, string languageCode, string randomArticleExtension)
        {
            _languageCode = languageCode;
            _name = name;
            _randomArticleExtension = randomArticleExtension;
        }
        
        [DataMember(Name = "Name", IsRequired = true, Order = 1)]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [DataMember(Name = "LanguageCode", IsRequired = true, Order = 2)]
        public string LanguageCode
        {
            get
            {
                return _languageCode;
            }
            set
            {
                _languageCode = value;
            }
        }

        [DataMember(Name = "RandomArticleExtension", IsRequired = true, Order = 3)]
        public string RandomArticleExtension
        {
            get
            {
                return _randomArticleExtension;
            }
            set
            {
                _randomArticleExtension = value;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        #region IComparable Members

        /// <summary>
        /// A culture-sensitive comparison of display names. obj must be a Language.
        /// </summary>
        public int CompareTo(object obj)
        {
            return String.Compare(Name, ((Language)obj).Name);
        }

        #endregion
    }

}
