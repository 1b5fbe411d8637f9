/*
 * Keeps a track's thumbnail view models in a list whose Add, Insert, Remove and RemoveAt each take
 * a private lock, so these four calls cannot interleave across threads. They hide the List methods
 * with new rather than override them, so calls made through a List or IList reference, and the
 * indexer, bypass the lock.
 */
using System.Collections.Generic;

namespace MovieMaker.SplitTrimModule
{
    /// <summary>
    /// 总Model
    /// </summary>
    public class ThumbnailViewModels : List<ThumbnailVM>
    {
        private object _lock = new object();
        public new void Add(ThumbnailVM item)
        {
            lock (_lock)
            {
                base.Add(item);
            }
        }
        public new void Insert(int index, ThumbnailVM item)
        {
            lock (_lock)
            {
                base.Insert(index, item);
            }
        }
        public new void Remove(ThumbnailVM item)
        {
            lock (_lock)
            {
                base.Remove(item);
            }
        }
        public new void RemoveAt(int index)
        {
            lock (_lock)
            {
                base.RemoveAt(index);
            }
        }
        /// <summary>
        /// Writes a blank line, then each item's track and clip In and Out values to the console;
        /// an item with null ClipContent throws.
        /// </summary>
        private void PrintInfo()
        {
            System.Console.WriteLine();
            for (int i = 0; i < this.Count; i++)
            {
                System.Console.WriteLine("trackIn:{0},trackOut:{1},contentIn:{2},contentOut:{3}", this[i].TrackIn, this[i].TrackOut, this[i].ClipContent.In, this[i].ClipContent.Out);
            }
        }
        /// <summary>
        /// Prints the same fields as PrintInfo under shorter labels; it only writes to the console
        /// and changes no data.
        /// </summary>
        public void SynchronousData()
        {
            System.Console.WriteLine();
            for (int i = 0; i < this.Count; i++)
            {
                System.Console.WriteLine("sNo:{0},eNo:{1},in:{2},out:{3}", this[i].TrackIn, this[i].TrackOut, this[i].ClipContent.In, this[i].ClipContent.Out);
            }
        }
    }
}
