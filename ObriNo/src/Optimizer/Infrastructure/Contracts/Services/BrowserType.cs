namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// The browser an item belongs to. The parts name one browser family by several names, so those names are
    /// aliases of one value. MicrosoftEdge asks the browser cleaner for Edge's items, and Edge is the value those items
    /// carry (the Edge adapter deletes only these): the two stay distinct. Internet Explorer has its own value.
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
