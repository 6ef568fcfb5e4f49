namespace PelroVik.Mango.App.WikipediaSearch.Data {
    using PelroVik.Mango.Utilities;
    
    ///  <summary>
    ///  The theme
    ///  </summary>
    public enum Theme {
        
        Light,
        
        Dark,
    }
    
    ///  <summary>
    ///  The type of article: history, bookmarks
    ///  </summary>
    public enum ArticleType {
        
        /// <summary>
        /// Marks a saved article as a favorite or as a history entry.
        /// </summary>
        Favorite,
        
        History,
    }
}
