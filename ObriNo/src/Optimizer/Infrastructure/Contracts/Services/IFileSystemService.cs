using System;
using System.Collections.Generic;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IFileSystemService
    {
        /// <summary>
        /// Deletes a file, resetting its attributes and access rights if needed, or schedules it for deletion at reboot.
        /// </summary>
        bool DeleteFile(string path);

        byte[] GetSha256Hash(string filename);

        /// <summary>
        /// Gets the SHA-256 hash of a file as upper-case hex.
        /// </summary>
        string GetSha256HashAsString(string filename);

        /// <summary>
        /// Walks a folder tree and yields the files the predicate accepts (all files when it is null).
        /// </summary>
        IEnumerable<string> GetFilesRecursive(string path, Func<string, bool> predicate);
    }
}
