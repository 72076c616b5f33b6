using System.IO;

namespace BookCore.Entity
{
    public static class AnnoType
    {
        /// <summary>
        /// The annotation type key of a file, by its extension (the kinds the add-resource dialog
        /// offers); "Other" for the rest.
        /// </summary>
        public static string GetAnnotTypeByFile(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": case ".jpe": case ".png": case ".gif": return "Image";
                case ".mp4": return "Video";
                case ".mp3": return "Audio";
                case ".doc": case ".docx": return "Word";
                case ".ppt": case ".pptx": return "Ppt";
                case ".txt": return "Txt";
                case ".pdf": return "Pdf";
                default: return "Other";
            }
        }
    }
}
