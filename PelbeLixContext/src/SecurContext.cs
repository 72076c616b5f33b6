/*
 * Holds nine strings obtained from aj.ak, each copied once into a private static readonly field
 * when the type is initialized. Each getter returns its field unchanged, so repeated calls give
 * the same value for the life of the process. Nothing here checks or transforms the values, and no
 * code in this file uses them to encrypt or decrypt anything.
 */
using System.Security.Cryptography;

namespace PelbeLixContext
{
    public class SecurContext
    {
        /// <summary>
        /// These initializers run in the order they are written, before the first getter call, and
        /// each calls aj.ak once.
        /// </summary>
        private static readonly string AccAesKey = aj.ak.A();
        private static readonly string AccAesIV = aj.ak.a();
        private static readonly string sn = aj.ak.B();
        private static readonly string key = aj.ak.b();
        private static readonly string pwd = aj.ak.C();
        private static readonly string pdfkey = aj.ak.c();
        private static readonly string obsAK = aj.ak.D();
        private static readonly string obsSK = aj.ak.d();
        private static readonly string eduActiviationKey = aj.ak.E();

        public static string GetAccAesKey()
        {
            return AccAesKey;
        }
        public static string GetAccAesIV()
        {
            return AccAesIV;
        }
        public static string Getsn()
        {
            return sn;
        }
        public static string Getkey()
        {
            return key;
        }
        public static string GetPwd()
        {
            return pwd;
        }
        /// <summary>
        /// 获取打开PDF文件需要的key
        /// </summary>
        /// <returns></returns>
        public static string GetPdfKey()
        {
            return pdfkey;
        }
        public static string GetObsAK()
        {
            return obsAK;
        }
        public static string GetObsSK()
        {
            return obsSK;
        }

        public static string GetEduActivationId()
        {
            return eduActiviationKey;
        }
    }
}
