using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.UICommon.Unitity.Speed;
using Xunit;

namespace MovieMaker.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EventQueueHandsOnOnlyTheNewestOfABurst()
        {
            var handled = new ConcurrentQueue<object>();
            var queue = new EventQueue((s, a) => handled.Enqueue(a), 100);
            for (int i = 1; i <= 10; i++)
            {
                queue.OnHandler(this, i);
            }
            // Waits for the first handling, then 300 ms more so that a late second call would also
            // show.
            Assert.True(SpinWait.SpinUntil(() => !handled.IsEmpty, 5000));
            Thread.Sleep(300);
            // Only 10, the last of the burst, reaches the handler.
            Assert.Equal(new object[] { 10 }, handled.ToArray());
        }

        [Fact]
        public void EventQueueClearDropsTheWaitingEvent()
        {
            var handled = new ConcurrentQueue<object>();
            var queue = new EventQueue((s, a) => handled.Enqueue(a), 100);
            queue.OnHandler(this, 1);
            queue.Clear();
            // Waits far longer than the queue's delay, so a dropped event would have fired by now.
            Thread.Sleep(2000);
            Assert.Empty(handled);
        }

        [Theory]
        [InlineData("2.5:/media/a.mp4", 2.5)]
        [InlineData("/media/a.mp4", 1.0)]
        [InlineData(@"C:\media\a.mp4", 1.0)]
        public void SpeedIsReadFromTheResourcePrefix(string resource, double speed)
        {
            Assert.Equal(speed, SpeedUtil.GetSpeed(resource));
        }

        [Fact]
        public void MinimumFramesScaleWithSpeedRoundedUp()
        {
            // 3 frames × 1.5 = 4.5, rounded up to 5.
            Assert.Equal(5, SpeedUtil.GetApplySpeedMinFPS(1.5, 3));
        }

        [Fact]
        public void CacheForgetsAPictureWhoseFileIsGone()
        {
            string path = Path.Combine(SplitThumbCacheManager.CacheFolder, "gone.bmp");
            File.WriteAllText(path, "x");
            SplitThumbCacheManager.Add("gone", path);
            Assert.Equal(path, SplitThumbCacheManager.GetCache("gone"));
            File.Delete(path);
            // GetCache checks that the file still exists, not just the entry.
            Assert.Null(SplitThumbCacheManager.GetCache("gone"));
        }
    }
}
