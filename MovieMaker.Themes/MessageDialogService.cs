using System.Windows;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.ViewModels;

namespace MovieMaker.Themes
{
    /// <summary>
    /// Shows the editor's dialogs as a MessageBox.
    /// </summary>
    public class MessageDialogService : IDialogService
    {
        public void ShowMessageDialog(DialogOptions options)
        {
            MessageBox.Show(options.DialogMessage, options.DialogTitle, MessageBoxButton.OK);
        }
    }
}
