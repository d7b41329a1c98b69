/*
 * Server message codes numbered from 201 in declaration order, so Info is 210 and ForceLogin 221.
 * Inserting a member shifts every later code and the client codes derived from them.
 */
namespace SelraNor.Models.SocketModel
{
    public enum SocketServerMessageType
    {
        Connect = 201,
        Login,
        Logout,
        Topup,
        Buy,
        Combo,
        ChangePassword,
        Communicate,
        Notice,
        Info,
        UpdateProducts,
        Shutdown,
        Restart,
        UpdateBalance,
        UpdatePcTypes,
        UpdateCombos,
        UpdateAccount,
        UpdateBlocking,
        RemoveWebBlocking,
        UpdateOrder,
        ForceLogin,
    }
}
