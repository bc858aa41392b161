/*
 * Stores the account text that DataAccount.UpdateAccount copies; starts empty.
 */
using System.Windows.Threading;

namespace ELLEDEX.Constant
{
    /// <summary>
    /// 用户账户静态类
    /// </summary>
    public static class UserAccount
    {
        public static string Account { get; set; } = "";
    }
}
