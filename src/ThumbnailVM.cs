/*
 * Builds the strip of thumbnail images for one clip on a track, keeping each image as an open file
 * stream in an observable list that the view binds to. Images arrive by three routes:
 * LoadSingleData snapshots only the clip's In frame, LoadPicData fetches a batch of positions from
 * a cut-picture service, and LoadData starts a cancellable task. That task works out which part of
 * the clip is visible and fills one image per ImageWidth pixels, taking each from a keyed cache or
 * a media-player snapshot. The list is changed through the View's dispatcher, so View must be set
 * before images load. Streams are disposed before they leave the list.
 */
using MovieMaker.Bll.Services;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Communication.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Themes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.SplitTrimModule
{
    /// <summary>
    /// Pairs a cache key with an open stream; disposing it does nothing when no stream was set.
    /// </summary>
    public class CacheImg : IDisposable
    {
        public string CacheKey { get; set; }
        public FileStream CacheStream { get; set; }
        public void Dispose()
        {
            if (this.CacheStream == null)
            {
                return;
            }
            this.CacheStream.Dispose();
        }
    }
    public class ThumbnailVM : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Guards the step that adds a first image only while the list is empty, which
        /// LoadSingleData and the ffmpeg completion handler both perform.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Held for a whole run of a LoadData task, so a restarted task waits until the previous
        /// run has returned.
        /// </summary>
        private object m_lockobj = new object();
        /// <summary>
        /// Pixel width of one thumbnail; it divides the drawn length into image slots and sets how
        /// many frames each slot advances.
        /// </summary>
        public int ImageWidth { get; } = 60;
        /// <summary>
        /// Width starts at 100 until a frame length is set, and Key is a fresh GUID in 32-digit hex
        /// form, so no two instances share it.
        /// </summary>
        protected ThumbnailVM(ILog in_logger, IPCContainer in_ipcContainer)
        {
            m_logger = in_logger;
            m_ipcContainer = in_ipcContainer;
            Width = 100;
            ImgFiles = new ObservableCollection<Stream>();
            Key = Guid.NewGuid().ToString("n");
        }

        /// <summary>
        /// FrameNo is assigned before OneFrameLen because that setter recomputes Width from both;
        /// the reverse order would give a Width of zero.
        /// </summary>
        public ThumbnailVM(int frameNo, double oneFrameLen, ILog in_logger, IPCContainer in_ipcContainer) : this(in_logger, in_ipcContainer)
        {
            Cts = new CancellationTokenSource();
            FrameNo = frameNo;
            OneFrameLen = oneFrameLen;
        }
        public string Key { get; private set; }
        public AddClipContent ClipContent { get; set; }
        public string InputFile { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int FrameNo { get; set; }

        public int TrackIn { get; set; }

        public int TrackOut { get; set; }

        public double InPosition { get; set; }

        public double OutPosition { get; set; }

        private double _oneFrameLen;
        private double _width;
        private double _blackLength;
        private string _title;
        private string _tokenImg;

        /// <summary>
        /// Empty until ClipContent is set; after that it is the path of the first image that
        /// LoadSingleData or the ffmpeg handler placed in the list. No change notification is
        /// raised for it.
        /// </summary>
        public string TokenImg
        {
            get
            {
                if (this.ClipContent == null)
                {
                    return string.Empty;
                }

                return _tokenImg;
            }
        }
        public ObservableCollection<Stream> ImgFiles { get; set; }
        public UIElement View { get; set; }

        public double Hoffset { get; set; }
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (value != _width)
                {
                    _width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public double OneFrameLen
        {
            get
            {
                return _oneFrameLen;
            }
            set
            {
                // Width is recomputed on every set, even when the length is unchanged, so a
                // changed FrameNo still takes effect; for example 2.5 per frame times 40 frames
                // gives 100.
                this.Width = value * this.FrameNo;
                if (_oneFrameLen == value)
                {
                    return;
                }

                _oneFrameLen = value;
            }
        }
        /// <summary>
        /// Replaced by LoadData on each restart; Dispose cancels whichever source is current.
        /// </summary>
        public CancellationTokenSource Cts = new CancellationTokenSource();

        public double BlackLength
        {
            get
            {
                return _blackLength;
            }
            set
            {
                if (value == _blackLength)
                {
                    return;
                }
                _blackLength = value;
                OnPropertyChanged("BlackLength");
            }
        }
        public double VisibleWidth { get; set; }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (value == _title)
                {
                    return;
                }

                _title = value;
                OnPropertyChanged("Title");
            }
        }
        public Task WorkTask;
        private string m_watchDir;
        private ILog m_logger;
        private IPCContainer m_ipcContainer;

        /// <summary>
        /// Set before the snapshot starts so that overlapping calls skip it, and cleared again when
        /// the media player reports failure.
        /// </summary>
        bool m_isLoadSinglePic = false;
        /// <summary>
        /// Snapshots only the clip's In frame, and only until one snapshot is written; later calls
        /// just update the frame length on the UI thread.
        /// </summary>
        public void LoadSingleData(double oneFrameLen)
        {
            // Runs on the thread pool. The frame length is posted to the UI thread so that the
            // Width change notification is raised there.
            Task.Run(() =>
            {
                this.View.Dispatcher.InvokeAsync(() =>
                {
                    this.OneFrameLen = oneFrameLen;
                });
                if (!m_isLoadSinglePic)
                {
                    m_isLoadSinglePic = true;
                    if (ImgFiles.Count == 0)
                    {
                        // The clip's In value must parse as an integer frame number, otherwise the
                        // exception stays inside the background task.
                        var frameIn = int.Parse(this.ClipContent.In);
                        // The GUID prefix gives every snapshot its own file, so these images are
                        // never reused from disk.
                        string strKey = $"{Guid.NewGuid()}_{frameIn}";
                        var tmpFolder = Path.Combine(PathUtils.CachePath, "SplitThumbCache");
                        if (!Directory.Exists(tmpFolder))
                        {
                            Directory.CreateDirectory(tmpFolder);
                        }
                        var imgPath = Path.Combine(tmpFolder, strKey + ".png");
                        if (!string.IsNullOrEmpty(imgPath))
                        {
                            SnapPicContent content = new SnapPicContent()
                            {
                                FileName = this.ClipContent.RawModel.PreviewPath,
                                OutFile = imgPath,
                                Position = frameIn,
                            };
                            var cmd = m_ipcContainer.BuildCommand(MovieCommand.Snapshot, content, true);
                            // Waits up to 60000 ms for the media player to write the file before
                            // it is opened; if it writes none, a later call tries again.
                            if (!m_ipcContainer.Send(EPort.PART_MEDIAPLAYER, cmd, 60000).ToBoolean())
                            {
                                m_isLoadSinglePic = false;
                                return;
                            }
                            lock (_lock)
                            {
                                // Re-checked under the lock because GetThumbByFfmpeg also adds the
                                // first image when the list is empty; only one stream is kept.
                                if (ImgFiles.Count == 0)
                                {
                                    // The file is opened on the worker thread, and only the list
                                    // change and the token path run on the UI thread.
                                    var fs = File.OpenRead(imgPath);
                                    View.Dispatcher.Invoke(() =>
                                    {
                                        ImgFiles.Add(fs); _tokenImg = Path.Combine(PathUtils.AppPath, imgPath);
                                    });
                                }
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Discards every current image, then asks the cut-picture service for 120 by 90 images at
        /// the given positions. If the service returns nothing the list stays empty; nothing is
        /// done while ClipContent is unset.
        /// </summary>
        public void LoadPicData(int width, int height, List<int> positionNo)
        {
            Task.Run(() =>
            {
                if (this.ClipContent == null)
                {
                    return;
                }
                View.Dispatcher.Invoke(() =>
                {
                    // Because i steps back after each removal, this always takes index 0 and runs
                    // until the list is empty.
                    for (int i = 0; i < ImgFiles.Count; i++)
                    {
                        ImgFiles[i].Dispose();
                        ImgFiles.RemoveAt(i);
                        i--;
                    }
                });

                System.GC.Collect();
                var cutpic = new CutPictureService(m_ipcContainer, EPort.PART_MEDIAPLAYER, m_logger);
                var ret = cutpic.GetPics(this.ClipContent.ID, this.ClipContent.Resource, positionNo, 120, 90);
                if (ret == null || ret.Count == 0)
                {
                    return;
                }
                // Results are sorted by key, so the images appear in key order whatever order the
                // service returned them in.
                List<string> orderData = ret.OrderBy(t => t.Key).Select(n => n.Value).ToList();
                View.Dispatcher.Invoke(() =>
                {
                    orderData.ForEach(a =>
                    {
                        ImgFiles.Add(File.OpenRead(a));
                    });
                });
            });
        }

        /// <summary>
        /// Sets the frame length, and with it Width, on the calling thread, then starts a new
        /// filling task. A task that is still running has its token cancelled, and the replacement
        /// gets a new token source.
        /// </summary>
        public void LoadData(double oneFrameLength)
        {
            this.OneFrameLen = oneFrameLength;
            if (WorkTask == null)
            {
                WorkTask = CreateTask(this.Cts);
                WorkTask.Start();
            }
            else
            {
                if (WorkTask.Status == TaskStatus.Running)
                {
                    // The old task notices this at its next check; until then it holds m_lockobj,
                    // so the new task waits for it.
                    this.Cts.Cancel(true);
                }
                this.Cts = new CancellationTokenSource();
                WorkTask = CreateTask(this.Cts);
                WorkTask?.Start();
            }
        }
        /// <summary>
        /// Builds the task without starting it. The task closes over the token source it was given,
        /// so replacing Cts later does not cancel it. Construction errors are logged and yield
        /// null.
        /// </summary>
        private Task CreateTask(CancellationTokenSource cts)
        {
            try
            {
                return new Task(() =>
                {
                    GC.Collect();
                    if (cts.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (View == null)
                    {
                        return;
                    }
                    lock (m_lockobj)
                    {
                        // Pixels at the left of the clip that get no images, keeping five image
                        // widths before the visible start. Example: Hoffset 1000, InPosition 200
                        // gives 1000 − 200 − 300 = 500. It is 0 when the view starts at or before
                        // the clip.
                        BlackLength = Hoffset <= InPosition ? 0 : Hoffset - InPosition - ImageWidth * 5;
                        if (BlackLength < 0)
                        {
                            BlackLength = 0;
                        }
                        double endPosition = 0;
                        // If the clip ends inside the visible area, images run to the full Width.
                        // Otherwise the part past the right edge is cut off: Width 2000,
                        // OutPosition 3000, Hoffset 1000 and VisibleWidth 800 give 2000 − 1200 =
                        // 800.
                        if (OutPosition <= Hoffset + VisibleWidth)
                        {
                            endPosition = Width;
                        }
                        else
                        {
                            endPosition = Width - (OutPosition - (Hoffset + VisibleWidth));
                        }
                        double len = endPosition - BlackLength;
                        // 正需要显示的图片个数
                        double count = len / ImageWidth;
                        // Rounds the slot count up so a partial slot still gets an image: 300
                        // pixels give 5, and 310 give 6.
                        if ((len % (ImageWidth)) != 0)
                        {
                            count = (int)count + 1;
                        }
                        // First frame to show is the frames covered by the blank part, rounded up,
                        // plus the clip's In frame: 500 pixels at 2.5 per frame gives In + 200.
                        // Each slot then advances ceil(60 / 2.5) = 24 frames.
                        double frameNo = Math.Ceiling(BlackLength / OneFrameLen);
                        frameNo += int.Parse(this.ClipContent.In);
                        double frameCount = Math.Ceiling(ImageWidth / OneFrameLen);
                        View.Dispatcher.Invoke(() =>
                        {
                            // Removes and disposes images beyond the new slot count, since the
                            // strip may have become shorter.
                            for (int k = (int)count; k < ImgFiles.Count; k++)
                            {
                                ImgFiles[k].Dispose();
                                ImgFiles.RemoveAt(k);
                                k--;
                            }
                        });

                        System.GC.Collect();

                        for (int i = 0; i < count; i++)
                        {
                            // Checked before each image. On cancellation every stream is disposed
                            // and the list is emptied, so a cancelled run leaves no images behind.
                            if (cts.Token.IsCancellationRequested)
                            {
                                for (int j = 0; j < ImgFiles.Count; j++)
                                {
                                    ImgFiles[j].Dispose();
                                }

                                View.Dispatcher.Invoke(() =>
                                {
                                    ImgFiles.Clear();
                                    GC.Collect();
                                });
                                return;
                            }

                            // The key is built from the raw model's ID and the frame, so
                            // thumbnails of the same source at the same frame come from one cached
                            // file.
                            string strKey = $"{this.ClipContent.RawModel.ID}_{(int)frameNo}";
                            var imgPath = SplitThumbCacheManager.GetCache(strKey);
                            // On a cache miss the frame is snapshotted to a bmp file in the cache
                            // folder and registered under its key. If no file exists afterwards,
                            // the entry is removed and the whole run stops at that slot.
                            if (string.IsNullOrEmpty(imgPath))
                            {
                                imgPath = $"{SplitThumbCacheManager.CacheFolder}\\{strKey}.bmp";
                                GetThumbByIndex((int)frameNo, this.InputFile, imgPath);
                                SplitThumbCacheManager.Add(strKey, imgPath);
                            }
                            if (!File.Exists(imgPath))
                            {
                                SplitThumbCacheManager.Remove(strKey);
                                return;
                            }
                            View.Dispatcher.Invoke(() =>
                            {
                                var fs = File.OpenRead(imgPath);
                                // An existing slot has its old stream disposed and replaced in
                                // place. A new slot is appended, so slot i always shows the i-th
                                // frame step.
                                if (ImgFiles.Count > i)
                                {
                                    // 先释放这个位置上前面的一帧，再把新的一帧放进去
                                    ImgFiles[i].Dispose();
                                    ImgFiles[i] = fs;
                                }
                                else
                                {
                                    ImgFiles.Add(fs);
                                }
                            });
                            frameNo += frameCount;
                        }

                        System.GC.Collect();
                    }
                }, cts.Token);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.ERROR, ex.Message, ex);
                return null;
            }

        }

        /// <summary>
        /// Formats as hours, minutes, seconds and milliseconds, for example 1 h 2 min 3.045 s gives
        /// 01:02:03.045. Only the Hours component is used, so whole days are not shown.
        /// </summary>
        string ToStringHHMMSSMS(TimeSpan obj)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", obj.Hours, obj.Minutes, obj.Seconds, obj.Milliseconds);
        }

        /// <summary>
        /// Returns true only when outFile is non-empty and the media player reports success within
        /// 60000 ms. An empty path sends nothing.
        /// </summary>
        bool GetThumbByIndex(int index, string inputFile, string outFile)
        {
            bool bret = false;
            if (!string.IsNullOrEmpty(outFile))
            {
                SnapPicContent content = new SnapPicContent()
                {
                    FileName = inputFile,
                    OutFile = outFile,
                    Position = index,
                };
                var cmd = m_ipcContainer.BuildCommand(MovieCommand.Snapshot, content, true);
                bret = m_ipcContainer.Send(EPort.PART_MEDIAPLAYER, cmd, 60000).ToBoolean();
            }
            return bret;
        }
        // 交给ffmpeg来生成图片数据
        void GetThumbByFfmpeg(int index, string inputFile, string outFile)
        {
            // The result comes back through CompletedEvent. The handler logs when no file was
            // written, and keeps the file only if the list is still empty, then as its sole first
            // image.
            FfmpegUtl utl = new FfmpegUtl();
            utl.CompletedEvent += new Action<string>((s =>
            {
                if (!File.Exists(outFile))
                {
                    m_logger.Log(LogType.INFO, "Screenshot file does not exist,FrameNo:" + index, null);
                    return;
                }
                lock (_lock)
                {
                    if (ImgFiles.Count == 0)
                    {
                        var fs = File.OpenRead(outFile);
                        View.Dispatcher.Invoke(() =>
                        {
                            ImgFiles.Add(fs);
                            _tokenImg = Path.Combine(PathUtils.AppPath, outFile);
                        });
                    }
                }
            }));

            // Starts extraction at the given frame with the size text "60*30". The handler is
            // attached first so that it sees completion.
            utl.GetImgsFromVideo(inputFile, outFile, index, "60*30");
        }

        /// <summary>
        /// A running load is cancelled first. Streams are disposed only when View is set; the list
        /// is then cleared on the UI thread.
        /// </summary>
        public void Dispose()
        {
            // The streams are disposed on the calling thread, and only the Clear call runs on the
            // UI thread.
            this.Cts.Cancel();
            if (this.ImgFiles != null)
            {
                if (View != null)
                {
                    for (int i = 0; i < ImgFiles.Count; i++)
                    {
                        ImgFiles[i].Dispose();
                    }

                    View.Dispatcher.Invoke(() =>
                    {
                        ImgFiles.Clear();
                    });
                }
            }

            System.GC.Collect();
        }
    }
}
