/*
 * Shows one client's chat in a window: it loads that client user's stored messages from the last
 * eight hours into an observable list bound to the list view, then appends messages from the Send
 * button or from AddMessage. Sending first saves the message to the database and only then pushes
 * it over the socket to the client's IP address, so a message that fails to save never reaches the
 * client. isOpen is true from Loaded until Closed, and closing also clears the client's ChatForm
 * reference.
 */
using SelraNor.Classes;
using SelraNor.Helpers;
using SelraNor.Helpers.Message;
using SelraNor.Models;
using SelraNor.Models.SocketModel;
using SelraNor.Services;
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelraNor.Views
{
    /// <summary>
    /// Interaction logic for ChatForm.xaml
    /// </summary>
    public partial class ChatForm : Window
    {
        private readonly ClientModel client;
        /// <summary>
        /// One context for the window's lifetime, used both to load history and to save sent
        /// messages.
        /// </summary>
        private readonly DBContext db;
        /// <summary>
        /// Public and bound as the list view's ItemsSource in the constructor; GetMessage rebinds
        /// it if it has been set to null.
        /// </summary>
        public ObservableCollection<ChatMessage> lstMessage = new ObservableCollection<ChatMessage>();

        /// <summary>
        /// Stays false while the constructor runs and only becomes true once the window has loaded.
        /// </summary>
        public bool isOpen = false;
        public ChatForm(ClientModel client)
        {
            InitializeComponent();
            db = new DBContext();

            this.client = client;

            lsvMain.ItemsSource = lstMessage;

            this.Title = client.Pc.Name;
            txtUsername.Text = client.User.UserName;

            // Runs after ItemsSource is set, so the loaded history shows up in the bound list.
            GetMessage();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isOpen = true;
            // Scrolls again now that the window is loaded, so the newest message is in view when
            // it first shows.
            if (lstMessage.Count > 0) lsvMain.ScrollIntoView(lstMessage.Last());
            txtMessage.Focus();
            MessageNotify.ShowNotyChat(5000);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            isOpen = false;
            client.ChatForm = null;
        }

        private async void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtMessage.Text))
            {
                txtMessage.Text = "";
                return;
            }

            // Disabled across both awaits so a second click cannot send the same text twice; every
            // path below re-enables it.
            btnSend.IsEnabled = false;
            // IsServer true and the fixed name mark the message as coming from this side, and
            // UserId ties it to the client's user, the key GetMessage filters on.
            var chatMsg = new ChatMessage
            {
                IsServer = true,
                Message = txtMessage.Text,
                UserId = client.User.Id,
                Name = "ADMIN", 
                CreatedAt = DateTime2.Now 
            };

            // Shown at once, before the save finishes; the catch below takes it out again if the
            // save fails.
            lstMessage.Add(chatMsg);

            db.ChatMessages.Add(chatMsg);
            try
            {
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Not stored: the message leaves the list and the context, and its text stays in
                // the box to send again.
                lstMessage.Remove(chatMsg);
                db.Entry(chatMsg).State = EntityState.Detached;
                btnSend.IsEnabled = true;
                MessageBoxCustom.Show("Gửi tin nhắn thất bại: " + ex.Message);
                return;
            }

            // Wrapped as a Communicate message that carries the saved ChatMessage itself.
            var serverMsg = new SocketServerMessage { Type = SocketServerMessageType.Communicate, ServerMessage = chatMsg };
            try
            {
                await SocketService.SendToAsync(client.Pc.IpAddress, serverMsg);
            }
            catch (Exception ex)
            {
                // Stored, so the client receives it with its history at its next login.
                MessageBoxCustom.Show("Gửi tin nhắn thất bại: " + ex.Message);
            }

            // Reached whenever the save succeeded, even if the socket send failed, so the text box
            // is cleared in both cases.
            txtMessage.Text = "";
            btnSend.IsEnabled = true;
        }

        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marks Enter handled so the text box doesn't also process it. The send handler is
                // called with null args, which it never reads, and only while the button is
                // enabled, so Enter cannot send again while a send is pending.
                e.Handled = true;
                if (btnSend.IsEnabled)
                    btnSend_Click(sender, null);
            }
        }

        private void GetMessage()
        {
            if (lstMessage == null)
            {
                lstMessage = new ObservableCollection<ChatMessage>();
                lsvMain.ItemsSource = lstMessage;
            }

            // Loads all of this user's messages, then filters by age in memory. For example, with
            // the time now 17:00, a message from 09:01 (7.98 hours old) is kept, while one from
            // 09:00 (exactly 8.0 hours) is dropped because the test is strictly less than 8.
            var messages = db.ChatMessages.Where(x => x.UserId == client.User.Id).ToList();
            messages.Where(x => DateTime2.Now.Subtract(x.CreatedAt).TotalHours < 8).ToList().ForEach(lstMessage.Add);

            if (lstMessage.Count > 0) lsvMain.ScrollIntoView(lstMessage.Last());
        }

        public void BringToFront()
        {
            if (this.WindowState == WindowState.Minimized)
                this.WindowState = WindowState.Normal;
            // Restores a minimized window and flashes it to draw attention; it does not call
            // Activate.
            var helper = new FlashWindowHelper(this);
            helper.FlashApplicationWindow();
        }

        public void AddMessage(ChatMessage message)
        {
            lstMessage.Add(message);
            // The count check always passes right after an Add; the scroll keeps the new message
            // in view.
            if (lstMessage.Count > 0) lsvMain.ScrollIntoView(lstMessage.Last());
        }
    }
}
