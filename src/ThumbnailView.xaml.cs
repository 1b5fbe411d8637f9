/*
 * Code-behind for the thumbnail user control; it only loads the control's XAML markup.
 */
using System.Windows.Controls;
using MovieMaker.DependencyInjection;

namespace MovieMaker.SplitTrimModule
{
    /// <summary>
    /// ThumbnailView.xaml 的交互逻辑
    /// </summary>
    public partial class ThumbnailView : UserControl
    {
        public ThumbnailView()
        {
            InitializeComponent();
        }
    }
}
