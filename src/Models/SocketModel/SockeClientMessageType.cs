/*
 * Client message codes are the server codes minus 100. Connect is 201-100=101 and the next members
 * run 102 to 108; Info is 110, UpdateBalance 114 and ForceLogin 121.
 */
namespace SelraNor.Models.SocketModel
{
    public enum SockeClientMessageType
    {
        Connect = (int)SocketServerMessageType.Connect - 100,
        Login,
        Logout,
        Topup,
        Buy,
        Combo,
        ChangePassword,
        Communicate,
        Info = (int)SocketServerMessageType.Info - 100,
        UpdateProducts,
        UpdateBalance = (int)SocketServerMessageType.UpdateBalance - 100,
        ForceLogin = (int)SocketServerMessageType.ForceLogin - 100
    }
}
