using System.Threading.Tasks;
using System.Windows;
using SelraNor.Enums;

namespace SelraNor
{
    /// <summary>
    /// The awaitable form of MessageBoxCustom, in the root namespace for the same reason. OK and
    /// Yes give true; No, Cancel and closing a question give false.
    /// </summary>
    public static class MessageDialog
    {
        /// <summary>
        /// An OK-only dialog is a notice; any other button set asks for confirmation. Called off the
        /// UI thread, the dialog is queued on it and the task completes with the answer.
        /// </summary>
        public static Task<bool> ShowAsync(string message, MessageDialogButtonType buttonType = MessageDialogButtonType.Ok)
        {
            var type = buttonType == MessageDialogButtonType.Ok ? MessageType.Info : MessageType.Confirmation;
            bool Run() => MessageBoxCustom.Show(message, type, buttonType) == true;

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                return Task.FromResult(Run());
            return dispatcher.InvokeAsync(Run).Task;
        }
    }
}
