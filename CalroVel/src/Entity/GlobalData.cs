namespace CalroVel.Entity
{
    /// <summary>
    /// State of the running shell, set at start-up.
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// Root of the local cache; pictures go to DefaultCachePath\CalroVel\cache\image.
        /// </summary>
        public static string DefaultCachePath;

        /// <summary>
        /// The signed-in user.
        /// </summary>
        public static UserInfo UserInfo;
    }
}
