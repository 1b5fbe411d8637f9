using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MovieMaker.SplitTrimModule
{
    /// <summary>
    /// The time ruler above a track: ticks TickFrequency px apart, each OneTickFrame frames,
    /// drawn only from TickStartIndex to TickEndIndex.
    /// </summary>
    public class TimeTickBar : FrameworkElement
    {
        /// <summary>
        /// The default is 5 px between ticks. AffectsRender makes any change redraw the bar.
        /// </summary>
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            "TickFrequency", typeof(double), typeof(TimeTickBar), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty OneTickFrameProperty = DependencyProperty.Register(
            "OneTickFrame", typeof(int), typeof(TimeTickBar), new FrameworkPropertyMetadata(25, FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly Pen m_pen = new Pen(Brushes.Gray, 1);

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public int OneTickFrame
        {
            get { return (int)GetValue(OneTickFrameProperty); }
            set { SetValue(OneTickFrameProperty, value); }
        }

        /// <summary>
        /// These three are plain properties: setting them does not redraw, so the caller must
        /// invalidate the bar.
        /// </summary>
        public int TickCount { get; set; }

        public int TickStartIndex { get; set; }

        public int TickEndIndex { get; set; }

        /// <summary>
        /// Every tenth tick is long and labelled with its frame number. The transparent fill makes
        /// the whole bar take clicks and drags.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            // Zero or negative spacing would stack every tick at x 0 or run leftwards. Returning
            // after the fill keeps the bar clickable.
            if (TickFrequency <= 0)
            {
                return;
            }
            // FormattedText needs this so labels stay sharp at other display scalings.
            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            // The range is inclusive and capped at TickCount, so up to TickCount + 1 ticks
            // (0..TickCount) are drawn.
            int end = System.Math.Min(TickEndIndex, TickCount);
            for (int i = System.Math.Max(TickStartIndex, 0); i <= end; i++)
            {
                // With TickFrequency 5, tick 20 sits at x 100 and is labelled 20 × 25 = 500.
                double x = i * TickFrequency;
                bool isMajor = i % 10 == 0;
                dc.DrawLine(m_pen, new Point(x, ActualHeight), new Point(x, ActualHeight - (isMajor ? 12 : 5)));
                if (isMajor)
                {
                    var text = new FormattedText((i * OneTickFrame).ToString(), CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.Gray, dpi);
                    dc.DrawText(text, new Point(x + 2, 0));
                }
            }
        }
    }
}
