using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Patcher (a static library, no MEF part) over msdelta, which here is the stand-in in libwinnative.
    /// </summary>
    public class PatcherTests
    {
        [Fact]
        public void CreatePatchFromFiles_ThenApplyPatch_GivesTheNewFileBack()
        {
            var folder = Parts.TempFolder();
            var original = Path.Combine(folder, "original.bin");
            var updated = Path.Combine(folder, "updated.bin");
            var patch = Path.Combine(folder, "patch.delta");
            var result = Path.Combine(folder, "result.bin");
            var common = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(original, common.Concat(Encoding.ASCII.GetBytes("old middle")).Concat(common).ToArray());
            var newBytes = common.Concat(Encoding.ASCII.GetBytes("a new, longer middle")).Concat(common).ToArray();
            File.WriteAllBytes(updated, newBytes);

            Patcher.Patcher.CreatePatchFromFiles(original, updated, patch);
            Patcher.Patcher.ApplyPatch(original, patch, result);

            Assert.Equal(newBytes, File.ReadAllBytes(result));
        }

        [Fact]
        public void ApplyPatch_ToAMissingOriginal_ThrowsWithTheWin32Error()
        {
            var folder = Parts.TempFolder();
            var original = Path.Combine(folder, "original.bin");
            var patch = Path.Combine(folder, "patch.delta");
            File.WriteAllText(original, "one");
            File.WriteAllText(Path.Combine(folder, "updated.bin"), "two");
            Patcher.Patcher.CreatePatchFromFiles(original, Path.Combine(folder, "updated.bin"), patch);

            var error = Assert.Throws<Win32Exception>(() =>
                Patcher.Patcher.ApplyPatch(Path.Combine(folder, "missing.bin"), patch, Path.Combine(folder, "result.bin")));

            Assert.Equal(2, error.NativeErrorCode);
        }

        [Fact]
        public void Signature_ByDefault_IsTheCrc32OfTheFile()
        {
            var file = Path.Combine(Parts.TempFolder(), "check.txt");
            File.WriteAllText(file, "123456789");

            Assert.Equal(BitConverter.GetBytes(0xCBF43926u), Patcher.Patcher.Signature(file));
        }
    }
}
