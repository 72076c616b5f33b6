using CalroVel.Entity;

namespace CalroVel.Bussiness
{
    public static class DigiContext
    {
        /// <summary>
        /// The signed-in user, the same object as GlobalData.UserInfo.
        /// </summary>
        public static UserInfo CurrentUser
        {
            get { return GlobalData.UserInfo; }
        }
    }
}
