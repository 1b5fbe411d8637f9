/*
 * Runs a modal window where the user either splits one source clip into segments or trims its
 * start and end, previewing through a PlayManager that drives another process with IPC commands on
 * m_ePort. The constructors store the clip's In/Out and the split service. On Loaded, Init clears
 * temp project files, creates the PlayManager and loads the clip onto "Track0". In split mode,
 * slider A and the timeline choose a frame, cut divides a segment and del removes one; in trim
 * mode, slider B, btnStart and btnEnd fix m_trimStartNo and m_trimEndNo. Switching tabs saves the
 * track state of the mode being left to its .xml file and opens the other mode's file, or builds
 * the trim clip afresh. OKHandler checks minimum lengths including transition frames, then writes
 * VideoSliceSource or VideoTrim to the split service; all frame-to-pixel math goes through
 * OneFrameWidth from the zoom slider.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MovieMaker.UICommon.Infrastructure;
using MovieMaker.Models;
using MovieMaker.Common.Utls;
using MovieMaker.Bll.Services;
using MovieMaker.Bll.Interfaces;
using MovieMaker.Themes;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;
using MovieMaker.Models.Interfaces;
using MovieMaker.UICommon.Dialog;
using MovieMaker.Models.Model;
using GalaSoft.MvvmLight.Messaging;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Common.Base;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.UICommon.ViewModels;
using System.Collections.Concurrent;
using MovieMaker.Bll;
using MovieMaker.SplitTrimModule.Properties;
using MovieMaker.Communication.ITF;
using MovieMaker.UICommon.Unitity.Speed;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.SplitTrimModule
{
	/// <summary>
	/// SplitTrimView.xaml 的交互逻辑
	/// </summary>
	public partial class SplitTrimView : MetroWindow, IModalWindow, INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Raised by every bindable setter below; the constructor sets DataContext to this window,
		/// so XAML bindings listen here.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given name; the null check skips the call when no binding
		/// has subscribed yet.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		#region property

		/// <summary>
		/// Stays null unless OKHandler reaches its end, which is the only place that sets it, just
		/// before the window closes.
		/// </summary>
		public bool? Result { get; private set; }

		/// <summary>
		/// Extension of the Split and Trim project files that Init deletes and the tab switch saves
		/// and opens; the ".mmp" files Init also deletes are named separately.
		/// </summary>
		const string projectExtension = ".xml";
		/// <summary>
		/// Both paths stay empty until Init sets them to Split.xml and Trim.xml under
		/// PathUtils.TempFilesCachPath, so SaveProject must not run before Loaded.
		/// </summary>
		string SplitProjectFile = string.Empty;
		string TrimProjectFile = string.Empty;

		/// <summary>
		/// Set by timeBar_MouseMove when a left-button drag over the timeline changed the zoom, so
		/// the following mouse-up is swallowed instead of seeking.
		/// </summary>
		private bool m_isMove = false;
		/// <summary>
		/// Last mouse position over timeBar; each move compares against it to pick the zoom
		/// direction.
		/// </summary>
		private Point m_loc;

		/// <summary>
		/// Lock taken only by SetSplitCutEnable.
		/// </summary>
		object m_lock = new Object();

		/// <summary>
		/// One ThumbnailVM per split segment in track order; entry i must match
		/// splitTrack.Children[i], which AddDefaultClip, AddToTrack and del_MouseClick keep in
		/// step.
		/// </summary>
		public ThumbnailViewModels SplitClips { get; private set; }
		/// <summary>
		/// The single thumbnail model of the trim tab; AddTrimClip replaces it, disposing the old
		/// one, and it stays null until the trim tab is first built.
		/// </summary>
		public ThumbnailVM TrimViewModel { get; private set; }

		/// <summary>
		/// First clip passed to AddDefaultClip; OKHandler uses its TokenImg for any segment whose
		/// own thumbnail file is missing.
		/// </summary>
		private ThumbnailVM m_mainClip = null;
		private string _normalImg;
		public string NormalImg
		{
			get { return _normalImg; }
			set
			{
				if (value != _normalImg)
				{
					_normalImg = value;
					OnPropertyChanged("NormalImg");
				}
			}
		}

		/// <summary>
		/// Source material; when null, CreateTrackAndAddClip and CreateTrackAndMedia reread it from
		/// m_filePath through m_fileOpration.
		/// </summary>
		public MaterialModel RawModel { get; private set; }
		/// <summary>
		/// Created in Init, so it is null until Loaded; that is why many handlers return early on
		/// null.
		/// </summary>
		public IPlay PlayManager { get; private set; }
		private double _trimBBLeft = 0;

		#region visibillity

		/// <summary>
		/// IsSplit and IsTrim together hold the mode: Init and TabControl_SelectionChanged set one
		/// Visible and the other Collapsed, and most handlers branch on them.
		/// </summary>
		private Visibility _isSplit = Visibility.Collapsed;
		public Visibility IsSplit
		{
			get { return _isSplit; }
			set
			{
				if (value != _isSplit)
				{
					_isSplit = value;
					OnPropertyChanged("IsSplit");
				}
			}
		}
		/// <summary>
		/// Set to true in cut_MouseClick before the IPC send; this is the only assignment in the
		/// class.
		/// </summary>
		public bool Splited { get; private set; }
		private Visibility _isTrim = Visibility.Collapsed;
		public Visibility IsTrim
		{
			get { return _isTrim; }
			set
			{
				if (value != _isTrim)
				{
					_isTrim = value;
					OnPropertyChanged("IsTrim");
				}
			}
		}
		#endregion

		#region resize parameters

		/// <summary>
		/// Pixel width of one tick box from ZoomInfo.Item1; sliderZoom_ValueChanged instead stores
		/// the raw slider value here before queueing the zoom.
		/// </summary>
		private int m_oneTickWidth;
		private double _tickFrequency;

		private double _timeLineWidth;

		/// <summary>
		/// Backing field of OneTickFrame, the frame count of one tick box.
		/// </summary>
		private int _oneTickFrame;

		/// <summary>
		/// The raw model's PreviewPath, used to reread the material when RawModel is null.
		/// </summary>
		private string m_filePath;
		/// <summary>
		/// Receives the result in OKHandler; when null, OK only disposes and returns without
		/// closing.
		/// </summary>
		private ISplitTrimable m_splitService;
		/// <summary>
		/// Source In and Out of the whole clip kept as strings because AddClipContent carries
		/// strings; trim output adds frame offsets to m_clipIn.
		/// </summary>
		private string m_clipIn;
		private string m_clipOut;
		/// <summary>
		/// Trim bounds in clip-relative frames, 0 to TotalFrameNo; Init starts them at 0 and
		/// TotalFrameNo, btnStart_Click and btnEnd_Click move them, and OKHandler adds m_clipIn to
		/// get source frames.
		/// </summary>
		private int m_trimEndNo = 0;
		private int m_trimStartNo = 0;

		/// <summary>
		/// Native handle of playPanel as an int; the PlayManager is given it for its video output.
		/// </summary>
		private int m_playHandle;
		/// <summary>
		/// While playing, btnPlay shows m_pauseStyle; after pause or end it shows m_playingStyle.
		/// </summary>
		private Style m_playingStyle;
		private Style m_pauseStyle;
		/// <summary>
		/// The segment view highlighted in split mode; del_MouseClick removes the segment behind
		/// it.
		/// </summary>
		private ThumbnailView _selectedClip;
		/// <summary>
		/// Once btnStart_Click or btnEnd_Click sets its flag, later clicks on that button return at
		/// once and SetTrimStartAndEndEnableState stops changing it; nothing in this class clears
		/// them.
		/// </summary>
		private bool m_btnStartCompleted = false;
		private bool m_btnEndCompleted = false;
		private string _playImg;

		/// <summary>
		/// Slider thumb width in pixels, 10 from the constructor; every slider left subtracts half
		/// of it so the thumb's centre sits on the frame's left edge.
		/// </summary>
		private double _sliderWidth;
		private double _sliderALeft;
		private double _sliderBLeft;
		/// <summary>
		/// Frame positions of segment edges (each TrackIn and TrackOut + 1, plus the last cut
		/// frame); SetSplitCutEnable refuses a cut on any of them once two or more segments exist.
		/// </summary>
		private HashSet<int> m_cutPoint;

		/// <summary>
		/// Pixel widths of the shaded areas before the trim start and after the trim end.
		/// </summary>
		private double _trimStartWidth = 0;
		private double _trimEndWidth = 0;
		/// <summary>
		/// Fill and border brushes for unselected and selected segment thumbnails, made in the
		/// constructor.
		/// </summary>
		private Brush m_selectedBrush;
		private Brush m_defaultBrush;
		private Brush m_defaultBorderBrush;
		private Brush m_selectedBorderBrush;

		#endregion

		public string PlayImg
		{
			get { return _playImg; }
			set
			{
				if (value != _playImg)
				{
					_playImg = value;
					OnPropertyChanged("PlayImg");
				}
			}
		}

		public double SliderWidth
		{
			get { return _sliderWidth; }
			set
			{
				if (value != _sliderWidth)
				{
					_sliderWidth = value;
					OnPropertyChanged("SliderWidth");
				}
			}
		}

		/// <summary>
		/// Left of slider A in pixels: frame f maps to f * OneFrameWidth - SliderWidth / 2, so with
		/// width 5 frame 50 sits at 245.
		/// </summary>
		public double SliderALeft
		{
			get { return _sliderALeft; }
			set
			{
				if (value != _sliderALeft)
				{
					_sliderALeft = value;
					OnPropertyChanged("SliderALeft");
				}
				// Runs even when the value is unchanged, so any assignment refreshes the cut
				// button.
				SetSplitCutEnable();
			}
		}

		/// <summary>
		/// Left of slider B on the trim canvas, using the same frame-to-pixel mapping as slider A.
		/// </summary>
		public double SliderBLeft
		{
			get { return _sliderBLeft; }
			set
			{
				if (value != SliderBLeft)
				{
					_sliderBLeft = value;
					OnPropertyChanged("SliderBLeft");
				}
				// Runs on every assignment, refreshing btnStart and btnEnd; it reads PlayManager,
				// so it needs Init to have run.
				SetTrimStartAndEndEnableState();
			}
		}

		public double TrimStartWidth
		{
			get { return _trimStartWidth; }
			set
			{
				if (value != _trimStartWidth)
				{
					_trimStartWidth = value;
					OnPropertyChanged("TrimStartWidth");
				}
			}
		}

		/// <summary>
		/// Negative widths are stored as 0 once the value differs from the stored one.
		/// </summary>
		public double TrimEndWidth
		{
			get { return _trimEndWidth; }
			set
			{
				if (value != _trimEndWidth)
				{
					if (value < 0)
						value = 0;
					_trimEndWidth = value;
					OnPropertyChanged("TrimEndWidth");
				}
			}
		}

		/// <summary>
		/// A new non-null view gets the selected brushes and every other segment is reset to the
		/// defaults; null leaves the highlight alone but disables del.
		/// </summary>
		public ThumbnailView SelectedClip
		{
			get { return _selectedClip; }
			set
			{
				if (value != null && value != _selectedClip)
				{
					_selectedClip = value;
					_selectedClip.MainBorder.Background = m_selectedBrush;
					_selectedClip.MainBorder.BorderBrush = m_selectedBorderBrush;
					foreach (var item in SplitClips)
					{
						if (item.View != _selectedClip)
						{
							(item.View as ThumbnailView).MainBorder.Background = m_defaultBrush;
							(item.View as ThumbnailView).MainBorder.BorderBrush = m_defaultBorderBrush;
						}
					}
				}
				// del follows the selection whether or not the view changed.
				del.IsEnabled = value != null;
				SetSplitCutEnable();
			}
		}

		/// <summary>
		/// m_isSliderAEnd is true when slider A sits on the right edge after the last frame,
		/// TotalFrameNo + 1; m_isSliderBEnd when slider B is at or past the trim end. The Next
		/// buttons stop while they are set, and redraws place slider A at TotalFrameNo + 1 instead
		/// of the player's frame.
		/// </summary>
		private bool m_isSliderBEnd;
		private bool m_isSliderAEnd;

		/// <summary>
		/// Pixel width of a tick box, set by RenderTimeLineCore; LoadData divides it by
		/// OneTickFrame to get a frame's width.
		/// </summary>
		public double TickFrequency
		{
			get { return _tickFrequency; }
			set
			{
				if (value != _tickFrequency)
				{
					_tickFrequency = value;
					OnPropertyChanged("TickFrequency");
				}
			}
		}

		/// <summary>
		/// Full width of the timeline canvas, set by RenderTimeLineCore.
		/// </summary>
		public double TimeLineWidth
		{
			get { return _timeLineWidth; }
			set
			{
				if (value != _timeLineWidth)
				{
					_timeLineWidth = value;
					OnPropertyChanged("TimeLineWidth");
				}
			}
		}

		/// <summary>
		/// Frame computed by the slider DragDelta handlers; the DragCompleted handlers seek to it.
		/// </summary>
		public int CurrentFrameNo { get; set; }

		public int OneTickFrame
		{
			get { return _oneTickFrame; }
			set
			{
				if (value != _oneTickFrame)
				{
					_oneTickFrame = value;
					OnPropertyChanged("OneTickFrame");
				}
			}
		}

		/// <summary>
		/// Frame count of the loaded clip: TotalFrameNo is treated as the last frame's index, so
		/// frames 0..249 give 250; 0 before the PlayManager exists.
		/// </summary>
		public int TotalFrame
		{
			get
			{
				if (PlayManager == null)
					return 0;
				return PlayManager.TotalFrameNo + 1;
			}
		}

		/// <summary>
		/// Null before the window is loaded or when the slider is outside 5..160; otherwise (pixels
		/// per tick box, frames per tick box).
		/// </summary>
		public Tuple<int, int> ZoomInfo
		{
			get
			{
				if (this.IsLoaded == false)
					return null;
				else
					return GetTimeZoomInfo();
			}
		}

		/// <summary>
		/// Pixel width of one frame, Item1 / Item2; zoom 90 gives (12, 25), so 0.48 px. It is 0
		/// while ZoomInfo is null, which collapses every computed position to the half-width
		/// offset.
		/// </summary>
		public double OneFrameWidth
		{
			get
			{
				var zoomInfo = ZoomInfo;
				if (zoomInfo == null)
					return 0;
				return zoomInfo.Item1 * 1.0 / zoomInfo.Item2;
			}
		}

		/// <summary>
		/// Pixel left of the trim end marker, m_trimEndNo * OneFrameWidth.
		/// </summary>
		public double TrimBBLeft
		{
			get { return _trimBBLeft; }
			set
			{
				if (value != _trimBBLeft)
				{
					_trimBBLeft = value;
					OnPropertyChanged("TrimBBLeft");
				}
			}
		}

		/// <summary>
		/// Frame position the UI uses to place sliders; it can be one past the player's frame to
		/// mark the right edge, such as TotalFrameNo + 1 after dragging slider A past the end.
		/// </summary>
		private int m_currentFrameCount { get; set; }

		private AddClipContent srcClipContent;
		#endregion

		#region construct

		/// <summary>
		/// In and Out both go through int.Parse, so non-numeric values throw here. This
		/// constructor hands in srcClipContent; the other makes one from the raw model.
		/// CreateTrackAndAddClip, AddTrimClip, the transition lookups and IsTrimSuccess all read it.
		/// </summary>
		public SplitTrimView(AddClipContent srcClipContent, ISplitTrimable splitService)
			: this(srcClipContent.RawModel, int.Parse(srcClipContent.In), int.Parse(srcClipContent.Out), splitService)
		{
			// Runs after the chained constructor and replaces the AddClipContent it built, so the
			// caller's ID and MltService are used from here on.
			this.srcClipContent = srcClipContent;
		}

		/// <summary>
		/// The parameterless constructor runs first (InitializeComponent, service lookups,
		/// brushes), then the clip range and service are stored.
		/// </summary>
		public SplitTrimView(MaterialModel rawModel, int inVal, int outVal, ISplitTrimable splitService)
			: this()
		{
			m_clipIn = inVal.ToString();
			m_clipOut = outVal.ToString();
			m_cutPoint = new HashSet<int>();
			RawModel = rawModel;
			m_splitService = splitService;
			m_filePath = rawModel.PreviewPath;
			// Fallback content with PreviewPath as resource and "avformat" as service, giving
			// AddTrimClip and the transition lookups a source when none was passed in.
			srcClipContent = new AddClipContent { Resource = rawModel.PreviewPath, MltService = "avformat", RawModel = rawModel };
		}

		/// <summary>
		/// Services resolved from the application in the parameterless constructor.
		/// </summary>
		ILog m_logger;
		private IProjectManager m_projectManager;
		private IUserOperateData m_userOperateData;
		private IDialogService m_dialogService;
		private IFileOpration m_fileOpration;
		private IPCContainer m_ipcContainer;

		/// <summary>
		/// Every IPC command sent here, and the PlayManager, target this port.
		/// </summary>
		private EPort m_ePort = EPort.MAIN_WINDOW;

		public SplitTrimView()
		{
			InitializeComponent();
			m_logger = Application.Current.GetService<ILog>();
			m_projectManager = Application.Current.GetService<IProjectManager>();
			m_userOperateData = Application.Current.GetService<IUserOperateData>();
			m_dialogService = Application.Current.GetService<IDialogService>();
			m_fileOpration = Application.Current.GetService<IFileOpration>();
			m_ipcContainer = Application.Current.GetService<IPCContainer>();
			// Owned by the main window, so it stays above it.
			this.Owner = Application.Current.MainWindow;
			this.FocusVisualStyle = null;
			// Zoom changes and slider drags go through EventQueue instances built with 20 and 50
			// instead of calling the handlers directly; the DragCompleted handlers Clear their
			// queue before seeking.
			m_trackZoomEventQueue = new EventQueue(ZoomHandler, 20);
			m_sliderADragEventQueue = new EventQueue(SliderADragHandler, 50);
			m_sliderBDragEventQueue = new EventQueue(SliderBDragHandler, 50);
			TrimStartWidth = TrimEndWidth = 0;
			BrushConverter bc = new BrushConverter();
			this.m_defaultBrush = (Brush)bc.ConvertFromString("#707070");
			this.m_selectedBrush = (Brush)bc.ConvertFromString("#729acc");
			this.m_defaultBorderBrush = (Brush)bc.ConvertFromString("#707070");
			this.m_selectedBorderBrush = (Brush)bc.ConvertFromString("#729acc");
			// Work that needs layout waits for Loaded, because ZoomInfo is null until IsLoaded is
			// true.
			this.Loaded += new RoutedEventHandler(SplitTrimView_Loaded);
			this.Closed += new EventHandler(SplitTrimView_Closed);
			// Passes the host's new size to the PlayManager once it exists.
			this.wfHost.SizeChanged += (s, e) =>
			{
				if (this.PlayManager != null)
					PlayManager.ResizeWin((int)this.wfHost.ActualWidth, (int)this.wfHost.ActualHeight);
			};
			m_playingStyle = FindResource("SplitTrimNewStyle.btnStylePlay") as Style;
			m_pauseStyle = FindResource("SplitTrimNewStyle.btnStylePause") as Style;
			// Bindings in XAML resolve against the window's own properties.
			this.DataContext = this;
			SliderWidth = 10;
			// Centres slider A on frame 0's left edge (-5). The setter calls SetSplitCutEnable,
			// which disables cut here because PlayManager is still null.
			SliderALeft = 0 - SliderWidth / 2;
			this.cut.IsEnabled = false;
			this.StateChanged += SplitTrimView_StateChanged;
		}

		/// <summary>
		/// Minimizing sends FullSplitMinOrMaxWindow with this window as payload; btn_Min_Click
		/// sends the same token with null.
		/// </summary>
		private void SplitTrimView_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Minimized)
			{
				Messenger.Default.Send<object>(this, EnumType.MessageTokenType.FullSplitMinOrMaxWindow);
			}
		}

		/// <summary>
		/// Disposes the thumbnail models and stops playback, clears the split track, then tells the
		/// other process the full-split session is idle; a failure there is only logged, so the
		/// host below is still disposed.
		/// </summary>
		void SplitTrimView_Closed(object sender, EventArgs e)
		{
			this.Dispose();
			splitTrack.Children.Clear();

			try
			{
				CommandModel cmm = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_FULLSPLIT_IDLE, null, true);
				m_ipcContainer.Send(m_ePort, cmm, 1000 * 60);
			}
			catch (Exception ex)
			{
				m_logger.Log(LogType.ERROR, ex.Message, ex);
			}


			// The WinForms host holding playPanel is disposed last, after the IPC message.
			this.wfHost.Dispose();
			GC.Collect();
		}

		/// <summary>
		/// Init needs ZoomInfo, which is null until the window is loaded. The first segment starts
		/// selected so Delete is available at once, and its thumbnail, which OK hands back, is
		/// taken at once.
		/// </summary>
		void SplitTrimView_Loaded(object sender, RoutedEventArgs e)
		{
			this.Init();
			// Draws the split time bar for the current zoom and scroll before thumbnails load.
			this.RenderTimeLine(timeBar, this.sc);
			this.LoadDataFactory();
			if (SplitClips.Count != 0)
			{
				this.SelectedClip = SplitClips.FirstOrDefault().View as ThumbnailView;
			}
			// Both timelines share one cursor made from an embedded bitmap resource.
			timeBar.Cursor = BitmapCursor.CreateBmpCursor(new System.Drawing.Bitmap(Properties.Resources.Cursor));
			timeBarTrim.Cursor = timeBar.Cursor;
		}

		#endregion

		#region Initialize

		private void Init()
		{
			// Not null here because Loaded has fired, as long as sliderZoom holds a value inside
			// 5..160.
			var zoomInfo = this.ZoomInfo;
			m_oneTickWidth = zoomInfo.Item1;
			m_playHandle = playPanel.Handle.ToInt32();
			// The window always opens in split mode.
			this.IsTrim = Visibility.Collapsed;
			this.IsSplit = Visibility.Visible;
			this.SplitClips = new ThumbnailViewModels();
			// Failures deleting the .mmp files are only logged.
			try
			{
				string SplitFileName = Path.Combine(PathUtils.TempFilesCachPath, "Split.mmp");
				string TrimFileName = Path.Combine(PathUtils.TempFilesCachPath, "Trim.mmp");

				if (System.IO.File.Exists(SplitFileName))
				{
					System.IO.File.Delete(SplitFileName);
				}
				if (System.IO.File.Exists(TrimFileName))
				{
					System.IO.File.Delete(TrimFileName);
				}
			}
			catch (Exception ex)
			{
				m_logger.Log(LogType.ERROR, "delete full split or full trim fail", ex);
			}

			// Deleting stale Split.xml and Trim.xml matters: TabControl_SelectionChanged builds a
			// fresh trim clip only when Trim.xml is missing.
			SplitProjectFile = Path.Combine(PathUtils.TempFilesCachPath, "Split" + projectExtension);
			TrimProjectFile = Path.Combine(PathUtils.TempFilesCachPath, "Trim" + projectExtension);

			if (System.IO.File.Exists(SplitProjectFile))
			{
				System.IO.File.Delete(SplitProjectFile);
			}

			if (System.IO.File.Exists(TrimProjectFile))
			{
				System.IO.File.Delete(TrimProjectFile);
			}

			// The PlayManager renders into playPanel at the host's current size.
			PlayManager = new PlayManager(m_ePort, this.m_ipcContainer, m_logger, m_playHandle,
				(int)this.wfHost.ActualWidth, (int)this.wfHost.ActualHeight, "atsc_450p_25");

			// Both handlers marshal to the UI thread through the Dispatcher.
			PlayManager.OnPlayProgressChanged += PlayManager_OnPlayProgressChanged;
			PlayManager.OnPlayStatusChanged += PlayManager_OnPlayStatusChanged;
			// Needs PlayManager to exist because it calls RePlay.
			CreateTrackAndAddClip();
			// Clip length is TotalFrameNo / Fps; shownTime keeps only hours, minutes and seconds
			// for the box.
			TimeSpan clipLength = TimeSpan.FromSeconds(PlayManager.TotalFrameNo / RawModel.Fps);
			TimeSpan shownTime = new TimeSpan(clipLength.Hours, clipLength.Minutes, clipLength.Seconds);
			this.endTime.Text = shownTime.ToString();
			// The trim range starts as the whole clip.
			this.m_trimStartNo = 0;
			this.m_trimEndNo = PlayManager.TotalFrameNo;
		}

		/// <summary>
		/// 保存工程文件到指定位置
		/// </summary>
		/// <param name="cppProjectFile"></param>
		private void SaveProject(string cppProjectFile)
		{
			// Sends IPC_CMD_FULLSPLIT_SAVEPROJ with the file name; TabControl_SelectionChanged
			// calls it for the mode being left, before it opens the other mode's file.
			ProjectContent content = new ProjectContent
			{
				FileName = cppProjectFile
			};
			CommandModel cmd = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_FULLSPLIT_SAVEPROJ, content);
			m_ipcContainer.Send(m_ePort, cmd, 1000 * 60).ToBoolean();
		}

		/// <summary>
		/// 加载工程文件
		/// </summary>
		/// <param name="cppProjectFile"></param>
		private void OpenProject(string cppProjectFile)
		{
			// Sends IPC_CMD_FULLSPLIT_OPENPROJ, then replays from frame 0 at the host size so the
			// preview shows the loaded track.
			ProjectContent content = new ProjectContent
			{
				FileName = cppProjectFile
			};
			CommandModel cmd = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_FULLSPLIT_OPENPROJ, content);
			m_ipcContainer.Send(m_ePort, cmd, 1000 * 60).ToBoolean();
			PlayManager.RePlay((int)this.wfHost.ActualWidth, (int)this.wfHost.ActualHeight, 0, false);
		}

		/// <summary>
		/// 加载素材到track
		/// </summary>
		private void CreateTrackAndAddClip()
		{
			// Cleaning the track, adding "Track0" and adding the clip go out as one multi-action
			// command, so the clip is added only after its track exists.
			List<IAction> multActionList = new List<IAction>();
			JsonActionBase acClean = new JsonActionBase(MovieCommand.IPC_CMD_FULLSPLIT_CLEANTRACK);
			multActionList.Add(acClean);
			AddTrackContent contentTrack = new AddTrackContent(TrackType.Video, "Track0", true);
			JsonActionBase actionContentTrack = new JsonActionBase(MovieCommand.IPC_CMD_FULLSPLIT_ADDTRACK, contentTrack);
			multActionList.Add(actionContentTrack);
			// When no model was given, the material is read from m_filePath and the first entry of
			// materialList is used.
			if (this.RawModel == null)
			{
				m_fileOpration.materialList.Clear();
				m_fileOpration.ReadFilesInfo(new List<string> { m_filePath });
				RawModel = m_fileOpration.materialList[0];
			}
			// The whole clip, source In to Out, is added at index 0; service and resource come
			// from srcClipContent.
			AddClipContent contentClip = new AddClipContent
			{
				In = m_clipIn,
				Out = m_clipOut,
				Index = 0,
				MltService = srcClipContent.MltService,
				Resource = srcClipContent.Resource,
				Title = RawModel.DisplayName,
				Type = ClipType.Video.ToString(),
				TrackID = "Track0",
				RawModel = RawModel
			};

			JsonActionBase actionContentClip = new JsonActionBase(MovieCommand.IPC_CMD_ADD_CLIP, contentClip);
			multActionList.Add(actionContentClip);
			CommandModel cmm = m_ipcContainer.BuildMultActionCommand(multActionList);
			m_ipcContainer.Send(m_ePort, cmm, 1000 * 60);

			// Replays from frame 0 so TotalFrameNo reflects the new track before ZoomInfo and
			// thumbnails are computed.
			PlayManager.RePlay((int)this.wfHost.ActualWidth, (int)this.wfHost.ActualHeight, 0, false);
			var zoomInfo = this.ZoomInfo;
			// Frame count of the clip: In 100 and Out 349 give 250 frames, placed on the track at
			// 0..249.
			int inOutDiff = int.Parse(contentClip.Out) - int.Parse(contentClip.In) + 1;
			m_oneTickWidth = zoomInfo.Item1;
			ThumbnailView defaultClip = new ThumbnailView();
			// Clicking a thumbnail selects its segment for deletion.
			defaultClip.MouseLeftButtonDown += (ss, ee) =>
			{
				SelectedClip = defaultClip;
			};
			ThumbnailVM clipVM = new ThumbnailVM(inOutDiff,
				OneFrameWidth, m_logger, m_ipcContainer);

			clipVM.InputFile = contentClip.RawModel.PreviewPath;
			clipVM.TrackIn = 0;
			clipVM.TrackOut = inOutDiff - 1;
			clipVM.View = defaultClip;
			defaultClip.DataContext = clipVM;
			clipVM.ClipContent = contentClip;
			// The first clip added this way also becomes m_mainClip.
			AddDefaultClip(clipVM);
		}

		/// <summary>
		/// Works like CreateTrackAndAddClip but deletes all clips from the existing "Track0" first
		/// and always uses "avformat" with PreviewPath; if the delete fails it shows an error and
		/// closes the window.
		/// </summary>
		private void CreateTrackAndMedia()
		{
			DeleteAllClip da = new DeleteAllClip
			{
				TrackID = "Track0"
			};
			CommandModel cmm = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_DELETE_ALL_CLIP, da);
			if (!m_ipcContainer.Send(m_ePort, cmm, 1000 * 60).ToBoolean())
			{
				m_dialogService.ShowMessageDialog(new DialogOptions
				{
					DialogTitle = "Error",
					Buttons = ButtonType.OK,
					DialogMessage = "Delete split project all slices failed!",
				});
				this.Close();
				return;
			}

			if (this.RawModel == null)
			{
				m_fileOpration.materialList.Clear();
				m_fileOpration.ReadFilesInfo(new List<string> { m_filePath });
				RawModel = m_fileOpration.materialList[0];
			}
			AddClipContent contentClip = new AddClipContent
			{
				In = m_clipIn,
				Out = m_clipOut,
				Index = 0,
				MltService = "avformat",
				Resource = RawModel.PreviewPath,
				Title = RawModel.DisplayName,
				Type = ClipType.Video.ToString(),
				TrackID = "Track0",
				RawModel = RawModel
			};
			cmm = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_ADD_CLIP, contentClip);
			m_ipcContainer.Send(m_ePort, cmm, 1000 * 60);
			PlayManager.RePlay((int)this.wfHost.ActualWidth, (int)this.wfHost.ActualHeight, 0, false);
			var zoomInfo = this.ZoomInfo;
			int inOutDiff = int.Parse(contentClip.Out) - int.Parse(contentClip.In) + 1;
			m_oneTickWidth = zoomInfo.Item1;
			ThumbnailView defaultClip = new ThumbnailView();
			defaultClip.MouseLeftButtonDown += (ss, ee) =>
			{
				SelectedClip = defaultClip;
			};
			ThumbnailVM clipVM = new ThumbnailVM(inOutDiff,
				OneFrameWidth, m_logger, m_ipcContainer);

			clipVM.InputFile = contentClip.RawModel.PreviewPath;
			clipVM.TrackIn = 0;
			clipVM.TrackOut = inOutDiff - 1;
			clipVM.View = defaultClip;
			defaultClip.DataContext = clipVM;
			clipVM.ClipContent = contentClip;
			AddDefaultClip(clipVM);
		}

		/// <summary>
		/// Appends to SplitClips and splitTrack together so their indices match; null is ignored.
		/// </summary>
		private void AddDefaultClip(ThumbnailVM clip)
		{
			if (clip != null)
			{
				if (this.m_mainClip == null)
				{
					this.m_mainClip = clip;
				}

				this.SplitClips.Add(clip);
				splitTrack.Children.Add(clip.View);
			}
		}

		/// <summary>
		/// Sets btnStart and btnEnd from the player's frame, the trim bounds and whether the trim
		/// clip has at least 3 frames; a button is left alone once its completed flag is set.
		/// </summary>
		private void SetTrimStartAndEndEnableState()
		{
			var currFrame = PlayManager.CurrentFrameNo;
			var totalFrame = PlayManager.TotalFrameNo;
			bool clipLongEnough = false;
			if (TrimViewModel != null)
			{
				// Length of the trim clip in source frames: In 100 and Out 102 give 3, which
				// counts as long enough.
				clipLongEnough = int.Parse(this.TrimViewModel.ClipContent.Out) - int.Parse(this.TrimViewModel.ClipContent.In) + 1 >= 3;
			}
			// btnStart is off while slider B is at the end or the player is on the last frame;
			// otherwise it needs at least 2 frames before the trim end, so an end of 100 allows a
			// start up to frame 98.
			if (m_btnStartCompleted == false)
			{
				if (clipLongEnough == true)
				{
					if (m_isSliderBEnd)
					{
						btnStart.IsEnabled = false;
					}
					else if (currFrame == totalFrame)
					{
						if (m_isSliderBEnd)
						{
							btnStart.IsEnabled = false;
						}
						else
						{
							btnStart.IsEnabled = false;
						}
					}
					else
					{
						var newVal = (totalFrame >= m_currentFrameCount - 1 &&
							currFrame >= 0 &&
							(m_trimEndNo - currFrame >= 2));
						if (btnStart.IsEnabled != newVal)
						{
							btnStart.IsEnabled = newVal;
						}
					}
				}
				else
				{
					btnStart.IsEnabled = false;
				}
			}
			// btnEnd on the trim start frame depends on m_isSliderBEnd, and is on at the trim end;
			// elsewhere it needs a frame above 0 and at least 3 frames past the start, so a start
			// of 10 allows an end from frame 13.
			if (m_btnEndCompleted == false)
			{
				if (clipLongEnough == true)
				{
					if (currFrame == m_trimStartNo)
					{
						if (m_isSliderBEnd)
						{
							btnEnd.IsEnabled = true;
						}
						else
						{
							btnEnd.IsEnabled = false;
						}
					}
					else if (currFrame == m_trimEndNo)
					{
						btnEnd.IsEnabled = true;
					}
					else
					{
						var newVal = (totalFrame >= m_currentFrameCount - 1 && currFrame > 0 &&
							(currFrame - m_trimStartNo >= 3));
						if (btnEnd.IsEnabled != newVal)
						{
							btnEnd.IsEnabled = newVal;
						}
					}
				}
				else
				{
					btnEnd.IsEnabled = false;
				}
			}
		}

		#endregion

		#region Play Manager

		/// <summary>
		/// Updates the play button and cut state when playback status changes; the body runs
		/// through Dispatcher.Invoke so control access happens on the window's UI thread.
		/// </summary>
		void PlayManager_OnPlayStatusChanged(object sender, PlayStatus e)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
					// Cut is off during playback and back on after pause or end.
					if (e == PlayStatus.Play)
					{
						btnPlay.Style = this.m_pauseStyle;
						cut.IsEnabled = false;
						SetTrimStartAndEndEnableState();
					}
					else if (e == PlayStatus.Pause)
					{
						btnPlay.Style = this.m_playingStyle;
						cut.IsEnabled = true;
						if (IsTrim == Visibility.Visible)
						{
							SetTrimStartAndEndEnableState();
						}
					}
					else if (e == PlayStatus.End)
					{
						btnPlay.Style = this.m_playingStyle;
						// At the end of playback slider A returns to frame 0; in trim mode slider
						// B returns to the trim start.
						this.SliderALeft = 0 - SliderWidth / 2;
						cut.IsEnabled = true;
						if (IsTrim == Visibility.Visible)
						{
							SetTrimStartAndEndEnableState();
							this.SliderBLeft = m_trimStartNo * OneFrameWidth - SliderWidth / 2;
						}
					}
			}));
		}

		/// <summary>
		/// Moves the active mode's slider to follow playback and scrolls it into view.
		/// </summary>
		void PlayManager_OnPlayProgressChanged(object sender, PlayProgressInfo e)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
					if (PlayManager.Status == PlayStatus.End)
					{
						return;
					}
					// Reports with zero total frames are ignored.
					if (e.TotalFrameNo == 0)
					{
						return;
					}

					if (IsTrim == Visibility.Visible)
					{
						if (sliderB.IsDragging == false && PlayManager.Status == PlayStatus.Play)
						{
							if (PlayManager.Status == PlayStatus.Play)
							{
								// Playback stops at the trim end and rewinds to the trim start, so
								// preview stays inside the trimmed range.
								if (e.CurrentFrameNo >= this.m_trimEndNo)
								{
									PlayManager.Stop();
									PlayManager.Seek(m_trimStartNo);
									this.SliderBLeft = m_trimStartNo * OneFrameWidth - SliderWidth / 2;
								}
								else
								{
									this.SliderBLeft = e.CurrentFrameNo * OneFrameWidth - SliderWidth / 2;
								}
							}

							UpdateScrollViewHoffset(SliderBLeft, trimScViewer);
						}
						return;
					}

					// In split mode, the report for the final frame leaves slider A where it is.
					if (IsSplit == Visibility.Visible && sliderA.IsDragging == false && PlayManager.Status == PlayStatus.Play)
					{
						if (e.CurrentFrameNo != e.TotalFrameNo)
						{
							this.SliderALeft = e.CurrentFrameNo * OneFrameWidth - SliderWidth / 2;
							UpdateScrollViewHoffset(SliderALeft, sc);
						}
						return;
					}
			}));
		}

		/// <summary>
		/// Toggles playback. In trim mode the start point is the trim start, and a frame at or past
		/// the trim end is first sent back to it; Play pauses and snaps the active slider to the
		/// paused frame, Pause resumes from the current frame, and End plays from 0 then seeks to
		/// playStart.
		/// </summary>
		private void CmdPlay(object obj)
		{
			int playStart = 0;
			if (this.IsTrim == Visibility.Visible)
			{
				playStart = m_trimStartNo;
			}
			int curFrameNo = this.PlayManager.CurrentFrameNo;
			if (playStart < curFrameNo)
			{
				if (this.IsTrim == Visibility.Visible && curFrameNo >= m_trimEndNo)
				{
					PlayManager.Seek(m_trimStartNo);
				}
				playStart = this.PlayManager.CurrentFrameNo;
			}
			switch (PlayManager.Status)
			{
				case PlayStatus.Play:
					{
						PlayManager.Pause();
						m_currentFrameCount = PlayManager.CurrentFrameNo;
						if (IsSplit == Visibility.Visible)
						{
							SetSliderALeft(m_currentFrameCount);
						}
						else if (IsTrim == Visibility.Visible)
						{
							SetSliderBLeft(m_currentFrameCount);
						}
					}
					break;

				case PlayStatus.Pause:
					{
						m_currentFrameCount = PlayManager.CurrentFrameNo;
						PlayManager.Play(m_currentFrameCount);
						break;
					}
				case PlayStatus.End:
					{
						PlayManager.Play(0);
						PlayManager.Seek(playStart);
						break;
					}
			}
		}

		#endregion

		#region 计算转场

		/// <summary>
		/// Frames at the clip start taken by the transition whose ClipBID is this clip, read only
		/// from the first operation log: a cross dissolve takes half of Duration × 25 rounded up, a
		/// dip to black all of it; Duration 1.0 gives ceil(12.5) = 13.
		/// </summary>
		private int GetPreTransitionTime()
		{
			int preTransTime = 0;
			var opLog = m_projectManager.CurrentProject._OperationLogs.FirstOrDefault();
			if (opLog != null)
			{
				var tranInfo = opLog._transitions.FirstOrDefault(t => t.ClipBID == this.srcClipContent.ID);
				if (tranInfo != null)
				{
					if (tranInfo.TransitionType == TransitionType.CROSSDISSLOVEL)
					{
						preTransTime = (int)Math.Ceiling(tranInfo.Duration * 25.0 / 2);
					}
					else if (tranInfo.TransitionType == TransitionType.DIPTOBLACK)
					{
						preTransTime = (int)Math.Ceiling(tranInfo.Duration * 25.0);
					}
				}
			}
			return preTransTime;
		}

		/// <summary>
		/// Frames at the clip end taken by the transition whose ClipAID is this clip: a cross
		/// dissolve takes half of Duration × 25 rounded down, BLACKTODIP all of it; Duration 1.0
		/// gives floor(12.5) = 12.
		/// </summary>
		private int GetNextTransitionTime()
		{
			int nextTransTime = 0;
			var opLog = m_projectManager.CurrentProject._OperationLogs.FirstOrDefault();
			if (opLog != null)
			{
				var tranInfo = opLog._transitions.FirstOrDefault(t => t.ClipAID == this.srcClipContent.ID);
				if (tranInfo != null)
				{
					if (tranInfo.TransitionType == TransitionType.CROSSDISSLOVEL)
					{
						nextTransTime = (int)Math.Floor(tranInfo.Duration * 25.0 / 2);
					}
					else if (tranInfo.TransitionType == TransitionType.BLACKTODIP)
					{
						nextTransTime = (int)Math.Floor(tranInfo.Duration * 25.0);
					}
				}
			}
			return nextTransTime;
		}

		/// <summary>
		/// A null or empty list fails, so OK does nothing when no segment had a thumbnail file. A
		/// single segment needs Out - In to reach both transition lengths plus 3; with 13 and 12,
		/// segment 100..127 gives 27 &lt; 28 and fails. With several segments the first needs
		/// preTransTime + 3 frames and each later one 3.
		/// </summary>
		private bool IsSplitSuccess(List<Tuple<int, int, string, string>> splitList)
		{
			if (splitList == null || splitList.Count == 0)
				return false;
			bool result = true;
			int normalClipMinFrames = 3;
			int preTransTime = GetPreTransitionTime();
			int nextTransTime = GetNextTransitionTime();
			if (splitList.Count == 1)
			{
				var clip = splitList[0];
				if (clip.Item2 - clip.Item1 < preTransTime + nextTransTime + normalClipMinFrames)
				{
					result = false;
				}
			}
			else
			{
				for (int i = 0; i < splitList.Count; i++)
				{
					var clip = splitList[i];
					if (i == 0)
					{
						if (clip.Item2 - clip.Item1 + 1 < preTransTime + normalClipMinFrames)
						{
							result = false;
							break;
						}
					}
					else if ((clip.Item2 - clip.Item1) + 1 < normalClipMinFrames)
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The 3-frame minimum is first adjusted by SpeedUtil for the speed of the clip's resource.
		/// With 13 and 12 transition frames and the minimum left at 3, start 0 and end 30 pass
		/// because 30 ≥ 28.
		/// </summary>
		private bool IsTrimSuccess(int newIn, int newOut)
		{
			bool result = true;
			int normalClipMinFrames = 3;
			//速度
			normalClipMinFrames = SpeedUtil.GetApplySpeedMinFPS(SpeedUtil.GetSpeed(this.srcClipContent.Resource), normalClipMinFrames);

			int preTransTime = GetPreTransitionTime();
			int nextTransTime = GetNextTransitionTime();
			if ((newOut - newIn) < preTransTime + nextTransTime + normalClipMinFrames)
			{
				result = false;
			}
			return result;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Stops playback and hands the result to m_splitService. Split mode sends one tuple per
		/// segment (source In, source Out, thumbnail path, input file). Trim mode sends the trim
		/// clip with its new In and Out. A failed check returns with Result unset and the window
		/// still open, its segments as they were.
		/// </summary>
		private void OKHandler(object sender, MouseButtonEventArgs e)
		{
			// Playback is stopped before results are read.
			if (PlayManager.Status != PlayStatus.End)
			{
				PlayManager.Stop();
			}
			if (m_splitService == null)
			{
				this.Dispose();
				return;
			}
			if (IsSplit == Visibility.Visible)
			{
				m_userOperateData.GeneralOperate("full split-split", "Split:" + RawModel.FileName, false);
				List<Tuple<int, int, string, string>> splitRs = new List<Tuple<int, int, string, string>>();
				// One tuple per segment in track order, using source In and Out.
				this.SplitClips.ForEach(a =>
				{
					// A segment whose thumbnail file is missing uses the main clip's thumbnail; if
					// that is missing too the segment is left out of the result.
					string fileToken = a.TokenImg;
					if (File.Exists(fileToken) == false)
					{
						fileToken = m_mainClip?.TokenImg;
					}
					if (File.Exists(fileToken))
					{
						splitRs.Add(Tuple.Create<int, int, string, string>(
						int.Parse(a.ClipContent.In), int.Parse(a.ClipContent.Out), fileToken, a.InputFile));
					}
				});
				if (!IsSplitSuccess(splitRs))
				{
					return;
				}
				m_splitService.VideoSliceSource = splitRs;
			}
			if (IsTrim == Visibility.Visible)
			{
				m_userOperateData.GeneralOperate("full split-trim", "Trim:" + RawModel.FileName, false);
				if (TrimViewModel == null)
				{
					Dispose();
					return;
				}

				// On failure the window stays open with Result unset.
				if (!IsTrimSuccess(m_trimStartNo, m_trimEndNo))
				{
					return;
				}

				// Trim bounds are clip-relative, so m_clipIn is added: m_clipIn 100, start 10 and
				// end 200 give In 110 and Out 300.
				TrimViewModel.ClipContent.In = (int.Parse(m_clipIn) + m_trimStartNo).ToString();
				// Keeps the end within TotalFrame before the new Out is computed.
				if (m_trimEndNo > TotalFrame)
				{
					m_trimEndNo = TotalFrame;
				}

				TrimViewModel.ClipContent.Out = (int.Parse(m_clipIn) + m_trimEndNo).ToString();
				m_splitService.VideoTrim = TrimViewModel.ClipContent;
			}
			this.Result = true;
			Dispose();
			this.Close();
		}

		/// <summary>
		/// Sends FullSplitMinOrMaxWindow with null; any exception from the send is swallowed.
		/// </summary>
		private void btn_Min_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Messenger.Default.Send<object>(null, EnumType.MessageTokenType.FullSplitMinOrMaxWindow);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Passes the host's size to the PlayManager when the window resizes.
		/// </summary>
		private void This_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (PlayManager != null)
			{
				PlayManager.ResizeWin((int)this.wfHost.ActualWidth, (int)this.wfHost.ActualHeight);
			}
		}

		/// <summary>
		/// Redraws the split time bar for the current zoom and scroll, then places slider A at the
		/// frame; TotalFrameNo + 1 puts it on the right edge.
		/// </summary>
		private void UpdateSplitUI(int position)
		{
			if (PlayManager == null)
				return;
			this.RenderTimeLine(timeBar, this.sc);
			SliderALeft = position * OneFrameWidth - SliderWidth / 2;
		}

		/// <summary>
		/// Redraws the trim time bar, places slider B, and resizes both shades. The end shade
		/// covers TotalFrameNo - m_trimEndNo + 1 frames, none when the end is the last frame;
		/// TotalFrameNo 249 and end 200 shade 50 frames.
		/// </summary>
		private void UpdateTrimUI(int position)
		{
			if (PlayManager == null)
				return;
			this.RenderTimeLine(timeBarTrim, this.trimScViewer);
			SliderBLeft = position * OneFrameWidth - SliderWidth / 2;

			TrimStartWidth = m_trimStartNo * OneFrameWidth;
			int endShadeFrames = PlayManager.TotalFrameNo - m_trimEndNo + 1;
			if (PlayManager.TotalFrameNo == m_trimEndNo)
				endShadeFrames = 0;
			TrimEndWidth = endShadeFrames * OneFrameWidth;
			TrimBBLeft = m_trimEndNo * OneFrameWidth;
		}

		private void This_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Ignores zero-length drags. Pending queued seeks are dropped and the player seeks to the
		/// CurrentFrameNo from the last DragDelta, then slider B snaps to the frame the player
		/// reports, with m_currentFrameCount one past it.
		/// </summary>
		private void sliderB_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (e.HorizontalChange == 0)
				return;
			m_isSliderBEnd = false;
			this.m_sliderBDragEventQueue.Clear();
			this.PlayManager.Seek(this.CurrentFrameNo);
			int clipCurrentFrameNo = PlayManager.CurrentFrameNo;
			int totalFrameNo = PlayManager.TotalFrameNo;
			m_currentFrameCount = clipCurrentFrameNo + 1;
			// On the last frame, a drop past the right edge parks slider B at TotalFrameNo + 1 and
			// flags it at the end; otherwise it sits on the last frame.
			if (clipCurrentFrameNo == totalFrameNo)
			{
				var sBLeft = Canvas.GetLeft(sliderB) + e.HorizontalChange;
				var maxLeft = (totalFrameNo + 1) * OneFrameWidth;
				if (sBLeft > maxLeft)
				{
					m_isSliderBEnd = true;
					SliderBLeft = maxLeft - SliderWidth / 2;
				}
				else
				{
					SliderBLeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
				}
				e.Handled = true;
				return;

			}
			else
			{

				// A frame before the trim start snaps slider B to the trim start.
				if (clipCurrentFrameNo < this.m_trimStartNo)
				{
					SliderBLeft = m_trimStartNo * OneFrameWidth - SliderWidth / 2;
					m_currentFrameCount = m_trimStartNo + 1;
					e.Handled = true;
					return;
				}

				// A frame past the trim end flags slider B at the end and leaves it on that frame.
				if (clipCurrentFrameNo > this.m_trimEndNo)
				{
					m_isSliderBEnd = true;
					SliderBLeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
					e.Handled = true;
					m_currentFrameCount = m_trimEndNo + 1;
					return;
				}

				if (clipCurrentFrameNo == totalFrameNo)
				{
					var sBLeft = Canvas.GetLeft(sliderB) + e.HorizontalChange;
					var maxLeft = (totalFrameNo + 1) * OneFrameWidth;
					if (sBLeft > maxLeft)
					{
						m_isSliderBEnd = true;
						SliderBLeft = maxLeft - SliderWidth / 2;
					}
					else
					{
						SliderBLeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
					}
					e.Handled = true;
					return;
				}
				else
				{
					// Landing exactly on the trim end flags slider B at the end.
					if (clipCurrentFrameNo == this.m_trimEndNo)
					{
						m_isSliderBEnd = true;
						SliderBLeft = m_trimEndNo * OneFrameWidth - SliderWidth / 2;
						m_currentFrameCount = m_trimEndNo + 1;
						e.Handled = true;
						return;
					}
				}
			}


			// Any other frame inside the range: slider B snaps to that frame's edge.
			SliderBLeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
		}

		/// <summary>
		/// Turns the proposed left of slider B into a frame, clamps it to the trim range and queues
		/// a seek; every clamped case marks the event handled so the thumb does not move past the
		/// clamp.
		/// </summary>
		private void sliderB_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			var sBLeft = Canvas.GetLeft(sliderB) + e.HorizontalChange;
			int totalFrameNo = PlayManager.TotalFrameNo;
			int clipCurrentFrameNo = PlayManager.CurrentFrameNo;
			var maxLeft = (totalFrameNo + 1) * OneFrameWidth - SliderWidth / 2;
			// Past the right edge of the last frame: if slider B is not yet flagged at the end it
			// goes to the last frame, otherwise to the trim end.
			if (sBLeft >= maxLeft)
			{

				CurrentFrameNo = m_trimEndNo;
				var newLeft = m_trimEndNo * OneFrameWidth - SliderWidth / 2;
				if (m_isSliderBEnd == false)
				{
					CurrentFrameNo = totalFrameNo;
					newLeft = maxLeft;
				}

				this.m_sliderBDragEventQueue.OnHandler(sender, CurrentFrameNo);
				SliderBLeft = newLeft;
				e.Handled = true;
				return;
			}
			// Left of trim start + 1 frame pins slider B to the trim start; with width 5 and start
			// 10, any left under 55 snaps to 45.
			if (sBLeft < 0 - SliderWidth / 2 ||
				sBLeft < (m_trimStartNo + 1) * OneFrameWidth)
			{
				CurrentFrameNo = m_trimStartNo;
				this.m_sliderBDragEventQueue.OnHandler(sender, m_trimStartNo);
				SliderBLeft = m_trimStartNo * OneFrameWidth - SliderWidth / 2;
				e.Handled = true;
				return;
			}
			// Beyond the canvas width slider B is pinned to the trim end and flagged at the end.
			if (sBLeft > (trimCanvas.ActualWidth - SliderWidth / 2))
			{
				CurrentFrameNo = m_trimEndNo;
				this.m_sliderBDragEventQueue.OnHandler(sender, m_trimEndNo);
				if (clipCurrentFrameNo == totalFrameNo)
				{
					var sBLeftChange = Canvas.GetLeft(sliderB) + e.HorizontalChange;
					var maxLeftChange = (totalFrameNo + 1) * OneFrameWidth;
					if (sBLeftChange > maxLeftChange)
					{
						SliderBLeft = maxLeftChange - SliderWidth / 2;
					}
					else
					{
						SliderBLeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
					}
				}
				else
				{
					SliderBLeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
				}
				m_isSliderBEnd = true;
				e.Handled = true;
				return;
			}


			// Past the trim end's edge slider B is pinned there and flagged at the end.
			var maxEnd = m_trimEndNo * OneFrameWidth - SliderWidth / 2;
			if (sBLeft > maxEnd)
			{
				CurrentFrameNo = m_trimEndNo;
				this.m_sliderBDragEventQueue.OnHandler(sender, m_trimEndNo);
				SliderBLeft = m_trimEndNo * OneFrameWidth - SliderWidth / 2;
				m_isSliderBEnd = true;
				e.Handled = true;
				return;
			}
			var realHoffset = sBLeft;
			if (sBLeft < 0)
				sBLeft = 0;
			// The frame is taken from the thumb's centre, truncated: with width 5, left 245 gives
			// (245 + 5) / 5 = 50.
			CurrentFrameNo = (int)((realHoffset + SliderWidth / 2) / OneFrameWidth);
			if (CurrentFrameNo < m_trimStartNo || CurrentFrameNo > m_trimEndNo)
			{
				SliderBLeft = (m_trimEndNo + 1) * OneFrameWidth - SliderWidth / 2;
				CurrentFrameNo = m_trimEndNo;
				m_isSliderBEnd = true;
				e.Handled = true;
				return;
			}
			// Inside the range the thumb follows the pointer exactly and the seek is queued.
			SliderBLeft = realHoffset;
			this.m_sliderBDragEventQueue.OnHandler(sender, CurrentFrameNo);
		}

		/// <summary>
		/// Ignores zero-length drags. Pending seeks are dropped and the player seeks to the frame
		/// from the last DragDelta, then slider A snaps to the frame the player reports.
		/// </summary>
		private void sliderA_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (e.HorizontalChange == 0)
				return;
			//拖动存在问题，end滑块 容易出现delta 和completed结束的位置不一致。 故除了completed 增加delta ，delta中进行seek功能。
			m_isSliderAEnd = false;
			this.m_sliderADragEventQueue.Clear();
			this.PlayManager.Seek(this.CurrentFrameNo, MovieCommand.IPC_CMD_SEEK);
			int clipCurrentFrameNo = PlayManager.CurrentFrameNo;
			int totalFrameNo = PlayManager.TotalFrameNo;
			m_currentFrameCount = clipCurrentFrameNo;//总共播放的帧数
			// The cut state is refreshed before slider A moves; the SliderALeft setter refreshes
			// it again.
			SetSplitCutEnable();
			// On the last frame, a drop at or past the right edge parks slider A at TotalFrameNo +
			// 1 and flags it at the end.
			if (clipCurrentFrameNo == totalFrameNo)
			{
				var sALeft = Canvas.GetLeft(sliderA) + e.HorizontalChange;
				var maxLeft = (PlayManager.TotalFrameNo + 1) * OneFrameWidth;
				if (sALeft >= maxLeft)
				{
					SliderALeft = maxLeft - SliderWidth / 2;
					PlayManager.Seek(clipCurrentFrameNo, MovieCommand.IPC_CMD_SEEK);
					m_isSliderAEnd = true;
					m_currentFrameCount = PlayManager.TotalFrameNo + 1;
				}
				else
				{
					SliderALeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
				}
			}
			else
			{
				SliderALeft = clipCurrentFrameNo * OneFrameWidth - SliderWidth / 2;
			}
		}

		/// <summary>
		/// Turns the proposed left of slider A into a frame and queues a seek; the left edge pins
		/// to frame 0 and anything past the last frame pins to the right edge at TotalFrameNo + 1.
		/// </summary>
		private void sliderA_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			int clipTotalFrameNo = PlayManager.TotalFrameNo;
			var sALeft = Canvas.GetLeft(sliderA) + e.HorizontalChange;
			if (sALeft < 0 - SliderWidth / 2)
			{
				this.m_sliderADragEventQueue.OnHandler(this, 0);
				SliderALeft = 0 - SliderWidth / 2;
				m_currentFrameCount = 0;
				CurrentFrameNo = 0;
				e.Handled = true;
				return;
			}

			if (sALeft > splitCanvas.ActualWidth - SliderWidth / 2)
			{
				this.m_sliderADragEventQueue.OnHandler(this, clipTotalFrameNo);
				SliderALeft = (clipTotalFrameNo + 1) * OneFrameWidth - SliderWidth / 2;
				m_currentFrameCount = clipTotalFrameNo;
				CurrentFrameNo = m_currentFrameCount;
				e.Handled = true;
				return;
			}

			var maxLeft = (clipTotalFrameNo + 1) * OneFrameWidth - SliderWidth / 2;
			if (sALeft > maxLeft)
			{
				this.m_sliderADragEventQueue.OnHandler(this, clipTotalFrameNo);
				m_currentFrameCount = clipTotalFrameNo + 1;
				CurrentFrameNo = clipTotalFrameNo;
				SliderALeft = m_currentFrameCount * OneFrameWidth - SliderWidth / 2;
				e.Handled = true;
				return;
			}
			// The frame comes from the thumb's centre, truncated: with width 5, left 245 gives
			// frame 50.
			CurrentFrameNo = (int)((sALeft + SliderWidth / 2) / OneFrameWidth);
			m_currentFrameCount = CurrentFrameNo;
			SliderALeft = sALeft;

			this.m_sliderADragEventQueue.OnHandler(this, CurrentFrameNo);
		}
		#endregion

        #region Trim View

        /// <summary>
        /// Drags the window while the left button is held over the header; exceptions from DragMove
        /// are ignored.
        /// </summary>
        private void headerRow_MouseMove(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switches between split (index 0) and trim (index 1): stops playback, saves the track
        /// state of the mode being left, then opens the other mode's project file or, for a first
        /// trim, builds the trim clip from the whole source.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is TabControl tabControl))
                return;

            // Before Loaded there is no player or project file to switch.
            if (PlayManager == null)
                return;

            // 播放过程中切换
            m_isSliderBEnd = false;
            m_isSliderAEnd = false;
            if (PlayManager.Status != PlayStatus.End)
            {
                PlayManager.Stop();
                SliderALeft = 0 - SliderWidth / 2;
            }
            // The frame position restarts at 0 for the mode being entered.
            m_currentFrameCount = 0;
            string projectFileName = String.Empty;
            if (tabControl.SelectedIndex == 0)
            {
                IsSplit = Visibility.Visible;
                IsTrim = Visibility.Collapsed;
                projectFileName = "Split";
                // The track held the trim state, so it goes to the trim file before Split.xml is
                // opened.
                SaveProject(TrimProjectFile);
            }
            if (tabControl.SelectedIndex == 1)
            {
                //Trim
                IsSplit = Visibility.Collapsed;
                IsTrim = Visibility.Visible;
                projectFileName = "Trim";

                // The track held the split segments, so they go to the split file before the trim
                // state is loaded.
                SaveProject(SplitProjectFile);

                bool isTrimFileExist = File.Exists(Path.Combine(PathUtils.TempFilesCachPath, projectFileName + projectExtension));
                // Without a saved trim file the track is emptied and the whole clip is added as
                // the trim clip; the method returns here, skipping OpenProject.
                if (isTrimFileExist == false)
                {
                    DeleteAllClip da = new DeleteAllClip
                    {
                        TrackID = "Track0"
                    };
                    CommandModel cmm = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_DELETE_ALL_CLIP, da);
                    m_ipcContainer.Send(m_ePort, cmm, 1000 * 60);
                    AddTrimClip();
                    if (PlayManager.Status != PlayStatus.End)
                    {
                        PlayManager.Stop();
                        SliderALeft = 0 - SliderWidth / 2;
                    }
                    SetTrimStartAndEndEnableState();
                    return;
                }
            }
            var filePath = Path.Combine(PathUtils.TempFilesCachPath, projectFileName + projectExtension);
            this.OpenProject(filePath);
           
            if (PlayManager.Status != PlayStatus.End)
            {
                PlayManager.Stop();
            }
            if (this.IsTrim == Visibility.Visible)
            {
                // The frame count spans the trim range: start 10 and end 200 give 191; the player
                // then seeks to the trim start.
                m_currentFrameCount = m_trimEndNo - m_trimStartNo + 1;
                PlayManager.Seek(m_trimStartNo);
                UpdateTrimUI(m_trimStartNo);
                this.LoadDataFactory();
            }
            else if (IsSplit == Visibility.Visible)
            {
                UpdateSplitUI(0);
                LoadDataFactory();
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.endTime.Focus();
                }));
            }
        }

        /// <summary>
        /// Rebuilds the trim tab from the whole clip: clears the trim track, disposes the old
        /// TrimViewModel, makes a selected-looking thumbnail and sends IPC_CMD_ADD_CLIP; any
        /// exception shows a load-failure dialog.
        /// </summary>
        private void AddTrimClip()
        {
            try
            {
                String filePath = srcClipContent.Resource;
                AddClipContent contentClip = new AddClipContent
                {
                    In = m_clipIn,
                    Out = m_clipOut,
                    Index = 0,
                    MltService = srcClipContent.MltService,
                    Resource = filePath,
                    Title = RawModel.EffectName,
                    Type = ClipType.Video.ToString(),
                    TrackID = "Track0",
                    RawModel = RawModel
                };

                // Clip length from m_clipIn and m_clipOut, placed on the track at 0..length - 1.
                int inOutDiff = int.Parse(m_clipOut) - int.Parse(m_clipIn) + 1;
                this.trimTrack.Children.Clear();
                if (TrimViewModel != null)
                {
                    TrimViewModel.Dispose();
                }

                ThumbnailView view = new ThumbnailView();
                view.MainBorder.Background = this.m_selectedBrush;
                view.MainBorder.BorderBrush = this.m_selectedBorderBrush;
                TrimViewModel = new ThumbnailVM(inOutDiff,
                    OneFrameWidth, m_logger, m_ipcContainer);
                TrimViewModel.InputFile = filePath;
                TrimViewModel.TrackIn = 0;
                TrimViewModel.TrackOut = inOutDiff - 1;
                TrimViewModel.ClipContent = contentClip;
                TrimViewModel.View = view;
                view.DataContext = TrimViewModel;
                this.trimTrack.Children.Add(view);

                CommandModel cmm = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_ADD_CLIP, contentClip);
                m_ipcContainer.Send(m_ePort, cmm, 1000 * 60);

                // Shades and slider B are laid out for the current trim bounds before thumbnails
                // load.
                UpdateTrimUI(m_trimStartNo);
                LoadDataFactory();
            }
            catch (Exception)
            {
                m_dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = "Error",
                    Buttons = ButtonType.OK,
                    DialogMessage = "Failed to load the material.",
                });
            }
        }
        #endregion

        #region OP Buttons

        /// <summary>
        /// Writes each segment's track range to the console.
        /// </summary>
        private void TestPrintInfo()
        {
            if (this.SplitClips == null)
                return;
            this.SplitClips.ForEach(a =>
            {
                Console.WriteLine();
                Console.WriteLine("StartNo:{0},EndNo:{1}", a.TrackIn, a.TrackOut);
            });
        }

        /// <summary>
        /// Cuts the segment under the player's frame so a new segment starts at that frame. Nothing
        /// happens during playback, on frame 0, or when currentFrame - 1 is not inside a segment
        /// before its TrackOut.
        /// </summary>
        private void cut_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PlayManager.Status == PlayStatus.Play)
            {
                return;
            }

            int currentFrame = PlayManager.CurrentFrameNo;

            int clipsCuttingPos = currentFrame - 1;
            if (clipsCuttingPos < 0)
            {
                return;
            }

            if (this.SplitClips.Count == 0)
            {
                m_dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = "Error",
                    Buttons = ButtonType.OK,
                    DialogMessage = "Failed to load the material.",
                });
                return;
            }
            // The frame before the cut must be inside the segment and before its last frame, so
            // the second part is never empty.
            var currentClip = this.SplitClips.FirstOrDefault(a => { return clipsCuttingPos >= a.TrackIn && clipsCuttingPos < a.TrackOut; });
            if (currentClip == null)
                return;
            (sender as Button).IsEnabled = false;
            Button clickedButton = sender as Button;

            //被剪切的素材所在的轨道trackIndex，相应clip 所在VerticalTrack的位置 
            int cutIndex = SplitClips.IndexOf(currentClip);
            int firstClipFrames = currentFrame - currentClip.TrackIn;
            int firstClipTrackOut = currentClip.TrackOut;
            currentClip.TrackOut = currentFrame - 1; //修改第一段轨道out
            var oldOutFrame = currentClip.ClipContent.Out;

            // Example: a clip on track 0..249 with source In 100, Out 349, cut at frame 60.
            // firstClipFrames = 60, TrackOut becomes 59 and firstClipOut = 60 + 100 - 1 = 159.
            // The first part keeps source 100..159, and the second gets 160..349 on track 60..249.
            int firstClipOut = firstClipFrames + int.Parse(currentClip.ClipContent.In) - 1;
            currentClip.ClipContent.Out = firstClipOut.ToString();

            //Set the content of the command passed to the core
            AlertClip alertClip = new AlertClip
            {
                ID = currentClip.ClipContent.ID,
                Index = cutIndex,
                IndexOld = cutIndex,
                In = currentClip.ClipContent.In,
                Out = currentClip.ClipContent.Out,
                MltService = currentClip.ClipContent.MltService,
                Resource = currentClip.ClipContent.Resource,
                Title = currentClip.ClipContent.Title,
                TrackID = currentClip.ClipContent.TrackID,
                Type = currentClip.ClipContent.Type,
            };

            //修改 currentclip的frameno
            currentClip.FrameNo = firstClipFrames;
            // The first part's width shrinks to its new frame count.
            currentClip.Width = currentClip.FrameNo * OneFrameWidth;
            //修改第二段真实轨道的content的长度
            AddClipContent addClipContent = new AddClipContent
            {
                In = ((firstClipOut + 1).ToString()),
                Out = oldOutFrame,
                Index = cutIndex + 1,
                MltService = currentClip.ClipContent.MltService,
                Resource = currentClip.ClipContent.Resource,
                Title = currentClip.ClipContent.Title,
                Type = currentClip.ClipContent.Type,
                TrackID = currentClip.ClipContent.TrackID,
                RawModel = RawModel
            };
            var zoomInfo = this.ZoomInfo;
            int inOutDiff = int.Parse(addClipContent.Out) - int.Parse(addClipContent.In) + 1;
            m_oneTickWidth = zoomInfo.Item1;
            ThumbnailView view = new ThumbnailView();
            view.MouseLeftButtonDown += (ss, ee) =>
            {
                SelectedClip = view;
            };
            ThumbnailVM clipVM = new ThumbnailVM(inOutDiff,
                OneFrameWidth, m_logger, m_ipcContainer);

            clipVM.InputFile = addClipContent.RawModel.PreviewPath;
            // The second part runs on the track from the cut frame to the old segment's TrackOut.
            clipVM.TrackIn = currentFrame;
            clipVM.TrackOut = firstClipTrackOut;
            clipVM.View = view;
            view.DataContext = clipVM;
            clipVM.ClipContent = addClipContent;
            this.Splited = true;
            List<IAction> multActionList = new List<IAction>();
            // Shortening the first clip and adding the second go out as one multi-action command.
            // The new clip joins the track list only if Send reports success; otherwise the first
            // clip gets its old end back, so no frames drop out of the segments.
            JsonActionBase actionContentV = new JsonActionBase(MovieCommand.IPC_CMD_FULLSPLIT_ALERT_CLIP, alertClip);
            JsonActionBase actionContentClip = new JsonActionBase(MovieCommand.IPC_CMD_ADD_CLIP, addClipContent);
            multActionList.Add(actionContentV);
            multActionList.Add(actionContentClip);
            CommandModel cmm = m_ipcContainer.BuildMultActionCommand(multActionList);
            if (m_ipcContainer.Send(m_ePort, cmm, 1000 * 60).ToBoolean())
            {
                AddToTrack(clipVM, cutIndex + 1);
            }
            else
            {
                currentClip.TrackOut = firstClipTrackOut;
                currentClip.ClipContent.Out = oldOutFrame;
                currentClip.FrameNo = firstClipTrackOut - currentClip.TrackIn + 1;
                currentClip.Width = currentClip.FrameNo * OneFrameWidth;
                return;
            }

            // Cut points are rebuilt from all segment edges plus the cut frame, so cut stays off
            // on a frame already used.
            this.SplitClips.ForEach(a =>
            {
                m_cutPoint.Add(a.TrackIn);
                m_cutPoint.Add(a.TrackOut + 1);
            });
            m_cutPoint.Add(PlayManager.CurrentFrameNo);
            clickedButton.IsEnabled = false;
        }

        /// <summary>
        /// Inserts at the same index in SplitClips and splitTrack and reloads thumbnails; null is
        /// ignored.
        /// </summary>
        private void AddToTrack(ThumbnailVM clip, int index)
        {
            if (clip != null)
            {
                this.SplitClips.Insert(index, clip);
                this.splitTrack.Children.Insert(index, clip.View);
                LoadDataFactory();
            }
        }

        /// <summary>
        /// Removes the selected segment. An unknown selection just clears the selection; otherwise
        /// later segments shift left by the deleted frame count, the other process is told to
        /// delete the clip, and the player returns to frame 0.
        /// </summary>
        private void del_MouseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PlayManager.Status == PlayStatus.Play)
            {
                PlayManager.Pause();
            }

            int index = this.SplitClips.IndexOf(SelectedClip.DataContext as ThumbnailVM);
            if (index == -1)
            {
                SelectedClip = null;
                return;
            }
            (sender as Button).IsEnabled = false;
            ThumbnailVM deletedClip = this.SplitClips[index];
            // With segments 0..59, 60..149 and 150..249, deleting the middle one (90 source
            // frames) moves the last to 60..159.
            int deletedFrames = int.Parse(deletedClip.ClipContent.Out) - int.Parse(deletedClip.ClipContent.In) + 1;
            for (int i = index + 1; i < this.SplitClips.Count; i++)
            {
                var clipVM = this.SplitClips[i];
                clipVM.TrackIn -= deletedFrames;
                clipVM.TrackOut -= deletedFrames;
            }

            this.SplitClips[index].Dispose();
            this.SplitClips.RemoveAt(index);
            this.splitTrack.Children.RemoveAt(index);
            // SelectedClip still points to the removed view, so its DataContext supplies the
            // deleted clip's ID and track.
            var content = (SelectedClip.DataContext as ThumbnailVM).ClipContent;
            DeleteClipContent deleteClipContent = new DeleteClipContent
            {
                ClipID = content.ID,
                Index = index,
                TrackID = content.TrackID
            };

            CommandModel cmm = m_ipcContainer.BuildCommand(MovieCommand.IPC_CMD_DELETE_CLIP, deleteClipContent);
            m_ipcContainer.Send(m_ePort, cmm, 1000 * 60);
            PlayManager.Seek(0);
            UpdateSplitUI(PlayManager.CurrentFrameNo);
            LoadDataFactory();
            SelectedClip = null;
            // Cut points are rebuilt from the remaining segments.
            m_cutPoint.Clear();
            this.SplitClips.ForEach(a =>
            {
                m_cutPoint.Add(a.TrackIn);
                m_cutPoint.Add(a.TrackOut + 1);
            });
            GC.Collect();
        }

        /// <summary>
        /// The button is disabled while CmdPlay runs.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (PlayManager == null)
                return;
            btnPlay.IsEnabled = false;
            CmdPlay(null);
            btnPlay.IsEnabled = true;
        }

        /// <summary>
        /// Steps one frame back. In split mode, when slider A sits on the right edge (TotalFrameNo
        /// + 1) no Back is sent, so the first press only moves it onto the last frame; in trim mode
        /// nothing happens at or before the trim start.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (PlayManager == null)
                return;
            btnBack.IsEnabled = false;
            if (PlayManager.Status == PlayStatus.Play)
            {
                PlayManager.Pause();
            }
            if (IsSplit == Visibility.Visible)
            {
                int totalFrame = PlayManager.TotalFrameNo;
                if (m_currentFrameCount != totalFrame + 1)
                {
                    PlayManager.Back();
                }

                m_currentFrameCount = PlayManager.CurrentFrameNo;
                SetSliderALeft(m_currentFrameCount);
                btnBack.IsEnabled = true;
            }
            else if (IsTrim == Visibility.Visible)
            {
                if (PlayManager.CurrentFrameNo <= m_trimStartNo)
                {
                    btnBack.IsEnabled = true;
                    return;
                }
                int totalFrame = PlayManager.TotalFrameNo;
                if (m_currentFrameCount != totalFrame + 1)
                {
                    PlayManager.Back();
                }

                m_currentFrameCount = PlayManager.CurrentFrameNo;
                SetSliderBLeft(m_currentFrameCount);
                btnBack.IsEnabled = true;
            }
        }

        /// <summary>
        /// Steps one frame forward. Split mode stops while slider A is flagged at the end; trim
        /// mode stops while slider B is at the end (unless the player is on the trim start), and on
        /// the last frame moves slider B to the right edge.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (PlayManager == null)
                return;
            btnNext.IsEnabled = false;
            if (PlayManager.Status == PlayStatus.Play)
            {
                PlayManager.Pause();
            }
            //next
            if (IsSplit == Visibility.Visible)
            {
                if (m_isSliderAEnd)
                {
                    e.Handled = true;
                    btnNext.IsEnabled = true;
                    return;
                }
                else
                {
                    m_currentFrameCount = PlayManager.CurrentFrameNo;
                    m_currentFrameCount++;
                    PlayManager.Next();
                }
                // If the player reports frame 0 after Next, the position is reset to match.
                if (PlayManager.CurrentFrameNo == 0)
                    m_currentFrameCount = 0;
                SetSliderALeft(m_currentFrameCount);
                btnNext.IsEnabled = true;
            }
            else if (IsTrim == Visibility.Visible)
            {
                int currentFrame = PlayManager.CurrentFrameNo;
                if (m_isSliderBEnd && m_trimStartNo != currentFrame)
                {
                    e.Handled = true;
                    btnNext.IsEnabled = true;
                    return;
                }
                if (PlayManager.CurrentFrameNo == PlayManager.TotalFrameNo)
                {
                    e.Handled = true;
                    btnNext.IsEnabled = true;
                    SetSliderBLeft(PlayManager.TotalFrameNo+1);
                    return;
                }
                m_currentFrameCount = PlayManager.CurrentFrameNo;
                m_currentFrameCount++;
                PlayManager.Next();
                if (PlayManager.CurrentFrameNo == 0)
                    m_currentFrameCount = m_trimStartNo;
                SetSliderBLeft(m_currentFrameCount);
                btnNext.IsEnabled = true;
            }
        }

        /// <summary>
        /// Flags slider B at the end when the frame is at or past the trim end. When the trim end
        /// is the last frame and the frame equals it, the flag is cleared again unless
        /// OneFrameWidth is 0, so only TotalFrameNo + 1 counts as the end there.
        /// </summary>
        private void SetSliderBLeft(int frameNo)
        {
            if (frameNo > m_trimEndNo)
            {
                m_isSliderBEnd = true;
            }
            else if (frameNo == m_trimEndNo)
            {
                m_isSliderBEnd = true;
                if (m_trimEndNo == PlayManager.TotalFrameNo)
                {
                    if (frameNo * OneFrameWidth != (m_trimEndNo + 1) * OneFrameWidth)
                    {
                        m_isSliderBEnd = false;
                    }
                }
            }
            else
            {
                m_isSliderBEnd = false;
            }
            SliderBLeft = frameNo * OneFrameWidth - SliderWidth / 2;
        }

        /// <summary>
        /// Flags slider A at the end only when the frame maps to TotalFrameNo + 1's position, then
        /// places slider A.
        /// </summary>
        private void SetSliderALeft(int frameNo)
        {
            if (frameNo * OneFrameWidth == (PlayManager.TotalFrameNo + 1) * OneFrameWidth)
            {
                this.m_isSliderAEnd = true;
            }
            else
            {
                m_isSliderAEnd = false;
            }
            SliderALeft = frameNo * OneFrameWidth - SliderWidth / 2;
        }

        /// <summary>
        /// Makes the player's frame the trim end and locks btnEnd. An end one before the start is
        /// refused with the tip and reset to TotalFrameNo; otherwise the end shade is sized, for
        /// example 50 frames for end 200 and TotalFrameNo 249.
        /// </summary>
        private void btnEnd_Click(object sender, RoutedEventArgs e)
        {
            if (m_btnEndCompleted)
                return;
            btnEnd.IsEnabled = false;
            m_trimEndNo = PlayManager.CurrentFrameNo;
            if (m_trimEndNo - m_trimStartNo + 1 == 0)
            {
                m_dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = "Tip",
                    Buttons = ButtonType.OK,
                    DialogMessage = "Minimum duration of clip is 3 frames."
                });
                m_trimEndNo = PlayManager.TotalFrameNo;
                btnEnd.IsEnabled = true;
                return;
            }

            int endShadeFrames = PlayManager.TotalFrameNo - m_trimEndNo + 1;
            // No end shade when the frame position is one past the last frame.
            if (PlayManager.TotalFrameNo == m_currentFrameCount - 1)
                endShadeFrames = 0;
            TrimEndWidth = endShadeFrames * OneFrameWidth;
            TrimBBLeft = m_trimEndNo * OneFrameWidth;
            m_isSliderBEnd = true;
            m_btnEndCompleted = true;
            SetTrimStartAndEndEnableState();
        }

        /// <summary>
        /// Makes the player's frame the trim start and locks btnStart; a start one past the end is
        /// refused with the tip and reset to 0.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (m_btnStartCompleted)
                return;
            btnStart.IsEnabled = false;
            m_trimStartNo = PlayManager.CurrentFrameNo;
            if (m_trimEndNo - m_trimStartNo + 1 == 0)
            {
                m_dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = "Tip",
                    Buttons = ButtonType.OK,
                    DialogMessage = "Minimum duration of clip is 3 frames."
                });
                m_trimStartNo = 0;
                btnStart.IsEnabled = true;
                return;
            }

            TrimStartWidth = m_trimStartNo * OneFrameWidth;
            m_btnStartCompleted = true;
            SetTrimStartAndEndEnableState();
        }

        /// <summary>
        /// Enables cut only while not playing, with segments loaded, slider A not at frame 0, the
        /// last frame or the right edge, and the frame inside a segment with at least 3 frames
        /// before it and 2 after within that segment. For one segment 0..249 that allows frames
        /// 3..247.
        /// </summary>
        public void SetSplitCutEnable()
        {
            lock (m_lock)
            {
                if (PlayManager == null || PlayManager.Status == PlayStatus.Play)
                {
                    if (cut.IsEnabled)
                        cut.IsEnabled = false;
                    return;
                }
                if (this.SplitClips == null || this.SplitClips.Count == 0)
                {
                    if (cut.IsEnabled)
                        cut.IsEnabled = false;
                    return;
                }
                int totalFrame = PlayManager.TotalFrameNo;
                int currentFrame = PlayManager.CurrentFrameNo;
                var maxLeft = (totalFrame + 1) * OneFrameWidth - SliderWidth / 2;
				if (SliderALeft == maxLeft && cut.IsEnabled == true)
                {
                    cut.IsEnabled = false;
                    return;
                }
                if (SliderALeft == totalFrame * OneFrameWidth - SliderWidth / 2)
                {
					cut.IsEnabled = false;
					return;
				}
                if (_sliderALeft == 0 - SliderWidth / 2)
                {
                    if (cut.IsEnabled)
                        cut.IsEnabled = false;
                    return;
                }
                bool newVal = false;
                // m_currentFrameCount must not exceed TotalFrameNo, so a slider parked on the
                // right edge blocks the cut.
                if (totalFrame >= this.m_currentFrameCount && currentFrame >= 0)
                {
                    //剪切点不是最后一帧  不是0 在某个区段空闲三帧上
                    int clipCurrentFrame = PlayManager.CurrentFrameNo;
                    int currentSeekFrame = clipCurrentFrame - 1;

                    var clip = this.SplitClips.FirstOrDefault(a => currentSeekFrame >= a.TrackIn && currentSeekFrame < a.TrackOut);
                    if (clip != null)
                    {
                        if (currentFrame - clip.TrackIn >= 3 && clip.TrackOut - currentFrame >= 2)
                        {
                            newVal = true;
                        }
                    }
                }
                cut.IsEnabled = newVal;
                if (cut.IsEnabled)
                {
                    if (PlayManager.CurrentFrameNo == 0)
                    {
                        cut.IsEnabled = false;
                    }
                    else if (SplitClips != null && SplitClips.Count > 1)
                    {
                        // With two or more segments, a frame already at a segment edge or earlier
                        // cut cannot be cut again.
                        int needCutPoint = PlayManager.CurrentFrameNo;
                        if (m_cutPoint.Contains(needCutPoint))
                        {
                            cut.IsEnabled = false;
                        }
                    }
                }
            }
        }
       

        #endregion
        #region Load Data
       
        /// <summary>
        /// 滚动条滑动，根据显示区域的大小动态显示缩略图
        /// </summary>
        private void LoadDataFactory()
        {
            // Loads thumbnails for whichever mode is visible.
            if (this.IsSplit == Visibility.Visible)
                this.LoadData();
            else
                this.LoadTrimData();
        }

        #endregion

        /// <summary>
        /// Raises sliderZoom by one step; its ValueChanged handler queues the redraw, and
        /// thumbnails reload at once.
        /// </summary>
        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (this.sliderZoom.Value == this.sliderZoom.Maximum)
                return;
            this.sliderZoom.Value += 1;
            this.LoadDataFactory();

        }

        /// <summary>
        /// Lowers sliderZoom by one step, with the same reload as btnZoomOut_Click.
        /// </summary>
        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (this.sliderZoom.Value == this.sliderZoom.Minimum)
                return;
            this.sliderZoom.Value -= 1;
            this.LoadDataFactory();
        }

        /// <summary>
        /// Translate slider scale unit
        /// </summary>
        /// <returns>width and tickFrequency</returns>
        private Tuple<int, int> GetTimeZoomInfo()
        {
            int tickFrequency = 0;
            int zoom = (int)this.sliderZoom.Value;

            int margin = 0;
            if (zoom >= 5 && zoom <= 30)
            {
                tickFrequency = 4500;
                margin = 5;
            }
            else if (zoom >= 31 && zoom <= 56)
            {
                tickFrequency = 750;
                margin = 31;
            }
            else if (zoom >= 57 && zoom <= 82)
            {
                tickFrequency = 150;
                margin = 57;
            }
            else if (zoom >= 83 && zoom <= 108)
            {
                tickFrequency = 25;
                margin = 83;
            }
            else if (zoom >= 109 && zoom <= 134)
            {
                tickFrequency = 5;
                margin = 109;
            }
            else if (zoom >= 135 && zoom <= 160)
            {
                tickFrequency = 1;
                margin = 135;
            }
            else
            {
                // Values outside 5..160 are logged and give null, which makes ZoomInfo and
                // OneFrameWidth empty.
                m_logger.Log(LogType.DEBUG, "Wrong range", null);
                return null;
            }
            int width = zoom - margin + 5;
            return Tuple.Create(width, tickFrequency);
        }

        /// <summary>
        /// Works out the visible tick range from the scroll offset: offset 300, viewport 900 and
        /// box 14 give ticks 21 to 86.
        /// </summary>
        public void RenderTimeLine(TimeTickBar timeBar, ScrollViewer scViewer)
        {
            var zoomInfo = this.ZoomInfo;
            if (zoomInfo == null)
                return;
            var oneBoxFrame = zoomInfo.Item2;
            var oneBoxLen = zoomInfo.Item1;
            int tickStart = (int)scViewer.HorizontalOffset / oneBoxLen;
            int tickEnd = (int)((scViewer.ViewportWidth + scViewer.HorizontalOffset) / oneBoxLen + 1);
            this.RenderTimeLineCore(oneBoxFrame, oneBoxLen, this.TotalFrame, tickStart, tickEnd, timeBar);
        }

        private void RenderTimeLineCore(int oneBoxFrame, int oneBoxLen,
           int totalFrame, int tickStart, int tickEnd, TimeTickBar timeBarInfo)
        {

            // oneFrameLen is the width of one frame. The timeline spans totalFrame + 5 frames,
            // and at least the screen's working width plus 100 px. For 1000 frames at 0.2 px that
            // is 201 px, widened to 2020 on a 1920 px screen, giving 405 ticks.
            double oneFrameLen = oneBoxLen * 1.0 / oneBoxFrame;
            double realTotalLen = (totalFrame + 5) * oneFrameLen;
            // The screen holding the player panel sets the minimum timeline width.
            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromHandle(playPanel.Handle);
            if (realTotalLen < s.WorkingArea.Width)
            {
                realTotalLen = s.WorkingArea.Width + 100;
            }
            int tickCount = (int)(realTotalLen / oneBoxLen + 1);
            this.TimeLineWidth = realTotalLen;
            timeBarInfo.TickCount = tickCount;
            timeBarInfo.TickStartIndex = tickStart;
            timeBarInfo.TickEndIndex = tickEnd;
            this.TickFrequency = oneBoxLen;
            this.OneTickFrame = oneBoxFrame;
            // Forces the tick bar to redraw with the new range.
            timeBarInfo.InvalidateVisual();
        }

        /// <summary>
        /// Gives each segment model the viewport and its pixel span, then lets it load its own
        /// thumbnails.
        /// </summary>
        public void LoadDataCore(double oneFrameLen, double hoffset, double visibleWidth)
        {
            SplitClips.ForEach(a =>
            {
                a.VisibleWidth = visibleWidth;
                a.Hoffset = hoffset;
                a.InPosition = a.TrackIn * oneFrameLen;
                a.OutPosition = a.TrackOut * oneFrameLen;
                a.LoadSingleData(oneFrameLen);
            });
        }

        /// <summary>
        /// Frame width comes from TickFrequency and OneTickFrame as set by the last RenderTimeLine,
        /// so a render must come first.
        /// </summary>
        public void LoadData()
        {
            double oneFrameLen = this.TickFrequency / this.OneTickFrame;
            double hoffset = this.sc.HorizontalOffset;
            double visibleWidth = this.sc.ViewportWidth;
            this.LoadDataCore(oneFrameLen, hoffset, visibleWidth);
        }

        private EventQueue m_trackZoomEventQueue;

        /// <summary>
        /// Queued zoom work: redraws the active mode's timeline on the UI thread through
        /// Dispatcher.Invoke and reloads thumbnails; a slider A flagged at the end stays at
        /// TotalFrameNo + 1.
        /// </summary>
        private void ZoomHandler(object obj, object args)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (this.IsSplit == Visibility.Visible)
                {
                    int currentFrameNo = PlayManager.CurrentFrameNo;
                    if (this.m_isSliderAEnd == true)
                    {
                        currentFrameNo = this.PlayManager.TotalFrameNo + 1;
                    }

                    UpdateSplitUI(currentFrameNo);
                }
                else
                {
                    UpdateTrimUI(PlayManager.CurrentFrameNo);
                }
                this.LoadDataFactory();
            }));
        }
        //滑条a拖动事件处理
        private EventQueue m_sliderADragEventQueue;

        /// <summary>
        /// Seeks to the frame queued by slider A's DragDelta; null arguments are ignored and others
        /// must be boxed ints.
        /// </summary>
        private void SliderADragHandler(object obj, object args)
        {
            if (args == null)
                return;
            int currentSeekFrame = (int)args;
            this.PlayManager.Seek(currentSeekFrame);
        }
        //滑条b拖动处理
        private EventQueue m_sliderBDragEventQueue;

        /// <summary>
        /// Same as SliderADragHandler for slider B.
        /// </summary>
        private void SliderBDragHandler(object obj, object args)
        {
            if (args == null)
                return;
            int currentSeekFrame = (int)args;
            this.PlayManager.Seek(currentSeekFrame);
        }

        /// <summary>
        /// Ignored before Loaded, since Init and the first render handle the initial zoom.
        /// </summary>
        private void sliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            m_oneTickWidth = (int)e.NewValue;
            this.m_trackZoomEventQueue.OnHandler(this, m_oneTickWidth);
        }

        /// <summary>
        /// Disposes every segment model and the trim model and stops playback if playing; OK, the
        /// close buttons and the Closed handler all call it, so it can run more than once per
        /// window.
        /// </summary>
        public void Dispose()
        {
            if (SplitClips != null)
            {
                this.SplitClips.ForEach(a => { a.Dispose(); });
            }
            if (this.TrimViewModel != null)
            {
                this.TrimViewModel.Dispose();
            }
            if (PlayManager != null && PlayManager.Status == PlayStatus.Play)
            {
                PlayManager.Stop();
            }
            GC.Collect();
        }

        /// <summary>
        /// Redraws the split timeline when the scroll or viewport changes, keeping slider A on the
        /// right edge if flagged; errors are shown in a dialog.
        /// </summary>
        private void sc_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            try
            {
                if (e.HorizontalChange == 0 && e.ViewportWidthChange == 0)
                {
                    e.Handled = true;
                    return;
                }
                int currentFrameNo = PlayManager.CurrentFrameNo;
				if (this.m_isSliderAEnd == true)
				{
					currentFrameNo = this.PlayManager.TotalFrameNo + 1;
				}
				UpdateSplitUI(currentFrameNo);
				LoadDataFactory();
			}
            catch (Exception ex)
            {
                m_dialogService.ShowMessageDialog(new DialogOptions
                {
                    DialogTitle = "Error",
                    Buttons = ButtonType.OK,
                    DialogMessage = "Failed to zoom in/zoom out:" + ex.Message + ".",
                });
            }
        }

        /// <summary>
        /// Redraws the trim timeline when the scroll or viewport changes; errors are only logged.
        /// </summary>
        private void trimScViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            try
            {
                if (e.HorizontalChange == 0 && e.ViewportWidthChange == 0)
                {
                    e.Handled = true;
                    return;
                }
				UpdateTrimUI(PlayManager.CurrentFrameNo);
				LoadDataFactory();
			}
            catch (Exception ex)
            {
                m_logger.Log(LogType.ERROR, ex.Message, ex);
            }
        }

        /// <summary>
        /// Same as LoadDataCore for the single trim model, using OneFrameWidth directly.
        /// </summary>
        private void LoadTrimData()
        {
            if (TrimViewModel == null)
                return;
            double oneFrameLen = OneFrameWidth;
            double hoffset = this.trimScViewer.HorizontalOffset;
            double visibleWidth = this.trimScViewer.ViewportWidth;
            TrimViewModel.VisibleWidth = visibleWidth;
            TrimViewModel.Hoffset = hoffset;
            TrimViewModel.InPosition = TrimViewModel.TrackIn * oneFrameLen;
            TrimViewModel.OutPosition = TrimViewModel.TrackOut * oneFrameLen;
            TrimViewModel.LoadSingleData(oneFrameLen);
        }

        /// <summary>
        /// Seeks to the clicked frame, floor(x / width). Past the last frame the player seeks to it
        /// and slider A goes to the right edge: width 5 and TotalFrameNo 249 turn x 1252 into frame
        /// 250, so the seek is to 249 with slider A at 250.
        /// </summary>
        private void timeBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_isMove)
            {
                this.m_isMove = false;
                e.Handled = true;
                return;
            }

            //移动到鼠标点击位置
            if (PlayManager == null)
            {
                e.Handled = true;
                return;
            }
            int totalFrame = PlayManager.TotalFrameNo;

            Point point = e.GetPosition(timeBar);
            int currentframeNo = 0;
            double maxLeft = totalFrame * OneFrameWidth;
            if (point.X > maxLeft)
            {
                currentframeNo = (int)Math.Floor(point.X / OneFrameWidth);
                if (currentframeNo > PlayManager.TotalFrameNo)
                {
                    currentframeNo = PlayManager.TotalFrameNo;
                    m_currentFrameCount = currentframeNo + 1;
                }
                else
                {
                    currentframeNo = PlayManager.TotalFrameNo;
                    m_currentFrameCount = currentframeNo;
                }
            }
            else
            {
                currentframeNo = (int)Math.Floor(point.X / OneFrameWidth);
                m_currentFrameCount = currentframeNo;
            }
            if (currentframeNo < 0)
            {
                currentframeNo = 0;
                m_currentFrameCount = currentframeNo;
            }

            if (currentframeNo > totalFrame)
            {
                currentframeNo = totalFrame;
                m_currentFrameCount = currentframeNo;
            }
            // SetSliderALeft below sets this flag again from the frame, so its value wins.
            if (m_currentFrameCount < totalFrame)
            {
                this.m_isSliderAEnd = false;
            }
            else
            {
                this.m_isSliderAEnd = true;
            }
            PlayManager.Seek(currentframeNo, MovieCommand.IPC_CMD_SEEK);
            SetSliderALeft(m_currentFrameCount);
        }

        /// <summary>
        /// Same mapping as timeBar_MouseLeftButtonUp for the trim timeline, then clamped into the
        /// trim range before the seek.
        /// </summary>
        private void timeBarTrim_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_isMove)
            {
                this.m_isMove = false;
                e.Handled = true;
                return;
            }

            //移动到鼠标点击位置
            if (PlayManager == null)
            {
                e.Handled = true;
                return;
            }
            int totalFrame = PlayManager.TotalFrameNo;

            Point point = e.GetPosition(timeBarTrim);
            int currentframeNo = 0;
            double maxLeft = totalFrame * OneFrameWidth;
            if (point.X > maxLeft)
            {
                currentframeNo = (int)Math.Floor(point.X / OneFrameWidth);
                if (currentframeNo > PlayManager.TotalFrameNo)
                {
                    currentframeNo = PlayManager.TotalFrameNo;
                    m_currentFrameCount = currentframeNo + 1;
                }
                else
                {
                    currentframeNo = PlayManager.TotalFrameNo;
                    m_currentFrameCount = currentframeNo;
                }
            }
            else
            {
                currentframeNo = (int)Math.Floor(point.X / OneFrameWidth);
                m_currentFrameCount = currentframeNo;
            }
            if (currentframeNo < 0)
            {
                currentframeNo = 0;
                m_currentFrameCount = currentframeNo;
            }
            if (currentframeNo > totalFrame)
            {
                currentframeNo = totalFrame;
                m_currentFrameCount = currentframeNo;
            }

            if (currentframeNo < m_trimStartNo)
            {
                currentframeNo = m_trimStartNo;
                m_currentFrameCount = currentframeNo;
            }
            else if (currentframeNo > m_trimEndNo)
            {
                currentframeNo = m_trimEndNo;
                m_currentFrameCount = currentframeNo;
            }

            // SetSliderBLeft below sets this flag again from the frame.
            if (m_currentFrameCount < totalFrame)
            {
                this.m_isSliderBEnd = false;
            }
            else
            {
                this.m_isSliderBEnd = true;
            }
            PlayManager.Seek(currentframeNo, MovieCommand.IPC_CMD_SEEK);
            SetSliderBLeft(m_currentFrameCount);
        }

        /// <summary>
        /// Scrolls to the slider when it is past the viewport's right edge or more than one
        /// viewport width left of the offset, then redraws the active timeline.
        /// </summary>
        private void UpdateScrollViewHoffset(double realHoffset, ScrollViewer scrollViewer)
        {
            double rightMax = scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth;
            double leftMax = scrollViewer.HorizontalOffset - scrollViewer.ViewportWidth;
            if (realHoffset > rightMax || realHoffset < leftMax)
            {
                scrollViewer.ScrollToHorizontalOffset(realHoffset);

                if (this.IsSplit == Visibility.Visible)
                {
                    var currentframeNo = PlayManager.CurrentFrameNo;
                    if (this.m_isSliderAEnd == true)
                    {
                        currentframeNo = this.PlayManager.TotalFrameNo + 1;
                    }
                    UpdateSplitUI(currentframeNo);
                }
                else if (IsTrim == Visibility.Visible)
                {
                    var currentframeNo = PlayManager.CurrentFrameNo;
                    if (this.m_isSliderAEnd == true)
                    {
                        currentframeNo = this.m_trimEndNo + 1;
                    }
                    UpdateTrimUI(currentframeNo);
                }
            }
        }

        /// <summary>
        /// Dragging with the left button over timeBar changes zoom one step per move by direction
        /// and marks the press as a drag, so the mouse-up does not seek.
        /// </summary>
        private void timeBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (e.GetPosition(timeBar).X > this.m_loc.X)
                this.sliderZoom.Value += 1;
            else
                this.sliderZoom.Value -= 1;
            this.m_loc = e.GetPosition(timeBar);
            this.m_isMove = true;
            e.Handled = true;
        }

        /// <summary>
        /// Starting point for the drag direction in timeBar_MouseMove.
        /// </summary>
        private void timeBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.m_loc = e.GetPosition(this.timeBar);
        }

        /// <summary>
        /// Disposes then closes; the Closed handler disposes again and sends the idle command.
        /// </summary>
        private void btn_Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Dispose();
            this.Close();
        }

        /// <summary>
        /// Same as btnPlay_Click but on preview mouse-down.
        /// </summary>
        private void btnPlay_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PlayManager == null)
                return;
            btnPlay.IsEnabled = false;
            CmdPlay(null);
            btnPlay.IsEnabled = true;
        }

        /// <summary>
        /// Same steps as btnBack_Click but on preview mouse-down.
        /// </summary>
        private void btnBack_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PlayManager == null)
                return;
            btnBack.IsEnabled = false;
            if (PlayManager.Status == PlayStatus.Play)
            {
                PlayManager.Pause();
            }
            if (IsSplit == Visibility.Visible)
            {
                int totalFrame = PlayManager.TotalFrameNo;
                if (m_currentFrameCount != totalFrame + 1)
                {
                    PlayManager.Back();
                }

                m_currentFrameCount = PlayManager.CurrentFrameNo;
                SetSliderALeft(m_currentFrameCount);
                btnBack.IsEnabled = true;
            }
            else if (IsTrim == Visibility.Visible)
            {
                if (PlayManager.CurrentFrameNo <= m_trimStartNo)
                {
                    btnBack.IsEnabled = true;
                    return;
                }
                int totalFrame = PlayManager.TotalFrameNo;
                if (m_currentFrameCount != totalFrame + 1)
                {
                    PlayManager.Back();
                }

                m_currentFrameCount = PlayManager.CurrentFrameNo;
                SetSliderBLeft(m_currentFrameCount);
                btnBack.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as btnNext_Click on preview mouse-down, except that in trim mode it stops whenever
        /// slider B is flagged at the end, with no trim-start exception.
        /// </summary>
        private void btnNext_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PlayManager == null)
                return;
            btnNext.IsEnabled = false;
            if (PlayManager.Status == PlayStatus.Play)
            {
                PlayManager.Pause();
            }
            //next
            if (IsSplit == Visibility.Visible)
            {
                if (m_isSliderAEnd)
                {
                    e.Handled = true;
                    btnNext.IsEnabled = true;
                    return;
                }
                else
                {
                    m_currentFrameCount = PlayManager.CurrentFrameNo;
                    m_currentFrameCount++;
                    PlayManager.Next();
                }
                if (PlayManager.CurrentFrameNo == 0)
                    m_currentFrameCount = 0;
                SetSliderALeft(m_currentFrameCount);
                btnNext.IsEnabled = true;
            }
            else if (IsTrim == Visibility.Visible)
            {
                if (m_isSliderBEnd)
                {
                    e.Handled = true;
                    btnNext.IsEnabled = true;
                    return;
                }
                else if (PlayManager.CurrentFrameNo == PlayManager.TotalFrameNo)
                {
                    e.Handled = true;
                    btnNext.IsEnabled = true;
                    SetSliderBLeft(PlayManager.TotalFrameNo + 1);
                    return;
                }
                else
                {
                    m_currentFrameCount = PlayManager.CurrentFrameNo;
                    m_currentFrameCount++;
                    PlayManager.Next();
                }
                if (PlayManager.CurrentFrameNo == 0)
                    m_currentFrameCount = m_trimStartNo;
                SetSliderBLeft(m_currentFrameCount);
                btnNext.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as btn_Close_Click for a routed click.
        /// </summary>
        private void btn_Close_Click_1(object sender, RoutedEventArgs e)
        {
            this.Dispose();
            this.Close();
        }
    }
}
