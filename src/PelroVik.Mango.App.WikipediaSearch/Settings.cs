/*
 * Keeps the app's persisted state in the phone's isolated-storage application settings, using
 * static properties that read from and write to one shared key/value store. Most getters fall back
 * to a default when their key is missing or null, write that default through the setter, and cache
 * some values in static fields. The setters only change the in-memory settings dictionary; nothing
 * reaches storage until Save runs. Load must run before History and Favorites are read, because
 * only it fills those lists, and Save copies them back into the store before flushing it.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Controls;
using PelroVik.Mango.Collections;
using PelroVik.Mango.App.WikipediaSearch.Data;
using PelroVik.Mango.App.WikipediaSearch.Resources;

namespace PelroVik.Mango.App.WikipediaSearch
{
    public class Settings 
    {
        #region Fields

        /// <summary>
        /// One settings dictionary shared by every property here; the store is only written to
        /// storage when Save calls _settings.Save().
        /// </summary>
        private static IsolatedStorageSettings _settings = IsolatedStorageSettings.ApplicationSettings;
        public const int MAX_SEARCH_SUGGESTION_SIZE = 10;

        /// <summary>
        /// Both stay null until Load runs; their getters do no lazy loading of their own.
        /// </summary>
        private static ObservableList<Article> _history;
        private static ObservableList<Article> _favorites;

        /// <summary>
        /// Caches for the stored article lists; null means "not read yet", so the getter goes back
        /// to the settings store.
        /// </summary>
        private static List<Article> _nextArticles;
        private static List<Article> _previousArticles;

        private static Language _primarySearchLanguage;
        private static Language _secondarySearchLanguage;
        private static Article _currentArticle;
        /// <summary>
        /// Starts empty so the SearchLanguageCollection getter can use Count == 0 to detect the
        /// first call and fill it once.
        /// </summary>
        private static List<Language> _searchLanguageCollection = new List<Language>();

        #endregion

        #region Properties

        public static List<Article> NextArticles
        {
            get
            {
                if (_nextArticles == null)
                {
                    if (_settings.Contains("NextArticles") == false || _settings["NextArticles"] == null)
                    {
                        // Goes through the setter so the new empty list is also stored under
                        // "NextArticles", and later Add calls on it change the stored list.
                        NextArticles = new List<Article>();
                    }
                    else
                    {
                        _nextArticles = (List<Article>)_settings["NextArticles"];
                    }
                }

                return _nextArticles;
            }
            set
            {
                // Assigning null clears the cache and stores null; the next get then treats the
                // stored null as missing and replaces it with a new empty list.
                _nextArticles = value;

                // Every setter here uses the same pattern: overwrite the key if it exists,
                // otherwise Add it.
                if (_settings.Contains("NextArticles") == true)
                {
                    _settings["NextArticles"] = value;
                }
                else
                {
                    _settings.Add("NextArticles", value);
                }
            }
        }
        public static List<Article> PreviousArticles
        {
            get
            {
                if (_previousArticles == null)
                {
                    if (_settings.Contains("PreviousArticles") == false || _settings["PreviousArticles"] == null)
                    {
                        // Same lazy pattern as NextArticles, under the "PreviousArticles" key.
                        PreviousArticles = new List<Article>();
                    }
                    else
                    {
                        _previousArticles = (List<Article>)_settings["PreviousArticles"];
                    }
                }

                return _previousArticles;
            }
            set
            {
                _previousArticles = value;

                if (_settings.Contains("PreviousArticles") == true)
                {
                    _settings["PreviousArticles"] = value;
                }
                else
                {
                    _settings.Add("PreviousArticles", value);
                }
            }
        }
        public static Article CurrentArticle
        {
            get
            {
                if (_currentArticle != null)
                {
                    return _currentArticle;
                }

                // When nothing is stored, null is written under the key, so the return below reads
                // the key safely and yields null instead of failing on a missing entry.
                if (_settings.Contains("CurrentArticle") == false || (Article)_settings["CurrentArticle"] == null)
                {
                    CurrentArticle = null;
                }

                // Returns the stored value without setting _currentArticle, so later gets keep
                // reading the store until a set or Load fills the cache.
                return (Article)_settings["CurrentArticle"];
            }
            set
            {
                _currentArticle = value;

                if (_settings.Contains("CurrentArticle") == true)
                {
                    _settings["CurrentArticle"] = value;
                }
                else
                {
                    _settings.Add("CurrentArticle", value);
                }
            }

        }
        public static String SearchKeyword
        {
            get
            {
                // Missing or null keywords become String.Empty, so callers always get a non-null
                // string and never a missing key.
                if (_settings.Contains("SearchKeyword") == false || (string)_settings["SearchKeyword"] == null)
                {
                    SearchKeyword = String.Empty;
                }

                return (string)_settings["SearchKeyword"];
            }
            set
            {
                if (_settings.Contains("SearchKeyword") == true)
                {
                    _settings["SearchKeyword"] = value;
                }
                else
                {
                    _settings.Add("SearchKeyword", value);
                }
            }
        }
        public static Language PrimarySearchLanguage
        {
            get
            {
                // The cache means the stored value is read only once; later changes go through the
                // setter, which updates both the cache and the store.
                if (_primarySearchLanguage != null)
                {
                    return _primarySearchLanguage;
                }

                // The primary language is stored under "SearchLanguage", not under a key named
                // after the property, so existing saved values depend on that key name.
                if (_settings.Contains("SearchLanguage") == false || (Language)_settings["SearchLanguage"] == null)
                {
                    // The default comes from the localized resources, so the first run picks the
                    // language whose name matches the current resource culture.
                    PrimarySearchLanguage = Helpers.GetSearchLanguageByName(AppResources.LanguageName);
                }

                // A stored value that is not a Language makes the cast throw; the catch replaces
                // it with the resource default and stores that instead.
                try
                {
                    return (Language)_settings["SearchLanguage"];
                }
                catch
                {
                    Language language = Helpers.GetSearchLanguageByName(AppResources.LanguageName);
                    PrimarySearchLanguage = language;
                    return language;
                }
            }
            set
            {
                _primarySearchLanguage = value;

                if (_settings.Contains("SearchLanguage") == true)
                {
                    _settings["SearchLanguage"] = value;
                }
                else
                {
                    _settings.Add("SearchLanguage", value);
                }
            }

        }
        public static Language SecondarySearchLanguage
        {
            get
            {
                // Reading this property may also read PrimarySearchLanguage below, which fills
                // that cache as a side effect.
                if (_secondarySearchLanguage != null)
                {
                    return _secondarySearchLanguage;
                }

                if (_settings.Contains("SecondarySearchLanguage") == false || (Language)_settings["SecondarySearchLanguage"] == null)
                {
                    // Default pairing: for example, primary "en" gives secondary "es", and primary
                    // "de" or any other code gives secondary "en", so the two defaults differ.
                    if (PrimarySearchLanguage.LanguageCode == "en")
                    {
                        SecondarySearchLanguage = Helpers.GetSearchLanguageByCode("es");
                    }
                    else
                    {
                        SecondarySearchLanguage = Helpers.GetSearchLanguageByCode("en");
                    }
                }

                try
                {
                    return (Language)_settings["SecondarySearchLanguage"];
                }
                catch
                {
                    // This fallback takes the resource language name rather than the en/es pairing
                    // above, so it can end up equal to the primary language.
                    Language language = Helpers.GetSearchLanguageByName(AppResources.LanguageName);
                    SecondarySearchLanguage = language;
                    return language;
                }
            }
            set
            {
                _secondarySearchLanguage = value;

                if (_settings.Contains("SecondarySearchLanguage") == true)
                {
                    _settings["SecondarySearchLanguage"] = value;
                }
                else
                {
                    _settings.Add("SecondarySearchLanguage", value);
                }
            }
        }
        public static Boolean DownloadImages
        {
            get
            {
                // Defaults to true on first read and stores that value.
                if (_settings.Contains("DownloadImages") == false)
                {
                    DownloadImages = true;
                }

                return (Boolean)_settings["DownloadImages"];
            }
            set
            {
                if (_settings.Contains("DownloadImages") == true)
                {
                    _settings["DownloadImages"] = value;
                }
                else
                {
                    _settings.Add("DownloadImages", value);
                }
            }
        }

        /// <summary>
        /// Plain pass-through with no lazy load, so it returns null until Load has run.
        /// </summary>
        public static ObservableList<Article> History
        {
            get
            {
                return _history;
            }
            set
            {
                _history = value;
            }
        }
        public static ObservableList<Article> Favorites
        {
            get
            {
                return _favorites;
            }
            set
            {
                _favorites = value;
            }
        }

        /// <summary>
        /// Built once, in place; later calls return the same list instance, so callers that change
        /// it change the shared collection.
        /// </summary>
        public static List<Language> SearchLanguageCollection
        {
            get
            {
                if (_searchLanguageCollection.Count > 0)
                {
                    return _searchLanguageCollection;
                }

                // Each entry passes a display name, a language code and a third string to the
                // Language constructor; a new entry needs all three.
                _searchLanguageCollection.Add( new Language("English", "en", "Special:Random"));
                _searchLanguageCollection.Add(new Language("Deutsch", "de", "Spezial:Zuf%C3%A4llige_Seite"));
                _searchLanguageCollection.Add(new Language("Français", "fr", "Sp%C3%A9cial:Page_au_hasard"));
                _searchLanguageCollection.Add(new Language("Polski", "pl", "Specjalna:Losowa_strona"));
                _searchLanguageCollection.Add(new Language("Italiano", "it", "Speciale:PaginaCasuale"));
                _searchLanguageCollection.Add(new Language("日本語", "ja", "%E7%89%B9%E5%88%A5:%E3%81%8A%E3%81%BE%E3%81%8B%E3%81%9B%E8%A1%A8%E7%A4%BA"));
                _searchLanguageCollection.Add(new Language("Español", "es", "Especial:Aleatoria"));
                _searchLanguageCollection.Add(new Language("Nederlands", "nl", "Speciaal:Willekeurig"));
                _searchLanguageCollection.Add(new Language("Português", "pt", "Especial:Aleat%C3%B3ria"));
                _searchLanguageCollection.Add(new Language("Русский язык", "ru", "%D0%A1%D0%BB%D1%83%D0%B6%D0%B5%D0%B1%D0%BD%D0%B0%D1%8F:Random"));
                _searchLanguageCollection.Add(new Language("Svenska", "sv", "Special:Slumpsida"));
                _searchLanguageCollection.Add(new Language("中文", "zh", "Special:%E9%9A%8F%E6%9C%BA%E9%A1%B5%E9%9D%A2"));
                _searchLanguageCollection.Add(new Language("Català", "ca", "Especial:Article_aleatori"));
                _searchLanguageCollection.Add(new Language("Norsk (Bokmål)", "no", "Spesial:Tilfeldig_side"));
                _searchLanguageCollection.Add(new Language("Suomi", "fi", "Toiminnot:Satunnainen_sivu"));
                _searchLanguageCollection.Add(new Language("Українська", "uk", "%D0%A1%D0%BF%D0%B5%D1%86%D1%96%D0%B0%D0%BB%D1%8C%D0%BD%D0%B0:Random"));
                _searchLanguageCollection.Add(new Language("Čeština", "cs", "Speci%C3%A1ln%C3%AD:N%C3%A1hodn%C3%A1_str%C3%A1nka"));
                _searchLanguageCollection.Add(new Language("Magyar", "hu", "Speci%C3%A1lis:Lap_tal%C3%A1lomra"));
                _searchLanguageCollection.Add(new Language("Română", "ro", "Special:Aleatoriu"));
                _searchLanguageCollection.Add(new Language("Türkçe", "tr", "%C3%96zel:Rastgele"));
                _searchLanguageCollection.Add(new Language("한국어", "ko", "%ED%8A%B9%EC%88%98%EA%B8%B0%EB%8A%A5:%EC%9E%84%EC%9D%98%EB%AC%B8%EC%84%9C"));
                _searchLanguageCollection.Add(new Language("Tiếng Việt", "vi", "%C4%90%E1%BA%B7c_bi%E1%BB%87t:Ng%E1%BA%ABu_nhi%C3%AAn"));
                _searchLanguageCollection.Add(new Language("Dansk", "da", "Speciel:Tilf%C3%A6ldig_side"));
                _searchLanguageCollection.Add(new Language("Bahasa Indonesia", "id", "Istimewa:Halaman_sembarang"));
                _searchLanguageCollection.Add(new Language("العربية", "ar", "%D8%AE%D8%A7%D8%B5:%D8%B9%D8%B4%D9%88%D8%A7%D8%A6%D9%8A"));
                _searchLanguageCollection.Add(new Language("Esperanto", "eo", "Speciala:Hazarda_pa%C4%9Do"));
                _searchLanguageCollection.Add(new Language("Српски / Srpski", "sr", "%D0%9F%D0%BE%D1%81%D0%B5%D0%B1%D0%BD%D0%BE:Random"));
                _searchLanguageCollection.Add(new Language("Lietuvių", "lt", "Specialus:Atsitiktinis_puslapis"));
                _searchLanguageCollection.Add(new Language("Slovenčina", "sk", "%C5%A0peci%C3%A1lne:N%C3%A1hodn%C3%A1"));
                _searchLanguageCollection.Add(new Language("Volapük", "vo", "Patikos:Padf%C3%A4dik"));
                _searchLanguageCollection.Add(new Language("فارسی", "fa", "%D9%88%DB%8C%DA%98%D9%87:%D8%B5%D9%81%D8%AD%D9%87_%D8%AA%D8%B5%D8%A7%D8%AF%D9%81%DB%8C"));
                _searchLanguageCollection.Add(new Language("עברית", "he", "%D7%9E%D7%99%D7%95%D7%97%D7%93:%D7%90%D7%A7%D7%A8%D7%90%D7%99"));
                _searchLanguageCollection.Add(new Language("Български", "bg", "%D0%A1%D0%BF%D0%B5%D1%86%D0%B8%D0%B0%D0%BB%D0%BD%D0%B8:%D0%A1%D0%BB%D1%83%D1%87%D0%B0%D0%B9%D0%BD%D0%B0_%D1%81%D1%82%D1%80%D0%B0%D0%BD%D0%B8%D1%86%D0%B0"));
                _searchLanguageCollection.Add(new Language("Slovenščina", "sl", "Posebno:Nakljucno"));
                _searchLanguageCollection.Add(new Language("Winaray", "war", "Special:Bisan_Ano"));
                _searchLanguageCollection.Add(new Language("Hrvatski", "hr", "Posebno:Slu%C4%8Dajna_stranica"));
                _searchLanguageCollection.Add(new Language("Bahasa Melayu", "ms", "Khas:Laman_rawak"));
                _searchLanguageCollection.Add(new Language("Eesti", "et", "Eri:Juhuslik_artikkel"));
                _searchLanguageCollection.Add(new Language("Simple English", "simple", "Special:Random"));
                _searchLanguageCollection.Add(new Language("Galego", "gl", "Especial:Ao_chou"));
                _searchLanguageCollection.Add(new Language("ไทย", "th", "%E0%B8%9E%E0%B8%B4%E0%B9%80%E0%B8%A8%E0%B8%A9:%E0%B8%AA%E0%B8%B8%E0%B9%88%E0%B8%A1"));
                _searchLanguageCollection.Add(new Language("Nynorsk", "nn", "Spesial:Tilfeldig_side"));
                _searchLanguageCollection.Add(new Language("Euskara", "eu", "Berezi:Ausazkoa"));
                _searchLanguageCollection.Add(new Language("Armãneashce", "roa-rup", "Special:Random"));
                _searchLanguageCollection.Add(new Language("Ελληνικά", "el", "%CE%95%CE%B9%CE%B4%CE%B9%CE%BA%CF%8C:%CE%A4%CF%85%CF%87%CE%B1%CE%AF%CE%B1"));
                _searchLanguageCollection.Add(new Language("Krèyol ayisyen", "ht", "Espesyal:Randonm"));
                _searchLanguageCollection.Add(new Language("Latina", "la", "Specialis:Pagina_fortuita"));
                _searchLanguageCollection.Add(new Language("Tagalog", "tl", "Natatangi:Alin_man"));
                _searchLanguageCollection.Add(new Language("Frysk", "fy", "Wiki:Samar_in_side"));
                _searchLanguageCollection.Add(new Language("Afrikaans", "af", "Spesiaal:Lukraak"));
                
                
                // Sorts with Language's own comparer, so the final order is set by that type and
                // not by the order of the Add calls above.
                _searchLanguageCollection.Sort();

                return _searchLanguageCollection;
            }
        }

        public static Int32 NumberOfSearches
        {
            get
            {
                // A first read stores 0, so the cast below always finds an Int32 under the key.
                if (_settings.Contains("NumberOfSearches") == false)
                {
                    NumberOfSearches = 0;
                }
                return (Int32)_settings["NumberOfSearches"];
            }
            set
            {
                if (_settings.Contains("NumberOfSearches") == true)
                {
                    _settings["NumberOfSearches"] = value;
                }
                else
                {
                    _settings.Add("NumberOfSearches", value);
                }
            }
        }

        /// <summary>
        /// Fixed limit of 15, not stored in settings.
        /// </summary>
        public static Int32 MaxNumberOfTrialSearches
        {
            get
            {
                return 15;
            }
        }

        /// <summary>
        /// Fixed count of 25, not stored in settings.
        /// </summary>
        public static Int32 NumberOfSearchesForReview
        {
            get
            {
                return 25;
            }
        }

        /// <summary>
        /// The license check runs once, when the type is initialized, so IsTrial does not change
        /// while the app is running.
        /// </summary>
        private static bool _isTrial = new Microsoft.Phone.Marketplace.LicenseInformation().IsTrial();
        
        public static bool IsTrial
        {
            get 
            {
                return _isTrial;
            }            
        }

        /// <summary>
        /// Trial installs keep up to 5 history entries and full installs up to 25; this getter only
        /// reports the limit, and the trimming is done by its callers.
        /// </summary>
        public static Int32 MaxHistorySize
        {
            get
            {
                if (IsTrial)
                {
                    return 5;
                }

                return 25;
            }
        }

        #endregion        

        #region Public Methods       

        /// <summary>
        /// Order matters: the list contents must be copied into the dictionary before
        /// _settings.Save() writes the dictionary to isolated storage.
        /// </summary>
        public static void Save()
        {
            SaveHistory();
            SaveFavorites();

            _settings.Save();
        }
        /// <summary>
        /// Reading each property fills its cache or writes its default into the dictionary, so the
        /// lookups happen here once rather than on first use.
        /// </summary>
        public static void Load()
        {
            LoadHistory();
            LoadFavorites();

            _currentArticle = CurrentArticle;
            // Reassigning the same list instance just forces the one-time build and sort to happen
            // now.
            _searchLanguageCollection = SearchLanguageCollection;
            _primarySearchLanguage = PrimarySearchLanguage;
            _secondarySearchLanguage = SecondarySearchLanguage;
        }

        #endregion

        #region Private Methods

        private static void LoadHistory()
        {
            try
            {
                // A missing or null "History" entry gives an empty list, so History is never null
                // after Load.
                if (_settings.Contains("History") == false || _settings["History"] == null)
                {
                    History = new ObservableList<Article>();
                }
                else
                {
                    // Wraps the stored List<Article> in a new ObservableList; Save later stores
                    // its InnerList under the same key.
                    _history = new ObservableList<Article>((List<Article>)_settings["History"]);
                }

                // Change notification is switched off before sorting, and Load leaves it off
                // afterwards.
                _history.ChangedEventEnabled = false;
                _history.Sort();
            }
            catch
            {
                // Any failure, for example a stored value that is not a List<Article>, throws away
                // the stored history and starts with an empty list.
                History = new ObservableList<Article>();
                History.ChangedEventEnabled = false;
            }
        }
        /// <summary>
        /// Same load, wrap, sort and fallback steps as LoadHistory, under the "Favorites" key.
        /// </summary>
        private static void LoadFavorites()
        {
            try
            {
                if (_settings.Contains("Favorites") == false || _settings["Favorites"] == null)
                {
                    Favorites = new ObservableList<Article>();
                }
                else
                {
                    _favorites = new ObservableList<Article>((List<Article>)_settings["Favorites"]);
                }

                _favorites.ChangedEventEnabled = false;
                _favorites.Sort();
            }
            catch
            {
                Favorites = new ObservableList<Article>();
                Favorites.ChangedEventEnabled = false;
            }
        }

        private static void SaveHistory()
        {
            // A null list removes the key, so the next Load finds nothing stored and starts with
            // an empty history.
            if (_history == null)
            {
                _settings.Remove("History");
            }
            else
            {

                if (_settings.Contains("History") == false)
                {
                    // Stores the wrapped list itself, not the ObservableList, which keeps the
                    // stored type equal to the List<Article> cast used in LoadHistory.
                    _settings.Add("History", _history.InnerList);
                }
                else
                {
                    _settings["History"] = _history.InnerList;
                }
            }
        }
        /// <summary>
        /// Same as SaveHistory, under the "Favorites" key.
        /// </summary>
        private static void SaveFavorites()
        {
            if (_favorites == null)
            {
                _settings.Remove("Favorites");
            }
            else
            {

                if (_settings.Contains("Favorites") == false)
                {
                    _settings.Add("Favorites", _favorites.InnerList);
                }
                else
                {
                    _settings["Favorites"] = _favorites.InnerList;
                }
            }
        }

        #endregion

    }

}
