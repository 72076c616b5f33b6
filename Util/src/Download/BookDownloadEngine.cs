/*
 * Creates BookObjectDownloadUpload runs. The two methods differ only in the WorkMode they pass,
 * and callers learn the outcome only through the completion event.
 */
using System.Collections.Generic;
using Util.Download.Entity;

namespace Util.Download
{
    public static class BookDownloadEngine
    {
        public static BookObjectDownloadUpload CreateBookObjectUploadWithoutProgressReport(string tag, List<BookObject> bookObjects)
        {
            return new BookObjectDownloadUpload(tag, WorkMode.Upload, bookObjects);
        }

        public static BookObjectDownloadUpload CreateBookObjectDownloadWithoutProgressReport(string tag, List<BookObject> bookObjects)
        {
            return new BookObjectDownloadUpload(tag, WorkMode.Download, bookObjects);
        }
    }
}
