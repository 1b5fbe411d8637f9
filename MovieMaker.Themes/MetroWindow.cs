using System.Windows;

namespace MovieMaker.Themes
{
    /// <summary>
    /// Base of the editor's windows.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
