/*
 * Helpers around the Foxit PDF SDK: one fetches a page and makes sure it is parsed, and two map
 * between PDF page coordinates and device pixels for a page drawn at a given origin, zoom and
 * rotation. Both mapping methods size the display area from the page size in points, converted
 * with the screen DPI and scaled, and then ask the page for its display matrix. The rect method
 * applies that matrix forward; the point method applies its inverse.
 */
using foxit.common;
using foxit.common.fxcrt;
using foxit.pdf;
using System;
using System.Drawing;
using PointF = foxit.common.fxcrt.PointF;

namespace BookCore.Util
{
    class FoxitUtil
    {
        #region Document Page
        public static PDFPage LoadPage(PDFDoc doc, int page_index, int parse_page_flag = 0)
        {
            // An empty document gives null without touching the page index.
            if (doc.IsEmpty())
                return null;
            PDFPage page = doc.GetPage(page_index);
            // Parsing starts only for a page not already parsed, using the caller's flags.
            if (page != null && !page.IsParsed())
                page.StartParse(parse_page_flag, null, false);
            return page;
        }
        #endregion

        #region Matrix calculation and rotate
        //for rect
        public static RectF TransformPageMatrixToRect(PDFPage page, int x, int y,
            float scale, Rotation rotate, RectF origin_rect)
        {
            // Reads the screen DPI through a Graphics built on the desktop handle and disposes it
            // straight away.
            Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            float dpix = graphics.DpiX;
            float dpiy = graphics.DpiY;
            graphics.Dispose();

            // Points are 1/72 inch, so a 612-point-wide page at 96 DPI is 816 px, and 1224 px at
            // scale 1.5.
            float w = page.GetWidth() / 72f * dpix;
            float h = page.GetHeight() / 72f * dpiy;
            float rect_w = 0;
            float rect_h = 0;
            // At 90 or 270 degrees the page shows on its side, so width and height swap.
            if (rotate == Rotation.e_Rotation0 
                ||rotate == Rotation.e_Rotation180)
            {
                rect_h = h * scale;
                rect_w = w * scale;
            }else
            {
                rect_h = w * scale;
                rect_w = h * scale;
            }

            // The sizes are truncated here, so 1223.9 becomes 1223.
            Matrix2D display_matrix = page.GetDisplayMatrix(x, y, (int)rect_w, (int)rect_h, rotate);

            // A new RectF is built from the input's edges and transformed, giving the rectangle in
            // device pixels.
            RectF rect = new RectF(origin_rect.left, origin_rect.bottom,origin_rect.right, origin_rect.top);
            rect.Transform(display_matrix);
            return rect;
        }
        
        //for point
        public static PointF TransformPageMatrixToPointF(PDFPage page, int x, int y,
            float scale, Rotation rotate, PointF origin_point)
        {
            Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            float dpix = graphics.DpiX;
            float dpiy = graphics.DpiY;
            graphics.Dispose();

            float w = page.GetWidth() / 72f * dpix;
            float h = page.GetHeight() / 72f * dpiy;
            float rect_w = 0;
            float rect_h = 0;
            if (rotate == Rotation.e_Rotation0
                || rotate == Rotation.e_Rotation180)
            {
                rect_h = h * scale;
                rect_w = w * scale;
            }
            else
            {
                rect_h = w * scale;
                rect_w = h * scale;
            }

            // Unlike the rect method, these sizes are rounded, so 1223.6 becomes 1224.
            Matrix2D display_matrix = page.GetDisplayMatrix(x, y, (int)(rect_w+0.5), (int)(rect_h+0.5), rotate);
            Matrix2D reverse_matrix = new Matrix2D();
            reverse_matrix.SetReverse(display_matrix);//reverse_matrix can be used for convert pdf device rect to pdf page and vice versa

            float pt_x = origin_point.x;
            float pt_y = origin_point.y;
            // The inverse matrix turns a device point, such as a click position, into page
            // coordinates.
            reverse_matrix.TransformPoint(ref pt_x, ref pt_y);

            return new PointF(pt_x, pt_y);
        }

        #endregion
    }
}
