namespace SpeedBoosterModule.ViewModels.Results.TempFiles
{
    /// <summary>
    /// A temp file as the results list shows it: its size in MB, and a selection the list's check box changes.
    /// </summary>
    public class TempFileScanResultProxy
    {
        public bool Cancelled { get; set; }
        public string FileName { get; set; }
        public double FileSize { get; set; }
        public bool IsSelected { get; set; }
        public string Path { get; set; }
    }
}
