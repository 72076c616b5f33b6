// Stand-in for the Foxit PDF SDK for .NET (namespace foxit.addon.xfa): the XFA page type the reader
// holds. Dynamic XFA documents are not supported, so no XFAPage is ever made.
using foxit.common;
using foxit.common.fxcrt;

namespace foxit.addon.xfa
{
    public class XFAPage
    {
        private XFAPage()
        {
        }

        public Matrix2D GetDisplayMatrix(int left, int top, int width, int height, Rotation rotate)
        {
            throw new System.NotSupportedException("dynamic XFA");
        }
    }
}
