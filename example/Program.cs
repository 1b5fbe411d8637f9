/*
 * Starts a WPF application and registers the logger, project manager, user record, dialog service
 * and IPC container before any window opens. It then builds one clip from the command line. Each
 * button click passes that clip and a new SplitTrimResult to the Split / Trim dialog. After the
 * dialog closes, the result text shows either its segments or its trimmed range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.Infrastructure;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.JsonModels;
using MovieMaker.SplitTrimModule;
using MovieMaker.Themes;
using MovieMaker.UICommon.Dialog;

namespace MovieMaker.Example
{
    /// <summary>
    /// Does the editor's part: registers the services, shows a main window and opens the Split /
    /// Trim dialog on the clip given as: video in-frame out-frame.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Creating a new instance per click keeps an earlier result from being shown again.
        /// </summary>
        private class SplitTrimResult : ISplitTrimable
        {
            public List<Tuple<int, int, string, string>> VideoSliceSource { get; set; }
            public AddClipContent VideoTrim { get; set; }
        }

        /// <summary>
        /// WPF windows must run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            var logger = new Logger();
            app.AddService<ILog>(logger);
            app.AddService<IProjectManager>(new ProjectManager());
            app.AddService<IUserOperateData>(new UserOperateData(logger));
            app.AddService<IDialogService>(new MessageDialogService());
            // The type argument is inferred from the argument, so the container is registered
            // under IPCContainer itself.
            app.AddService(new IPCContainer());

            // args must hold at least three entries, the video path, the in frame and the out
            // frame, or the indexing throws; In and Out stay strings, as AddClipContent keeps
            // them.
            var clip = new AddClipContent
            {
                ID = "clip0",
                In = args[1],
                Out = args[2],
                MltService = "avformat",
                Resource = args[0],
                Title = Path.GetFileName(args[0]),
                TrackID = "Track0",
                RawModel = new MaterialModel
                {
                    ID = "material0",
                    PreviewPath = args[0],
                    FileName = Path.GetFileName(args[0]),
                    DisplayName = Path.GetFileName(args[0]),
                    EffectName = Path.GetFileName(args[0]),
                    Fps = 25,
                },
            };
            var open = new Button { Content = "Split / Trim...", Margin = new Thickness(8) };
            var result = new TextBlock { Margin = new Thickness(8) };
            var main = new Window { Title = "MovieMaker", Width = 480, Height = 320, Content = new StackPanel { Children = { open, result } } };
            open.Click += (s, e) =>
            {
                var received = new SplitTrimResult();
                new SplitTrimView(clip, received).ShowDialog();
                // Split is checked first, so if both properties were filled, only the segments are
                // shown.
                if (received.VideoSliceSource != null)
                {
                    // Each segment is shown as source In-Out and thumbnail path, e.g. 0-99 and
                    // then the path, one per line; the input file in Item4 is left out.
                    result.Text = "Split: " + string.Join(Environment.NewLine, received.VideoSliceSource.Select(t => $"{t.Item1}-{t.Item2} {t.Item3}"));
                }
                else if (received.VideoTrim != null)
                {
                    result.Text = $"Trim: {received.VideoTrim.In}-{received.VideoTrim.Out}";
                }
            };
            // Run shows main and blocks until it closes.
            app.Run(main);
        }
    }
}
