/*
 * Shows tray balloon notifications on StaticData.NotifyIcon and plays an embedded sound resource.
 * Show plays the Topup sound, ShowBuyProduct and ShowBuyCombo play their own sounds, and
 * ShowNotyChat only plays the Ding sound without a balloon. The three balloon methods return
 * without any sound when the icon is null. SoundPlayer.Play plays on a separate thread, so each
 * call returns before the sound finishes.
 */
using System.Windows.Forms;
using SelraNor.Data;

namespace SelraNor.Helpers.Message
{
    public static class MessageNotify
    {
        public static void Show(string message, string title, int timeout = 5000)
        {
            if (StaticData.NotifyIcon == null) return;
            StaticData.NotifyIcon.BalloonTipText = message;
            StaticData.NotifyIcon.BalloonTipTitle = title;
            // The timeout is in milliseconds, so the default of 5000 asks for five seconds.
            StaticData.NotifyIcon.ShowBalloonTip(timeout);
            var stream = Properties.Resources.Topup;
            var snd = new System.Media.SoundPlayer(stream);
            snd.Play();
        }

        public static void ShowBuyProduct(string message, string title, int timeout = 5000)
        {
            if (StaticData.NotifyIcon == null) return;
            StaticData.NotifyIcon.BalloonTipText = message;
            StaticData.NotifyIcon.BalloonTipTitle = title;
            StaticData.NotifyIcon.ShowBalloonTip(timeout);
            var stream = Properties.Resources.BuyProduct;
            var snd = new System.Media.SoundPlayer(stream);
            snd.Play();
        }

        public static void ShowBuyCombo(string message, string title, int timeout = 5000)
        {
            if (StaticData.NotifyIcon == null) return;
            StaticData.NotifyIcon.BalloonTipText = message;
            StaticData.NotifyIcon.BalloonTipTitle = title;
            StaticData.NotifyIcon.ShowBalloonTip(timeout);
            var stream = Properties.Resources.BuyCombo;
            var snd = new System.Media.SoundPlayer(stream);
            snd.Play();
        }

        public static void ShowNotyChat(int timeout = 5000)
        {
            // No balloon is shown here, so unlike the other methods this one does not check
            // StaticData.NotifyIcon.
            var stream = Properties.Resources.Ding;
            var snd = new System.Media.SoundPlayer(stream);
            snd.Play();
        }
    }
}
