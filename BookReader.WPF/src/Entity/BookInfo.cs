/*
 * Book entry whose Id is derived from the file name held in FullName.
 */
using System.IO;

namespace BookReader.WPF.Entity
{
    public class BookInfo
    {
        public string Id { get { return id; } }

        public string FullName
        {
            get { return fullPath; }
            // Id becomes the file name up to its first dot, so a/b/x.y.pdf gives x; with no dot,
            // Id keeps its previous value.
            set
            {
                fullPath = value;
                string fileId = Path.GetFileName(fullPath);
                int index = fileId.IndexOf(".");
                if (index >= 0)
                    id = fileId.Substring(0, index);
            }
        }

        public string BookName { get; set; }
        private string id = "";
        private string fullPath = "";
    }
}
