using System;
using System.Globalization;

namespace MovieMaker.UICommon.Unitity.Speed
{
    public static class SpeedUtil
    {
        /// <summary>
        /// A clip played at another speed has the resource "speed:path", e.g. "2:D:\a.mp4".
        /// Anything else, a drive letter included, plays at 1.
        /// </summary>
        public static double GetSpeed(string resource)
        {
            int index = resource?.IndexOf(':') ?? -1;
            double speed;
            if (index > 0 && double.TryParse(resource.Substring(0, index), NumberStyles.Float, CultureInfo.InvariantCulture, out speed))
            {
                return speed;
            }
            return 1.0;
        }

        /// <summary>
        /// Source frames needed for minFrames played frames: 3 at speed 1.5 gives 5.
        /// </summary>
        public static int GetApplySpeedMinFPS(double speed, int minFrames)
        {
            return (int)Math.Ceiling(minFrames * speed);
        }
    }
}
