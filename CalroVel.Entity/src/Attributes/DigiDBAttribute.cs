using System;

namespace CalroVel.Entity.Attributes
{
    /// <summary>
    /// 本地数据库的标签
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]

    public class DigiDBAttribute : Attribute
    {
        /// <summary>
        /// 设置默认值
        /// </summary>
        public String DefaultValue { set; get; }
             
    }
}
