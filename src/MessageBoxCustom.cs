using System.Linq;
using System.Windows;
using SelraNor.Enums;

namespace SelraNor
{
    /// <summary>
    /// The program's message box, a WPF MessageBox over the active window. It sits in the root
    /// namespace so every SelraNor.* file sees it without a using. Yes and OK return true, No and
    /// Cancel return false. A box with only OK returns true however it is closed.
    /// </summary>
    public static class MessageBoxCustom
    {
        public static bool? Show(string message)
        {
            return Show(message, MessageType.Info);
        }

        public static bool? Show(string message, string caption)
        {
            return Show(message, caption, MessageDialogButtonType.Ok);
        }

        /// <summary>
        /// A box that asks (Yes/No, OK/Cancel) gets the question icon; an OK-only box gets none.
        /// </summary>
        public static bool? Show(string message, string caption, MessageDialogButtonType buttonType)
        {
            var icon = buttonType == MessageDialogButtonType.Ok ? MessageBoxImage.None : MessageBoxImage.Question;
            return Display(message, caption, icon, buttonType);
        }

        /// <summary>
        /// Only a Confirmation asks Yes/No by default; every other type shows OK.
        /// </summary>
        public static bool? Show(string message, MessageType type)
        {
            var buttonType = type == MessageType.Confirmation ? MessageDialogButtonType.YesNo : MessageDialogButtonType.Ok;
            return Show(message, type, buttonType);
        }

        public static bool? Show(string message, MessageType type, MessageDialogButtonType buttonType)
        {
            return Display(message, CaptionOf(type), IconOf(type), buttonType);
        }

        /// <summary>
        /// Called off the UI thread, the box is shown on it and this call waits for the answer.
        /// </summary>
        private static bool? Display(string message, string caption, MessageBoxImage icon, MessageDialogButtonType buttonType)
        {
            MessageBoxButton buttons;
            switch (buttonType)
            {
                case MessageDialogButtonType.OkCancel: buttons = MessageBoxButton.OKCancel; break;
                case MessageDialogButtonType.YesNo: buttons = MessageBoxButton.YesNo; break;
                default: buttons = MessageBoxButton.OK; break;
            }

            MessageBoxResult Run()
            {
                // The active window owns the box, so it stays on top of it; with none active
                // (the program is in the background) the box stands alone.
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                return owner != null
                    ? MessageBox.Show(owner, message ?? "", caption ?? "", buttons, icon)
                    : MessageBox.Show(message ?? "", caption ?? "", buttons, icon);
            }

            var dispatcher = Application.Current?.Dispatcher;
            var result = dispatcher == null || dispatcher.CheckAccess() ? Run() : dispatcher.Invoke(Run);
            switch (result)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                case MessageBoxResult.Cancel:
                    return false;
                default:
                    return null;
            }
        }

        private static string CaptionOf(MessageType type)
        {
            switch (type)
            {
                case MessageType.Confirmation: return "Xác nhận";
                case MessageType.Success: return "Thành công";
                case MessageType.Warning: return "Cảnh báo";
                case MessageType.Error: return "Lỗi";
                default: return "Thông báo";
            }
        }

        private static MessageBoxImage IconOf(MessageType type)
        {
            switch (type)
            {
                case MessageType.Confirmation: return MessageBoxImage.Question;
                case MessageType.Warning: return MessageBoxImage.Warning;
                case MessageType.Error: return MessageBoxImage.Error;
                default: return MessageBoxImage.Information;
            }
        }
    }
}
