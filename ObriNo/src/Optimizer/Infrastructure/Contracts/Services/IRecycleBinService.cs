using System.Collections.Generic;
using System.Threading.Tasks;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IRecycleBinService
    {
        Task<List<RecycleBinInfo>> GetFilesInRecycleBinAsync(string[] drives);

        Task<bool> DeleteFilesInRecycleBinAsync(string[] drives);
    }

    public class RecycleBinInfo
    {
        public string Drive { get; set; }
        public long NumberOfItems { get; set; }
        public long SizeOfObjects { get; set; }
    }
}
