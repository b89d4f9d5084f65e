/*
 * Thread-safe queue of file-system changes. Producers enqueue a change and set ChangeSignal; a
 * consumer waits on the signal and drains everything queued in one call. Dispose releases the
 * signal handle.
 */
using System.Collections.Generic;
using System.Threading;

namespace Pop
{
    public class FileSystemChanges : IFileSystemChanges
    {
        private bool disposedValue = false;
        /// <summary>
        /// Auto-reset: one Set wakes one waiter and then resets, so several adds before a wait
        /// produce a single wake-up. The waiter should therefore drain the whole queue each time.
        /// </summary>
        public EventWaitHandle ChangeSignal { get; } = new AutoResetEvent(false);
        private Queue<FileSystemChange> mChangeList = new Queue<FileSystemChange>();
        private object mChangeListLock = new object();
        public FileSystemChanges()
        {
            
        }
        /// <summary>
        /// Null changes are dropped without signalling. The signal is raised after the lock is
        /// released, so the item is already queued when a waiter wakes.
        /// </summary>
        public void AddFileSystemChange(FileSystemChange _fschange)
        {
            if (_fschange != null)
            {
                lock (mChangeListLock)
                {
                    mChangeList.Enqueue(_fschange);
                }
                ChangeSignal.Set();
            }
        }
        /// <summary>
        /// Under the lock, takes a snapshot of all queued changes in order and empties the queue.
        /// </summary>
        public ICollection<FileSystemChange> GetQueuedFileSystemChanges()
        {
            lock (mChangeListLock)
            {
                var ret_value = new List<FileSystemChange>(mChangeList);
                mChangeList.Clear();
                return ret_value;
            }
        }
        /// <summary>
        /// Disposes the wait handle once, and only on explicit disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (ChangeSignal != null)
                    {
                        ChangeSignal.Dispose();
                    }
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
