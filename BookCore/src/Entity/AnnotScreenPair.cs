using foxit.pdf.annots;

namespace BookCore.Entity
{
    /// <summary>
    /// One resource icon on a page: the annotation, its Screen view and its AnnotInfo.
    /// </summary>
    public class AnnotScreenPair
    {
        public AnnotScreenPair(Annot annot, Screen screen)
        {
            PDFAnnot = annot;
            PDFScreen = screen;
        }

        public AnnotScreenPair(Annot annot, Screen screen, AnnotInfo annotInfo) : this(annot, screen)
        {
            AnnotInfo = annotInfo;
        }

        public Annot PDFAnnot { get; set; }
        public Screen PDFScreen { get; set; }
        public AnnotInfo AnnotInfo { get; set; }
    }
}
