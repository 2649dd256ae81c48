namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// The browser an item belongs to. The parts name one browser family by several names, so those names are
    /// aliases of one value; Edge (the cleaner's Internet Explorer cache store) and MicrosoftEdge stay distinct.
    /// </summary>
    public enum BrowserType
    {
        Chrome,
        Chromium = Chrome,
        GoogleChrome = Chrome,
        Firefox,
        FireFox = Firefox,
        Mozilla = Firefox,
        MozillaFirefox = Firefox,
        InternetExplorer,
        Edge,
        MicrosoftEdge
    }
}
