using foxit.pdf.annots;

namespace BookCore.Entity
{
    /// <summary>
    /// One ink stroke: the annotation, its Ink view and its path in page space.
    /// </summary>
    public class AnnotInkPair
    {
        public Annot PDFAnnot { get; set; }
        public Ink PDFInk { get; set; }
        public foxit.common.Path Path { get; set; }
    }
}
