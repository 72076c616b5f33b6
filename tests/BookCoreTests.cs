/*
 * Drives the reader's engine against five-page encrypted PDFs that MakeBook builds with PdfSharp
 * in a folder unique to each test instance. xUnit creates a new instance for each test, so every
 * test gets its own book, its own client/u1 folder and its own Dispose. Most tests go through
 * Open, which follows the reader's start-up order: load the user's annotation store, open, fit the
 * zoom, define icons, then lay out the visible pages. The tests then drive paging, zoom,
 * annotations and ink, and check both the view's state and the JSON and FDF files written under
 * client/u1.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using BookCore.Entity;
using BookCore.PDF;
using BookCore.Util;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;
using BookUtil = BookCore.Util.Util;
using DocPoint = foxit.common.fxcrt.PointF;
using WinPoint = System.Windows.Point;

namespace CalroVel.Tests
{
    /// <summary>
    /// The reader's engine over a small password-protected book made here. One class, because
    /// AnnotInfoUtil is one instance per process.
    /// </summary>
    public class BookCoreTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each instance's folder apart from those of other tests running
        /// at the same time.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bookcore-" + Guid.NewGuid().ToString("N"));
        private readonly string book;

        public BookCoreTests()
        {
            // The user folder must exist before Open: the tests read clientRes.json, modified.json
            // and 42.fdf from it. The last store test shows that a book with no such folder holds
            // nothing to sync.
            Directory.CreateDirectory(Path.Combine(folder, "client", "u1"));
            book = Path.Combine(folder, "bk01.pdf");
            // The user password is what GetPdfPwd derives from the id "bk01", so this book opens
            // only under a name with that id.
            MakeBook(book, new PDFPageViewControlUtil().GetPdfPwd("bk01"));
        }

        public void Dispose()
        {
            // Deleting recursively also removes the copies, extra books and user files that the
            // tests add.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Five pages 600 pt wide, 799.5 and 899.5 pt tall in turn (800 and 900 px at 72 dpi), book
        /// pages 1-5 in chapters c1 and c2; bookmarks Ch1 (or firstTitle; page 1, child Sec on page 2)
        /// and Ch2 (page 3); page 1 holds a product resource that opens a link when pressed.
        /// </summary>
        private static void MakeBook(string path, string password, string firstTitle = "Ch1")
        {
            var doc = new PdfDocument();
            for (int i = 0; i < 5; i++)
            {
                PdfPage page = doc.AddPage();
                page.Width = XUnit.FromPoint(600);
                // Even indexes get the shorter height, so pages 0, 2 and 4 are the 800 px ones
                // that the layout test adds up.
                page.Height = XUnit.FromPoint(i % 2 == 0 ? 799.5 : 899.5);
                // PDF names such as /4 and /c2. The tests expect the book page number and chapter
                // to come from these, so index 3 reports page 4 and chapter c2.
                page.Elements.SetName("/pageIndex", "/" + (i + 1));
                page.Elements.SetName("/chapterId", i < 3 ? "/c1" : "/c2");
            }
            // PdfSharp's Pages indexer is zero-based, so the bookmarks point at indexes 1, 2 and
            // 3, the same numbers the catalog test expects.
            doc.Outlines.Add(firstTitle, doc.Pages[1]).Outlines.Add("Sec", doc.Pages[2]);
            doc.Outlines.Add("Ch2", doc.Pages[3]);

            var link = new PdfDictionary(doc);
            link.Elements.SetName("/S", "/URI");
            link.Elements.SetString("/URI", "res://p1");
            var pressed = new PdfDictionary(doc);
            pressed.Elements["/D"] = link;
            var annot = new PdfDictionary(doc);
            annot.Elements.SetName("/Subtype", "/Screen");
            // The rectangle's lower-left corner (30, 40) is what the resource test expects as the
            // resource's X and Y.
            annot.Elements["/Rect"] = new PdfRectangle(new XPoint(30, 40), new XPoint(48, 58));
            annot.Elements["/AA"] = pressed;
            annot.Elements.SetName("/resId", "/p1");
            annot.Elements.SetName("/SourceType", "/Video");
            annot.Elements.SetInteger("/pageIndex", 2);
            // Adding the annotation as an indirect object gives it the Reference that the page's
            // /Annots array needs.
            doc.Internals.AddObject(annot);
            var annots = new PdfArray(doc);
            annots.Elements.Add(annot.Reference);
            // The resource sits on index 1, so ResourcesAreDrawn goes to page 1 before it looks
            // for it.
            doc.Pages[1].Elements["/Annots"] = annots;

            doc.SecuritySettings.UserPassword = password;
            doc.SecuritySettings.OwnerPassword = "owner";
            doc.Save(path);
        }

        /// <summary>
        /// Opens the book as the reader does: a 1600 x 900 view at 72 dpi, fitted, icons defined.
        /// </summary>
        private PDFPageViewControlUtil Open(string file)
        {
            // The store is loaded before OpenPDF so the view finds this user's stored notes.
            // Calling it on every Open points the process-wide instance back at this test's
            // folder.
            AnnotInfoUtil.Instance.Load(folder, "pc", "u1");
            // At 72 dpi one point is one pixel, so page sizes in points can be compared directly
            // with pixel values.
            var view = new PDFPageViewControlUtil { DpiX = 72, DpiY = 72, Platform = "pc", ClientRectangle = new RectangleF(0, 0, 1600, 900) };
            // An empty callback for views that have no ink layer; the ink test swaps in
            // RefreshInk.
            view.ActRefreshInk = () => { };
            // A failed open gives null, which the password tests assert on.
            if (!view.OpenPDF(file))
                return null;
            // The zoom is fitted before pages are laid out. With a 900 px high view and an 800 px
            // cover, the fitted zoom is 900 / 800 = 1.125.
            view.CalculateZoomFactor();
            view.InitInnerAnnotDefinitions();
            view.SetVisiblePage();
            return view;
        }

        private static int[] Shown(PDFPageViewControlUtil view)
        {
            // Page indexes in display order, for example { 1, 2 } for a spread.
            return view.PageToDisplayInfoList.Select(p => p.page_index).ToArray();
        }

        private T ReadJson<T>(string name)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(folder, "client", "u1", name)));
        }

        [Fact]
        public void TheBookOpensWithThePasswordDerivedFromItsNameAndShowsItsPagesAndCatalog()
        {
            string key = ConfigurationManager.AppSettings["aj.ak.c"];
            // The configured value is split after its 16th character, and both parts are passed to
            // EncodeAES along with the book id. The password must equal that result.
            Assert.Equal(global::Util.Encryption.EncodeAES("bk01", key.Substring(0, 16), key.Substring(16)), new PDFPageViewControlUtil().GetPdfPwd("bk01"));

            PDFPageViewControlUtil view = Open(book);
            Assert.NotNull(view);
            Assert.Equal(5, view.GetPageCount());
            // Index 3 is the fourth page, whose /pageIndex is 4 and whose chapter is c2 because i
            // >= 3.
            Assert.Equal(4, view.GetBookPageIndex(3));
            Assert.Equal("c2", view.GetChapterId(3));

            List<Catalog> catalog = view.GetBookCatalog();
            // Only top-level bookmarks are listed here; Sec is nested under Ch1.
            Assert.Equal(new[] { "Ch1", "Ch2" }, catalog.Select(c => c.Title));
            Assert.Equal(new[] { 1, 3 }, catalog.Select(c => c.Page));
            Assert.Equal("Sec", catalog[0].Children.Single().Title);
            Assert.Equal(2, catalog[0].Children[0].Page);

            // Under another name the derived password is another one.
            string other = Path.Combine(folder, "bk02.pdf");
            // The copy has the same bytes but a name with id bk02, so the derived password no
            // longer matches.
            File.Copy(book, other);
            Assert.Null(Open(other));
        }

        [Fact]
        public void AFailedOpenLeavesNoDocumentBehindAndEachBookShowsItsOwnCatalog()
        {
            PDFPageViewControlUtil view = Open(book);
            Assert.Equal("Ch1", view.GetBookCatalog()[0].Title);

            // A missing file releases the open book; opening that book again loads it anew.
            Assert.False(view.OpenPDF(Path.Combine(folder, "none.pdf")));
            Assert.True(view.OpenPDF(book));
            // After the failed open, the book is loaded again from scratch with all five pages.
            Assert.Equal(5, view.PDFReaderDoc.GetPDFDocument().GetPageCount());

            // A book that fails to load fails again when it is opened again.
            string other = Path.Combine(folder, "bk02.pdf");
            File.Copy(book, other);
            Assert.False(view.OpenPDF(other));
            // The second call checks that a failed load is not remembered as a success.
            Assert.False(view.OpenPDF(other));

            string third = Path.Combine(folder, "bk03.pdf");
            // A third book with its own derived password and a different first title. Ch9 in the
            // catalog shows the catalog is read from the newly opened book.
            MakeBook(third, view.GetPdfPwd("bk03"), "Ch9");
            Assert.True(view.OpenPDF(third));
            Assert.Equal("Ch9", view.GetBookCatalog()[0].Title);
        }

        [Fact]
        public void PagesAreLaidOutInOneColumnWithAGapAboveEach()
        {
            var doc = new PDFReaderDoc();
            Assert.Equal(foxit.common.ErrorCode.e_ErrSuccess, doc.LoadPDFDocument(book, new PDFPageViewControlUtil().GetPdfPwd("bk01")));
            doc.UpdatePDFPages(72, 72, foxit.common.Rotation.e_Rotation0, false);

            Assert.Equal(800f, doc.GetPage(0).GetPageHeight());
            Assert.Equal(600.5f, doc.GetPage(0).GetPageWidth());
            // Page 0 at zoom 1: 800 px of page plus a 6 px gap gives 806.
            Assert.Equal(806f, doc.GetPage(0).GetPageTotalHeightWithSpace(1f));
            // This is a running total up to page 1, and the gap is not scaled: (800 × 1.5 + 6) +
            // (900 × 1.5 + 6) = 1206 + 1356 = 2562.
            Assert.Equal(2562f, doc.GetPage(1).GetPageTotalHeightWithSpace(1.5f));
            Assert.Equal(2562f, doc.GetPagesRealHeight(2, 1.5f));
            // The five heights add up to 4200 px. Six gaps are added, one more than there are
            // pages, giving 4236.
            Assert.Equal(4200f + 6 * 6, doc.GetRealHeight(1f));

            // Bottoms at zoom 1: 806, 1712, 2518, ...
            int start = -1, end = -1;
            // 810 is below page 0's bottom at 806, so the first visible page is 1. 1800 is past
            // page 1's bottom at 1712, so the last is 2.
            doc.FindVisiblePage(810, 1800, ref start, ref end, 1f);
            Assert.Equal(1, start);
            Assert.Equal(2, end);

            // Turned a quarter, the page widths make the height.
            doc.UpdatePDFPages(72, 72, foxit.common.Rotation.e_Rotation90, true);
            // With a 90° turn each page's width of 600.5 becomes its height: 5 × 600.5 + 36 =
            // 3038.5.
            Assert.Equal(5 * 600.5f + 6 * 6, doc.GetRealHeight(1f));
            doc.Dispose();

            // A book without pages has no height.
            string body = "%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n2 0 obj\n<< /Type /Pages /Kids [] /Count 0 >>\nendobj\n";
            string empty = Path.Combine(folder, "empty.pdf");
            File.WriteAllText(empty, body + "xref\n0 3\n0000000000 65535 f \n" + body.IndexOf("1 0 obj").ToString("D10") + " 00000 n \n"
                + body.IndexOf("2 0 obj").ToString("D10") + " 00000 n \ntrailer\n<< /Size 3 /Root 1 0 R >>\nstartxref\n" + body.Length + "\n%%EOF\n");
            doc = new PDFReaderDoc();
            // This overload is called without a password; the file is not encrypted.
            Assert.Equal(foxit.common.ErrorCode.e_ErrSuccess, doc.LoadPDFDocument(empty));
            doc.UpdatePDFPages(72, 72, foxit.common.Rotation.e_Rotation0, false);
            Assert.Equal(0f, doc.GetPagesRealHeight(0, 1f));
            doc.Dispose();
        }

        [Fact]
        public void AtADpiRatioAboveOneThePageRectIsInDevicePixels()
        {
            // DPIRatio is static, so the finally block sets it back to 1 for every other test.
            PelbeLixContext.GraphicContext.DPIRatio = 1.5f;
            try
            {
                // The 1600 x 900 view is 2400 x 1350 device pixels; the cover fits its height.
                PDFPageViewControlUtil view = Open(book);
                // 1350 / 800 = 1.6875: the cover's height fills the 1350 device-pixel height.
                Assert.Equal(1350f / 800f, view.ZoomFactor, 4);
                Rectangle rect = view.GetPageRect();
                Assert.Equal(view.PageToDisplayInfoList[0].scroll_bar_x, rect.X);
                // The width is truncated by the int cast: 600.5 × 1.6875 ≈ 1013.3 becomes 1013.
                Assert.Equal((int)(600.5f * view.ZoomFactor), rect.Width);
                Assert.Equal(1350, rect.Height);
            }
            finally
            {
                PelbeLixContext.GraphicContext.DPIRatio = 1f;
            }
        }

        [Fact]
        public void ZoomStaysBetweenTheFittedZoomAndThree()
        {
            PDFPageViewControlUtil view = Open(book);
            // 1.125 is the lower limit. ZoomOut at that value still returns true but leaves the
            // zoom where it is.
            float fitted = 900f / 800f;
            Assert.Equal(fitted, view.ZoomFactor, 4);
            Assert.True(view.ZoomOut());
            Assert.Equal(fitted, view.ZoomFactor, 4);

            // ZoomIn returns false once the zoom reaches 3.
            while (view.ZoomIn())
            {
            }
            Assert.Equal(3f, view.ZoomFactor);
            // The zoomed page is lifted by half of what it grew: (2400 - 900) / 2.
            Assert.Equal(-750, view.PageToDisplayInfoList[0].scroll_bar_y);
            Assert.True(view.ZoomOut());
            // One step down from 3 gives 2.9.
            Assert.Equal(2.9f, view.ZoomFactor, 4);

            // A view too low for the page fits at 0.125, but never zooms out below 0.3.
            view.ClientRectangle = new RectangleF(0, 0, 1600, 100);
            view.CalculateZoomFactor();
            Assert.True(view.ZoomOut());
            Assert.Equal(0.3f, view.ZoomFactor);
            Assert.False(view.ZoomOut());
        }

        [Fact]
        public void DoublePageModeShowsTheCoverAloneThenTurnsSpreads()
        {
            PDFPageViewControlUtil view = Open(book);
            Assert.Equal(new[] { 0 }, Shown(view));

            Assert.True(view.GoToNextPage());
            Assert.Equal(new[] { 1, 2 }, Shown(view));
            // The spread is centred on x = 800, half of the 1600 px view. The left page ends at
            // 800 and the right page starts there.
            Assert.Equal(800 - (int)(600.5f * view.ZoomFactor), view.PageToDisplayInfoList[0].scroll_bar_x);
            Assert.Equal(800, view.PageToDisplayInfoList[1].scroll_bar_x);
            Assert.True(view.GoToNextPage());
            Assert.Equal(new[] { 3, 4 }, Shown(view));

            Assert.True(view.GoToPrePage());
            Assert.Equal(new[] { 1, 2 }, Shown(view));
            Assert.True(view.GoToPrePage());
            Assert.Equal(new[] { 0 }, Shown(view));
            // Nothing comes before the cover, and the store's current page index stays at 0.
            Assert.False(view.GoToPrePage());
            Assert.Equal(0, AnnotInfoUtil.Instance.GetPageIndex());
        }

        [Fact]
        public void ResourcesAreDrawnOnTheirPageAndKeptInTheUsersStore()
        {
            PDFPageViewControlUtil view = Open(book);
            Assert.True(view.GoToPage(1));
            // The book's own resource: read from its annotation, placed at its rect without x/y keys.
            AnnotScreenPair product = view.AnnotScreenPairList.Single(p => p.AnnotInfo.IsProduct);
            Assert.Equal("p1", product.AnnotInfo.Id);
            Assert.Equal("Video", product.AnnotInfo.Type);
            // X and Y come from the lower-left corner of /Rect, (30, 40), because the annotation
            // has no x or y keys.
            Assert.Equal(30, product.AnnotInfo.X);
            Assert.Equal(40, product.AnnotInfo.Y);

            // A note is placed by XF/YF; the icon goes where they say.
            var note = new AnnotInfo { Id = "n1", Name = "n1", Type = "Mark", PageIndex = 1, XF = 120.5f, YF = 300f, Text = "note" };
            string id;
            Assert.True(view.AddAnnot(note, out id));
            Assert.Equal("n1", id);
            // The icon's rectangle starts at 120 while XF keeps 120.5, as the clientRes.json check
            // below shows.
            Assert.Equal(120f, view.AnnotScreenPairList[0].PDFAnnot.GetRect().left);
            Assert.Equal(300f, view.AnnotScreenPairList[0].PDFAnnot.GetRect().bottom);
            Assert.Equal(120.5f, ReadJson<List<AnnotInfo>>("clientRes.json").Single().XF);
            // modified.json lists the note's id among the added ones, ready to sync.
            Assert.Equal(new[] { "n1" }, ReadJson<AnnotModifyInfo>("modified.json").AddIds);

            // Stored notes come back on their page when the book is opened again.
            PDFPageViewControlUtil again = Open(book);
            // A second view on the same folder gets the note back from clientRes.json through Load
            // in Open.
            Assert.Equal("n1", again.AnnotScreenPairList.Single().AnnotInfo.Id);

            Assert.True(again.RemoveAnnot(note));
            Assert.Empty(ReadJson<List<AnnotInfo>>("clientRes.json"));
            // Removing the note empties clientRes.json and moves its id to RemovedIds.
            Assert.Equal(new[] { "n1" }, ReadJson<AnnotModifyInfo>("modified.json").RemovedIds);
            Assert.Equal(0, again.GetPage(0).GetPDFPage().GetAnnotCount());
        }

        [Fact]
        public void ARemovedResourceAddedAgainIsOnlyAddedAndAnotherBookStartsWithoutFlags()
        {
            // This test uses the store directly, with no view.
            AnnotInfoUtil.Instance.Load(folder, "pc", "u1");
            // Removal is flagged by the resource's file name, which differs from its id.
            var res = new AnnotInfo { Id = "r1", Name = "img/abc.png", Type = "Image", PageIndex = 1 };
            AnnotInfoUtil.Instance.AddAnnotInfo(res);
            AnnotInfoUtil.Instance.RemoveAnnotInfo("r1");
            // The removal is flagged by "abc", the file name without folder or extension, not by
            // the id r1.
            Assert.Equal(new[] { "abc" }, ReadJson<AnnotModifyInfo>("modified.json").RemovedIds);
            AnnotInfoUtil.Instance.AddAnnotInfo(res);
            // Adding the same resource again drops its removal flag, so r1 is listed only as
            // added.
            Assert.Empty(ReadJson<AnnotModifyInfo>("modified.json").RemovedIds);
            Assert.Equal(new[] { "r1" }, AnnotInfoUtil.Instance.GetAnnotModifyInfo().AddIds);

            // A book whose user has no folder yet holds nothing to sync.
            string otherBook = Path.Combine(folder, "other");
            Directory.CreateDirectory(otherBook);
            // This folder has no client/u1, and loading it leaves AddIds empty.
            AnnotInfoUtil.Instance.Load(otherBook, "pc", "u1");
            Assert.Empty(AnnotInfoUtil.Instance.GetAnnotModifyInfo().AddIds);
        }

        private static void Stroke(PDFAnnotInkUtil ink, string tool, params WinPoint[] points)
        {
            ink.OnMouseDown(tool, points[0], new DocPoint(), 0);
            for (int i = 1; i < points.Length; i++)
                ink.OnMouseMove(tool, points[i], new DocPoint(), 0);
            // The view paints between moves; the eraser is sampled from that layer.
            ink.Render(new Bitmap(1600, 900));
            // Every stroke, including an erase, must be reported as handled on mouse-up.
            Assert.Equal(FuncResule.HANDLED, ink.OnMouseUp(tool, points[points.Length - 1], new DocPoint(), 0));
        }

        [Fact]
        public void InkStrokesAndErasingAreSavedToTheUsersFdfAndComeBackWhenTheBookIsOpenedAgain()
        {
            PDFPageViewControlUtil view = Open(book);
            // The UserId sets the FDF file name, 42.fdf.
            var ink = new PDFAnnotInkUtil(view) { Username = "u1", UserId = "42" };
            view.ActRefreshInk = ink.RefreshInk;
            ink.Loaded();
            // Page 0 is shown alone from x = 463 to 1138. Two strokes, then the eraser cuts the first.
            Stroke(ink, "ink", new WinPoint(600, 200), new WinPoint(700, 200), new WinPoint(800, 200));
            Stroke(ink, "ink", new WinPoint(600, 400), new WinPoint(700, 400), new WinPoint(800, 400));
            Stroke(ink, "eraser", new WinPoint(700, 150), new WinPoint(700, 250));
            string fdf = File.ReadAllText(Path.Combine(folder, "client", "u1", "42.fdf"));
            // Splitting on "/InkList" gives one more part than there are matches. The three
            // matches are the untouched second stroke plus the two pieces the eraser leaves of the
            // first.
            Assert.Equal(3, fdf.Split(new[] { "/InkList" }, StringSplitOptions.None).Length - 1);

            PDFPageViewControlUtil again = Open(book);
            var ink2 = new PDFAnnotInkUtil(again) { Username = "u1", UserId = "42" };
            again.ActRefreshInk = ink2.RefreshInk;
            ink2.Loaded();
            // The three saved lines are loaded back: a new stroke is saved beside them.
            Stroke(ink2, "ink", new WinPoint(600, 600), new WinPoint(700, 600), new WinPoint(800, 600));
            fdf = File.ReadAllText(Path.Combine(folder, "client", "u1", "42.fdf"));
            // Four lines: the three loaded back plus the new stroke.
            Assert.Equal(4, fdf.Split(new[] { "/InkList" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ResourcePathsFollowThePlatformAndTheUser()
        {
            // On the product platform the path goes under resource/, the user is ignored, and
            // backslashes become slashes.
            Assert.Equal("/b/resource/img/a.png", BookUtil.GetBookResFilePath("/b", "product", "u1", "\\img\\a.png"));
            Assert.Equal("/b/client/u1/res/a.png", BookUtil.GetBookResFilePath("/b", "pc", "u1", "a.png"));
            // A pc path with an empty user gives "".
            Assert.Equal("", BookUtil.GetBookResFilePath("/b", "pc", "", "a.png"));
            Assert.Equal("/b/productRes.json", BookUtil.GetBookResConfigFilePath("/b", "product", "u1"));
            Assert.Equal("/b/client/u1/clientRes.json", BookUtil.GetBookResConfigFilePath("/b", "pc", "u1"));
            Assert.Equal("/b/client/u1/42.fdf", BookUtil.GetFDFilePath("/b", "u1", "42"));
            Assert.Equal("client/u1/42.fdf", BookUtil.GetSubFDFilePath("u1", "42"));
            Assert.Equal(folder, BookUtil.GetBookFolderByBookFile(book));
            // A book path that does not exist gives "" instead of its folder.
            Assert.Equal("", BookUtil.GetBookFolderByBookFile(Path.Combine(folder, "none.pdf")));
            Assert.Equal("math", BookUtil.GetBookIdByBookName("math.v2.ebk"));
            // The id is the file name up to its first dot. Dots in the directory part are ignored.
            Assert.Equal("math", BookUtil.GetBookIdByBookName("/books/v1.2/math.v2.ebk"));
        }

        [Fact]
        public void AResourceFileIsOpenedByItsPlainPath()
        {
            // Here the default application of an executable file is the file itself.
            string tool = Path.Combine(folder, "tool");
            // The test copies /bin/true, so it needs a host that has that file. The call must
            // return 0.
            File.Copy("/bin/true", tool);
            Assert.Equal(0, BookUtil.OpenByDefaultApp(tool));
        }
    }
}
