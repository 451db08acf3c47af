// Stand-in for the file-system library: a volume's deleted files are the files anywhere below the
// folder $RECYCLE.BIN at its root, read through the ordinary file API instead of off the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileSystems.FileSystem;
using FileSystems.Interface;

namespace FileSystems.Disks
{
    /// <summary>
    /// One logical volume, built from its root folder; it is its own file system.
    /// </summary>
    public class Disk : IFileSystemStore, IFileSystem
    {
        private readonly string _root;

        public Disk(string root)
        {
            _root = root;
        }

        public IFileSystem FS => this;

        public override string ToString() => _root;

        public IEnumerable<INodeMetadata> GetDeletedFiles()
        {
            // Windows writes the name as $Recycle.Bin; the match ignores case.
            var recycleBin = new DirectoryInfo(_root).EnumerateDirectories()
                .FirstOrDefault(d => d.Name.Equals("$RECYCLE.BIN", StringComparison.OrdinalIgnoreCase));
            return recycleBin == null ? Enumerable.Empty<INodeMetadata>() : FilesBelow(recycleBin);
        }

        private static IEnumerable<INodeMetadata> FilesBelow(DirectoryInfo folder)
        {
            FileInfo[] files;
            DirectoryInfo[] folders;
            try
            {
                files = folder.GetFiles();
                folders = folder.GetDirectories();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // A folder that cannot be read is passed over.
                yield break;
            }
            foreach (var file in files)
            {
                yield return new DeletedFile(file);
            }
            foreach (var file in folders.SelectMany(FilesBelow))
            {
                yield return file;
            }
        }
    }

    /// <summary>
    /// A deleted file, rated by how long ago it was last written.
    /// </summary>
    public class DeletedFile : INodeMetadata, IFileSystemNode
    {
        private readonly FileInfo _file;

        public DeletedFile(FileInfo file)
        {
            _file = file;
        }

        public string Name => _file.Name;

        public long StreamLength => _file.Length;

        public FileRecoveryStatus ChanceOfRecovery
        {
            get
            {
                var age = DateTime.Now - _file.LastWriteTime;
                return age.TotalDays <= 7 ? FileRecoveryStatus.High
                    : age.TotalDays <= 30 ? FileRecoveryStatus.Medium
                    : FileRecoveryStatus.Low;
            }
        }

        public IFileSystemNode GetFileSystemNode() => this;

        public byte[] GetBytes(long offset, long length)
        {
            using (var stream = _file.OpenRead())
            {
                stream.Seek(offset, SeekOrigin.Begin);
                return new BinaryReader(stream).ReadBytes((int)length);
            }
        }
    }
}
