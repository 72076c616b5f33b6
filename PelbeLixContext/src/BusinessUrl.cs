/*
 * Builds the service addresses the program calls by joining a base address with a path suffix
 * supplied by aj.ak. Base addresses are read from application settings when the type is
 * initialized, each under a key that also comes from aj.ak. Every property then joins its base and
 * suffix anew on each read, adding no separator and caching nothing. LoginUrl is the only property
 * that chooses between two suffixes, based on a further setting. TechApp_Appoint and
 * Teachertraining return a configured address with nothing appended.
 */
using System.Configuration;

namespace PelbeLixContext
{
    public class BusinessUrl
    {
        /// <summary>
        /// Read once when the type is initialized. AppSettings yields null for an absent key, and
        /// C# concatenation treats null as empty, so every URL built on host then reduces to its
        /// bare suffix without raising an error.
        /// </summary>
        private static readonly string host = ConfigurationManager.AppSettings[aj.ak.ae()];

        public static string LoginUrl
        {
            get
            {
                // The setting is looked up again on every read and compared by string equality
                // with aj.ak.F(). If the key is absent, null never equals that value, so the
                // second suffix is used.
                if (ConfigurationManager.AppSettings[aj.ak.e()] == aj.ak.F())
                {
                    return host + aj.ak.f();
                }
                else
                {
                    return host + aj.ak.G();
                }
            }
        }
        /// <summary>
        /// McShopHost is the base for eight properties: WXLogin, QQLogin, PersonnalCenter, MyClass,
        /// PassWordReset, EditInfo, SubjectTraining and TrainingLiveOnAir.
        /// </summary>
        private static readonly string McShopHost = ConfigurationManager.AppSettings[aj.ak.aF()];
        public static string WXLogin
        {
            get
            {
                return McShopHost + aj.ak.g();
            }
        }

        public static string QQLogin { get { return McShopHost + aj.ak.H(); } }

        public static string VerifyCodeUrl { 
            get { return host + aj.ak.h(); } 
        }
        public static string FeedbackAddUrl { get { return host + aj.ak.I(); } }

        public static string QuryUserInfoByToken { get { return host + aj.ak.i(); } }

        /// <summary>
        /// sdk_host is read only by SdkServerLogin and SdkClientLogin.
        /// </summary>
        private static readonly string sdk_host = ConfigurationManager.AppSettings[aj.ak.af()];

        /// <summary>
        /// qrcode_host is read only by QRCodeLogin.
        /// </summary>
        private static readonly string qrcode_host = ConfigurationManager.AppSettings[aj.ak.ah()];

        public static string QRCodeLogin { get { return qrcode_host + aj.ak.J(); } }

        public static string GetEduURL
        {
            get
            {
                return host + aj.ak.j();
            }
        }

        public static string BookPageUrl
        {
            get
            {
                return host + aj.ak.K();
            }
        }

        public static string FindListUrl
        {
            get { return host + aj.ak.k(); }
        }

        public static string FindBookUrl
        {
            get
            {
                return host + aj.ak.L();
            }
        }

        public static string BookShareListCleanUrl
        { get { return host + aj.ak.l(); } }

        public static string BookShareDeleteUrl
        { get { return host + aj.ak.M(); } }
        
        /// <summary>
        /// 异步接口，查询教材对应的思维导图
        /// </summary>
        public static string BookAsyncFindMapUrl
        { get { return host + aj.ak.m(); } }
        
        /// <summary>
        /// 异步接口，添加同步
        /// </summary>
        public static string BookAsyncAddListUrl
        { get { return host + aj.ak.N(); } }

        /// <summary>
        /// 教材本接口：列出课程
        /// </summary>
        public static string CurriculumAll
        {
            get
            {
                return host + aj.ak.n();
            }
        }
        /// <summary>
        /// 查询资源下载次数
        /// </summary>
        public static string QryBookDLCount { get { return host + aj.ak.O(); } }

        public static string QryIfBookDownload
        {
            get
            {
                return host + aj.ak.o();
            }
        }

        public static string UpdateBookDownloadData
        { get { return host + aj.ak.P(); } }

        public static string QryUserInfo { get { return host + aj.ak.p(); } }
        public static string QryQSLoginCode { get { return host + aj.ak.Q(); } }

        public static string PressListUrl
        { get { return host + aj.ak.q(); } }

        public static string SubjectList { get { return host + aj.ak.R(); } }

