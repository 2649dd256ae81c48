namespace ObriNo.Business.Enums
{
    /// <summary>
    /// Список обозревателей
    /// </summary>
    public enum Browser
    {
        /// <summary>
        /// Microsoft Edge
        /// </summary>
        Edge,
        /// <summary>
        /// Microsoft Internet Explorer
        /// </summary>
        InternetExplorer,
        /// <summary>
        /// Firefox
        /// </summary>
        FireFox,
        /// <summary>
        ///Google Chrome
        /// </summary>
        GoogleChrome
    }
}
