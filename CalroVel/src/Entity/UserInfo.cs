namespace CalroVel.Entity
{
    public class UserInfo
    {
        public string Uuid { get; set; }
        /// <summary>
        /// Account name.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Display name.
        /// </summary>
        public string Name { get; set; }
        // 用户类型，1为老师，2为学生
        public int UserType { get; set; }
    }
}