        public static string BookrackFiltratesfind { get { return host + aj.ak.r(); } }
        public static string VersionUrl
        {
            get
            {
                return host + aj.ak.S();
            }
        }

        public static string VersionUrlNew
        {
            get
            {
                return host + aj.ak.s();
            }
        }

        public static string UpLoadBuryDataUrl
        {
            get
            {
                return host + aj.ak.P();
            }
        }

        public static string TrackOnlineTimeUrl
        {
            get
            {
                return host + aj.ak.T();
            }
        }

        public static string TrackOpenBookUrl
        {
            get
            {
                return host + aj.ak.t();
            }
        }

        public static string TrackOpenResUrl
        {
            get
            {
                return host + aj.ak.U();
            }
        }

        public static string PersonnalCenter
        {
            get
            {
                return McShopHost + aj.ak.u();
            }
        }

        public static string MyClass
        { get { return McShopHost + aj.ak.V(); } }

        public static string PassWordReset
        {
            get
            {
                return McShopHost + aj.ak.v();
            }
        }

        public static string EditInfo
        {
            get
            {
                return McShopHost + aj.ak.W();
            }
        }

        public static string TechApp_Appoint
        {
            get
            {
                // TechnicalApp_Endpoint is declared further down, but static field initialization
                // finishes before any property can be read, so this getter sees the configured
                // value.
                return TechnicalApp_Endpoint;
            }
        }

        public static string SdkServerLogin
        {
            get
            {
                return sdk_host + aj.ak.w();
            }
        }

        public static string SdkClientLogin
        {
            get
            {
                return sdk_host + aj.ak.X();
            }
        }
        /// <summary>
        /// Both EDU endpoints are public and writable, not readonly. Assigning a new value changes
        /// every Edu_1_*, Edu_2_*, CourseManagement and Permission_1_Check result from its next
        /// read, because those getters concatenate on each access.
        /// </summary>
        public static string EDU_1_ENDPOINT = ConfigurationManager.AppSettings[aj.ak.aG()];
        public static string EDU_2_ENDPOINT = ConfigurationManager.AppSettings[aj.ak.ag()];
        public static string Edu_1_Login { get { return EDU_1_ENDPOINT + aj.ak.x(); } }
        public static string Edu_1_TechApp { get { return EDU_1_ENDPOINT + aj.ak.Y(); } }
        public static string Edu_1_HomeWork { get { return EDU_1_ENDPOINT + aj.ak.y(); } }
        public static string Edu_1_GroupMgm { get { return EDU_1_ENDPOINT + aj.ak.Z(); } }

        /// <summary>
        /// Edu_2_Login uses the same suffix as Edu_1_Login, so the two differ only in their base
        /// endpoint.
        /// </summary>
        public static string Edu_2_Login { get { return EDU_2_ENDPOINT + aj.ak.x(); } }
        public static string Edu_2_TechApp { get { return EDU_2_ENDPOINT + aj.ak.z(); } }
        public static string Edu_2_HomeWork { get { return EDU_2_ENDPOINT + aj.ak.aA(); } }

        public static string Edu_Appoint { get { return host + aj.ak.aa(); } }
        /// <summary>
        /// Static field initializers run in the order they are written. This field and
        /// TeacherTrainingHost are read only through property getters, never by another
        /// initializer, so their late position has no effect.
        /// </summary>
        private static readonly string TechnicalApp_Endpoint = ConfigurationManager.AppSettings[aj.ak.aI()];

        public static string CourseManagement { get { return EDU_2_ENDPOINT + aj.ak.aB(); } }

        public static string Permission_1_Check { get { return EDU_1_ENDPOINT + aj.ak.ab(); } }

        #region M&R&RT (eduActivation)相关接口

        public static string MmrrtLogin
        {
            get
            {
                return host + aj.ak.aC();
            }
        }

        #endregion

        #region 基于自研服务器的相关接口

        public static string FindPartner
        {
            get { return host + aj.ak.ac(); }
        }

        public static string Teachertraining
        {
            get
            {
                // The configured address is returned unchanged, with no suffix.
                return TeacherTrainingHost;
            }
        }

        private static readonly string TeacherTrainingHost = ConfigurationManager.AppSettings[aj.ak.ai()];

        public static string SubjectTraining
        {
            get
            {
                return McShopHost + aj.ak.aD();
            }
        }

        public static string TrainingLiveOnAir
        {
            get
            {
                return McShopHost + aj.ak.ad();
            }
        }

        public static string CheckLiveOnAir { get { return host + aj.ak.aE(); } }

        #endregion
    }
}
