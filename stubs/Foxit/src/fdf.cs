// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.fdf): FDF files of annotations. SaveAs
// writes plain FDF text, one object per annotation with its /Page; opening a file reads back its ink
// annotations (/Page, /NM, /C, /CA, /BS /W, /InkList).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using foxit.pdf.annots;
using PdfSharp.Pdf;

namespace foxit.fdf
{
    public class FDFDoc : IDisposable
    {
        public enum Type
        {
            e_FDF = 0,
            e_XFDF = 1
        }

        internal readonly List<Annot.State> annots_ = new List<Annot.State>();

        /// <summary>
        /// The type is ignored: SaveAs writes FDF text even for e_XFDF, whereas Foxit writes XML
        /// for an XFDF document.
        /// </summary>
        public FDFDoc(Type type)
        {
        }

        public void Dispose()
        {
        }

        public FDFDoc(string path)
        {
            string text = File.ReadAllText(path);
            foreach (Match obj in Regex.Matches(text, @"\bobj\b(.*?)\bendobj\b", RegexOptions.Singleline))
            {
                string body = obj.Groups[1].Value;
                // Objects of every other subtype are skipped, whereas Foxit loads all of the
                // file's annotations.
                if (!Regex.IsMatch(body, @"/Subtype\s*/Ink\b"))
                    continue;
                PdfDictionary dict = new PdfDictionary();
                dict.Elements.SetName("/Type", "/Annot");
                dict.Elements.SetName("/Subtype", "/Ink");
                Match m = Regex.Match(body, @"/NM\s*\(([^)]*)\)");
                if (m.Success)
                    dict.Elements.SetString("/NM", m.Groups[1].Value);
                m = Regex.Match(body, @"/C\s*\[([^\]]*)\]");
                if (m.Success)
                    dict.Elements["/C"] = Numbers(m.Groups[1].Value);
                m = Regex.Match(body, @"/CA\s+([-+.\d]+)");
                if (m.Success)
                    dict.Elements.SetReal("/CA", double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                m = Regex.Match(body, @"/W\s+([-+.\d]+)");
                if (m.Success)
                {
                    PdfDictionary bs = new PdfDictionary();
                    bs.Elements.SetReal("/W", double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                    dict.Elements["/BS"] = bs;
                }
                PdfArray inkList = new PdfArray();
                m = Regex.Match(body, @"/InkList\s*\[((?:\s*\[[^\]]*\])*)\s*\]");
                foreach (Match stroke in Regex.Matches(m.Groups[1].Value, @"\[([^\]]*)\]"))
                    inkList.Elements.Add(Numbers(stroke.Groups[1].Value));
                dict.Elements["/InkList"] = inkList;
                m = Regex.Match(body, @"/Page\s+(\d+)");
                annots_.Add(new Annot.State(dict, m.Success ? int.Parse(m.Groups[1].Value) : 0));
            }
        }

        public bool SaveAs(string path)
        {
            StringBuilder fdf = new StringBuilder("%FDF-1.2\n1 0 obj\n<< /FDF << /Annots [");
            for (int i = 0; i < annots_.Count; i++)
                fdf.Append(" " + (i + 2) + " 0 R");
            fdf.Append(" ] >> >>\nendobj\n");
            for (int i = 0; i < annots_.Count; i++)
            {
                PdfDictionary dict = annots_[i].dict_.Clone();
                dict.Elements.SetInteger("/Page", annots_[i].page_index_);
                fdf.Append((i + 2) + " 0 obj\n" + dict.ToString() + "\nendobj\n");
            }
            fdf.Append("trailer\n<< /Root 1 0 R >>\n%%EOF\n");
            File.WriteAllText(path, fdf.ToString());
            return true;
        }

        private static PdfArray Numbers(string text)
        {
            PdfArray array = new PdfArray();
            foreach (string n in text.Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
                array.Elements.Add(new PdfReal(double.Parse(n, CultureInfo.InvariantCulture)));
            return array;
        }
    }
}
