using System.IO;

namespace Torritix.Remediation.DBKeyManagement.Tests
{
    /// <summary>
    /// A fresh directory under the temporary path, removed on Dispose.
    /// </summary>
    internal sealed class TempDirectory : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        public TempDirectory()
        {
            Directory.CreateDirectory(Path);
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
