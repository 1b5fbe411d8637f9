using System;
using System.Diagnostics;
using System.Globalization;

namespace MovieMaker.Common.Utls
{
    /// <summary>
    /// Runs ffmpeg, which must be on the PATH.
    /// </summary>
    public class FfmpegUtl
    {
        /// <summary>
        /// Raised with the output path once ffmpeg has ended.
        /// </summary>
        public event Action<string> CompletedEvent;

        /// <summary>
        /// Writes frame frameIndex of input to output at size "W*H"; a 0 keeps that side of the
        /// frame.
        /// </summary>
        public void GetImgsFromVideo(string input, string output, int frameIndex, string size)
        {
            var wh = size.Split('*');
            var info = new ProcessStartInfo("ffmpeg", string.Format(CultureInfo.InvariantCulture,
                "-nostdin -loglevel error -y -i \"{0}\" -vf \"select=eq(n\\,{1}),scale={2}:{3}\" -frames:v 1 \"{4}\"",
                input, frameIndex, wh[0], wh[1], output))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
            }
            CompletedEvent?.Invoke(output);
        }
    }
}
