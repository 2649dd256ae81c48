using System.Collections.Generic;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// The temporary files found, by name, with their sizes.
    /// </summary>
    public class TempFilesSearchResult
    {
        public IDictionary<string, long> Files { get; } = new Dictionary<string, long>();
    }

    public class TempFilesRemoveResult
    {
        public long BytesFreed { get; set; }
        public IList<string> FilesNotRemoved { get; } = new List<string>();
    }
}
