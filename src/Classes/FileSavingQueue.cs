/*
 * Copies queued file system nodes to given paths on a background task. Push adds a path and node
 * under a lock and starts Work only when no worker is running. Work drains the queue, and Save
 * copies each node in 1 MiB blocks. Progress is raised per block and Finished each time the queue
 * is empty, both on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FileSystems.Interface;

namespace FileRecovery.Classes
{
    /// <summary>
    /// Writes queued file system nodes one after another on a single background worker.
    /// </summary>
    public class FileSavingQueue
    {
        /// <summary>
        /// 1 MiB: the largest read passed to GetBytes, and so the step between Progress reports.
        /// </summary>
        private const long BlockSize = 1024 * 1024;

        public delegate void ProgressEvent(string status, double progress);
        public event ProgressEvent Progress;
        /// <summary>
        /// Raised once each time the queue runs empty.
        /// </summary>
        public event Action Finished;

        private readonly Queue<KeyValuePair<string, IFileSystemNode>> _queue = new Queue<KeyValuePair<string, IFileSystemNode>>();
        /// <summary>
        /// Set by the Push that starts a worker and cleared by that worker when it finds the queue
        /// empty; read and written only under the lock on _queue.
        /// </summary>
        private bool _working;

        public void Push(string filePath, IFileSystemNode node)
        {
            lock (_queue)
            {
                _queue.Enqueue(new KeyValuePair<string, IFileSystemNode>(filePath, node));
                // The worker clears _working inside the same lock where it finds the queue empty.
                // So an item enqueued here is either picked up by the running worker or starts a
                // new one, and is never left waiting.
                if (_working)
                {
                    return;
                }
                _working = true;
            }
            // Only the Push that set _working to true gets here, so only one worker dequeues at a
            // time.
            Task.Run(() => Work());
        }

        private void Work()
        {
            while (true)
            {
                KeyValuePair<string, IFileSystemNode> item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _working = false;
                        break;
                    }
                    item = _queue.Dequeue();
                }
                try
                {
                    Save(item.Key, item.Value);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // A file that cannot be written is passed over; the rest of the queue goes on.
                }
            }
            // Raised outside the lock and after _working is cleared, so a Push from a handler, or
            // from another thread, may already have started the next worker.
            Finished?.Invoke();
        }

        private void Save(string filePath, IFileSystemNode node)
        {
            using (var output = File.Create(filePath))
            {
                var length = node.StreamLength;
                // A zero-length node skips the loop, leaving an empty file and no Progress call.
                // For 1,048,676 bytes the blocks are 1,048,576 and 100 bytes, reporting about
                // 0.9999 and then 1.
                for (long offset = 0; offset < length; offset += BlockSize)
                {
                    var block = node.GetBytes(offset, Math.Min(BlockSize, length - offset));
                    output.Write(block, 0, block.Length);
                    Progress?.Invoke(filePath, (double)(offset + block.Length) / length);
                }
            }
        }
    }
}
