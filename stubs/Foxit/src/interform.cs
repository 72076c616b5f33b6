// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.pdf.interform): the form types the reader
// holds (never created: the books carry no forms).
using System;

namespace foxit.pdf.interform
{
    public class Form : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Filler : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
