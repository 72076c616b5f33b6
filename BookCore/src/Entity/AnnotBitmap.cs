using System.Drawing;

namespace BookCore.Entity
{
    /// <summary>
    /// The icon drawn for an annotation type key.
    /// </summary>
    public class AnnotBitmap
    {
        public AnnotBitmap(string type, Bitmap image)
        {
            Type = type;
            Image = image;
        }

        public string Type { get; set; }
        public Bitmap Image { get; set; }
    }
}
