/*
 * Holds one process-wide, writable string that stays null until some code assigns it.
 */
namespace PelbeLixContext
{
    public class STContext
    {
        /// <summary>
        /// 获取当前登录者（用户）身份标签
        /// </summary>
        public static string PersonID;
    }
}
