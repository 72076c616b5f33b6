using System.IO;
using CalroVel.Entity;

namespace CalroVel.Bussiness
{
    public static class DigiUtil
    {
        /// <summary>
        /// Local file of a book: DefaultCachePath\CalroVel\book\{uuid}\{uuid}.pdf, so the file name
        /// before its first dot is the book id.
        /// </summary>
        public static string GetBookPDFullName(string bookUuid)
        {
            return Path.Combine(GlobalData.DefaultCachePath, "CalroVel", "book", bookUuid, bookUuid + ".pdf");
        }
    }
}
