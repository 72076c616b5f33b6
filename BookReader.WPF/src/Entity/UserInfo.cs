/*
 * Signed-in user data: id, name, token, type code and the user's GradeClass list.
 */
using System.Collections.Generic;

namespace BookReader.WPF.Entity
{
    public class UserInfo
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        // 用户类型，1为老师，2为学生
        public string Type { get; set; }

        public List<Entity.GradeClass> GradeClasses { get; set; }
    }
}
