/*
 * Checks two shared structures under parallel use. The first test queues file system changes from
 * many threads and expects every one of them once, in a single batch. The second test makes
 * several callers ask the object map for one UID at the same moment and expects one shared
 * instance with one key. It also expects different UIDs to give different objects, and a release
 * of empty references to keep the instances that are still held.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BLCommon;
using DM;
using Xunit;

namespace Pop.Tests
{
    public class ConcurrencyTests
    {
        [Fact]
        public void ChangesFromSeveralThreadsComeOutOnceInOneBatch()
        {
            var changes = new FileSystemChanges();
            Parallel.For(0, 200, i => changes.AddFileSystemChange(FileSystemChange.CreateFileSystemChange(
                FileSystemChange.ChangeType.FileCreated, new FilePath("root", "file" + i), new FilePath())));
            // The batch below must still hold exactly 200 entries with a path each, so this null
            // is expected not to be queued.
            changes.AddFileSystemChange(null);

            // A timeout of 0 only polls: the signal must already be set by the adds above.
            Assert.True(changes.ChangeSignal.WaitOne(0));
            var batch = changes.GetQueuedFileSystemChanges();
            Assert.Equal(200, batch.Select(change => change.Path.Relative).Distinct().Count());
            Assert.Equal(200, batch.Count);
            // The first call drains the queue, so a second call right after it gets nothing.
            Assert.Empty(changes.GetQueuedFileSystemChanges());
        }

        [Fact]
        public void ObjectMapGivesOneInstanceAKeyAndKeepsLiveOnesOnRelease()
        {
            var map = new ObjectMap(new InMemoryDatabase());
            var factory = new DataFactory();
            var images = new IImage[8];
            // Each caller sleeps between its first lookup and the write lock, so all of them miss.
            Parallel.For(0, images.Length, new ParallelOptions { MaxDegreeOfParallelism = images.Length },
                i => images[i] = map.___TestOnly_GetTestReference("uid", factory, () => Thread.Sleep(50)));
            Assert.All(images, image => Assert.Same(images[0], image));
            // Eight racing callers must use up only one key, and a fresh map over an empty
            // database is expected to hand out 1 first.
            Assert.Equal(1, images[0].ObjectID);
            Assert.NotSame(images[0], map.GetImageReference("other", factory));
            Assert.NotSame(map.GetPlanReference("uid", factory), map.GetPlanReference("uid2", factory));

            // Once collected, the "gone" image's entry should be dropped by
            // ReleaseEmptyReferences, while the image still held in images[0] keeps its entry.
            long collected_id = MakeUnreferencedImage(map, factory);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            map.ReleaseEmptyReferences();
            Assert.Same(images[0], map.GetImageReference("uid", factory));
            // A new lookup of "gone" must then build a new object with a new key, not reuse the
            // released one.
            Assert.NotEqual(collected_id, map.GetImageReference("gone", factory).ObjectID);
        }

        /// <summary>
        /// NoInlining keeps the image reference inside this call's frame, so nothing in the test
        /// method holds it alive when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static long MakeUnreferencedImage(ObjectMap _map, IDataFactory _factory)
        {
            return _map.GetImageReference("gone", _factory).ObjectID.Value;
        }
    }
}
