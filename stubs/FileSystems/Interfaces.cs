// Stand-in for the file-system library that reads a volume's deleted entries off the disk device:
// the members that FileRecovery calls, nothing more.
using System.Collections.Generic;

namespace FileSystems.FileSystem
{
    public enum FileRecoveryStatus
    {
        High,
        Medium,
        Low,
    }
}

namespace FileSystems.Interface
{
    public interface IFileSystemStore
    {
        IFileSystem FS { get; }
    }

    public interface IFileSystem
    {
        IEnumerable<INodeMetadata> GetDeletedFiles();
    }

    public interface INodeMetadata
    {
        string Name { get; }
        FileSystems.FileSystem.FileRecoveryStatus ChanceOfRecovery { get; }
        IFileSystemNode GetFileSystemNode();
    }

    public interface IFileSystemNode
    {
        string Name { get; }
        long StreamLength { get; }
        byte[] GetBytes(long offset, long length);
    }
}
