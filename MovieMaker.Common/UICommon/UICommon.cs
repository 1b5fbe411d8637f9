/*
 * Declares UI contracts shared by the editor: a marker for modal windows, a message dialog service
 * and the options it shows.
 */
using MovieMaker.UICommon.ViewModels;

namespace MovieMaker.UICommon.Infrastructure
{
    /// <summary>
    /// A window that the editor shows modally.
    /// </summary>
    public interface IModalWindow
    {
    }
}

namespace MovieMaker.UICommon.Dialog
{
    public enum ButtonType
    {
        OK,
    }

    public interface IDialogService
    {
        /// <summary>
        /// MessageDialogService shows DialogMessage under DialogTitle with an OK button, whatever
        /// Buttons holds.
        /// </summary>
        void ShowMessageDialog(DialogOptions options);
    }
}

namespace MovieMaker.UICommon.ViewModels
{
    public class DialogOptions
    {
        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }
        public MovieMaker.UICommon.Dialog.ButtonType Buttons { get; set; }
    }
}
