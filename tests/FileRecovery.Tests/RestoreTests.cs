/*
 * Builds a temporary folder whose $RECYCLE.BIN holds two files in separate subfolders. It lists
 * them through Disk as deleted files, pushes each into a FileSavingQueue and checks that each
 * restored copy matches its source byte for byte. The temporary tree is deleted even when the test
 * fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FileRecovery.Classes;
using FileSystems.Disks;
using FileSystems.Interface;
using Xunit;

namespace FileRecovery.Tests
{
    public class RestoreTests
    {
        [Fact]
        public void DeletedFilesPushedIntoTheQueueAreWrittenByteForByte()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var output = Path.Combine(root, "restored");
            // Two subfolders, so the listing has to descend below the recycle folder's top level.
            Directory.CreateDirectory(Path.Combine(root, "$RECYCLE.BIN", "S-1"));
            Directory.CreateDirectory(Path.Combine(root, "$RECYCLE.BIN", "S-2"));
            Directory.CreateDirectory(output);
            try
            {
                var small = new byte[] { 1, 2, 3 };
                // Larger than one block, so the second block is read at the right offset.
                var large = new byte[1024 * 1024 + 100];
                // A fixed seed gives the same content on each run.
                new Random(7).NextBytes(large);
                File.WriteAllBytes(Path.Combine(root, "$RECYCLE.BIN", "S-1", "small.bin"), small);
                File.WriteAllBytes(Path.Combine(root, "$RECYCLE.BIN", "S-2", "large.bin"), large);

                IFileSystemStore disk = new Disk(root);
                var queue = new FileSavingQueue();
                var finished = new SemaphoreSlim(0);
                queue.Finished += () => finished.Release();
                // Ordered by name, large.bin is pushed before small.bin.
                foreach (var file in disk.FS.GetDeletedFiles().OrderBy(f => f.Name))
                {
                    queue.Push(Path.Combine(output, file.Name), file.GetFileSystemNode());
                }

                // Finished comes each time the queue runs empty, so the worker may have drained
                // between the pushes: wait for the one that follows the last file.
                do
                {
                    // Each wait allows 30 seconds; a timeout fails the test instead of hanging it.
                    Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
                }
                while (!Restored(Path.Combine(output, "large.bin"), large) || !Restored(Path.Combine(output, "small.bin"), small));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// False while the file is missing or still held open for writing, so the loop goes on
        /// waiting.
        /// </summary>
        private static bool Restored(string path, byte[] expected)
        {
            try
            {
                return File.ReadAllBytes(path).SequenceEqual(expected);
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
