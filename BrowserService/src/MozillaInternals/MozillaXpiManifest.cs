namespace BrowserService.MozillaInternals
{
    /// <summary>
    /// manifest.json of a packed Firefox add-on (.xpi).
    /// </summary>
    internal class MozillaXpiManifest
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string Author { get; set; }
    }
}
