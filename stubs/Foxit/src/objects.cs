// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.pdf.objects): PDF objects and
// dictionaries, as handles on PDFsharp's objects of the open book (or of an annotation added in memory).
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace foxit.pdf.objects
{
    public class PDFObject
    {
        internal readonly PdfItem item_;

        internal PDFObject(PdfItem item)
        {
            item_ = item;
        }

        /// <summary>
        /// The name's text without its slash; "" when the object is not a name.
        /// </summary>
        public string GetName()
        {
            PdfName name = item_ as PdfName;
            return name == null ? "" : name.Value.Substring(1);
        }

        public float GetFloat()
        {
            return (float)Number(item_);
        }

        public int GetInteger()
        {
            return (int)Number(item_);
        }

        internal static PdfItem Resolve(PdfItem item)
        {
            PdfReference reference = item as PdfReference;
            return reference == null ? item : reference.Value;
        }

        internal static double Number(PdfItem item)
        {
            item = Resolve(item);
            if (item is PdfInteger) return ((PdfInteger)item).Value;
            if (item is PdfReal) return ((PdfReal)item).Value;
            if (item is PdfLongInteger) return ((PdfLongInteger)item).Value;
            return 0;
        }
    }

    public class PDFDictionary : PDFObject, System.IDisposable
    {
        internal readonly PdfDictionary dict_;

        internal PDFDictionary(PdfDictionary dict) : base(dict)
        {
            dict_ = dict;
        }

        /// <summary>
        /// null when the key is absent.
        /// </summary>
        public PDFObject GetElement(string key)
        {
            PdfItem item = Resolve(dict_.Elements["/" + key]);
            if (item == null)
                return null;
            PdfDictionary dict = item as PdfDictionary;
            return dict != null ? new PDFDictionary(dict) : new PDFObject(item);
        }

        public void SetAtInteger(string key, int value)
        {
            dict_.Elements["/" + key] = new PdfInteger(value);
        }

        public void SetAtFloat(string key, float value)
        {
            dict_.Elements["/" + key] = new PdfReal(value);
        }

        public void SetAtName(string key, string name)
        {
            dict_.Elements["/" + key] = new PdfName("/" + name);
        }

        public void Dispose()
        {
        }
    }
}
