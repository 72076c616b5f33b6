using System;
using System.Runtime.InteropServices;

namespace Util
{
    /// <summary>
    /// 自定义消息结构体
    /// </summary>
    public struct CustomMsg
    {

        /// <summary>
        /// 自定义结构体
        /// </summary>
        public IntPtr dwData;

        /// <summary>
        /// 数据发送的大小
        /// </summary>
        public int cbData;

        /// <summary>
        /// 发送字符数组
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}
