/*
 * Hosts a PDF book reader window. Toolbar images are wired to actions through their Tag strings.
 * The window positions and drags three copies of the main toolbar (bottom, left, right) with
 * pop-up sub toolbars, and lets the user add notes, local files, ink and erasing on textbook pages
 * through pdfView. Tag strings drive everything: actionDic maps a tag to a lambda,
 * setMainBtnStatus and showSubToolbar turn the same tag into child indexes and image paths, and
 * the hide toggles rewrite tags between "11_xx" and "011_xx". Resources sync to and from cloud
 * storage through an engine whose single completion handler branches on the shared UploadMode
 * field, and export to or import from a .gepres file holding a length-prefixed header and a
 * password-set zip. On Loaded the window hooks WM_COPYDATA to receive JSON status messages from an
 * external player process, and on Closed it unhooks, releases pdfView and ends tracking.
 */
using BookCore.Entity;
using BookCore.Interface;
using BookCore.Util;
using BookReader.WPF.Controls;
using BookReader.WPF.Dialog;
using BookReader.WPF.Entity;
using BookReader.WPF.Handler;
using BookReader.WPF.Reader;
using BookReader.WPF.Utils;
using BookUI.WPF.Controls;
using BookUI.WPF.Reader;
using CalroVel.DataTrack;
using CalroVel.Entity.DataTrack;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Util;
using Util.Download;
using Util.Download.Entity;
using Util.Http.Entity.BookShare;
using MessageBox = System.Windows.Forms.MessageBox;
using CommonDialog = System.Windows.Forms.CommonDialog;
using Color = System.Drawing.Color;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.IO.Path;

using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;


namespace BookReader.WPF
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        static NLog.Logger logger = LogManager.GetLogger(typeof(MainWindow).FullName);
        /// <summary>
        /// Sentinel for "no main button selected". It fails int.TryParse, so setMainBtnStatus
        /// returns at once, and "spTool----1" matches no named element in hidePreSubToolbar.
        /// </summary>
        const string INVALID_TAG = "----1";
        /// <summary>
        /// Tag of the main button whose sub toolbar is open. showSubToolbar sets it and
        /// hidePreSubToolbar resets it to INVALID_TAG.
        /// </summary>
        string preBtnTag = INVALID_TAG; //记录当前使用的工具条
        /// <summary>
        /// Each of the three visibility flags is flipped by its OnHide...Clicked handler. It
        /// decides whether the matching sub-button tag reads "11_0n" (shown) or "011_0n" (hidden).
        /// </summary>
        bool showProductAnnot = true;//是否显示内嵌批注资源
        bool showPCAndroidAnnot = true;//是否显示用户资源
        bool showMarkAnnot = true; //是否显示标注
        /// <summary>
        /// True between spTool_MouseDown and spTool_MouseUp or MainCanvas_MouseDown;
        /// MainCanvas_MouseMove moves the preview only while it is set.
        /// </summary>
        bool isToolBarDrag = false; //是否拖动工具条 
        /// <summary>
        /// Read only in spTool_MouseUp, where true keeps the dropped toolbar from being made
        /// visible again.
        /// </summary>
        bool isHiddenBar = false; //是否隐藏工具条
        /// <summary>
        /// The toolbar panel being dragged. After a drop it points at whichever of spTool,
        /// spTool_left or spTool_right is now shown.
        /// </summary>
        StackPanel curMoveToolbar = null;//层叠流容器
        /// <summary>
        /// Drag preview: the Thumb rectangle, sized like the dragged toolbar and added to
        /// MainCanvas only for the duration of a drag.
        /// </summary>
        Rectangle curMoveToolbarCopy = null;//工具栏托放缩略图
        /// <summary>
        /// Maps a tag string to an action. It is filled once by initToolbarAction and looked up by
        /// Image_MouseDown and ImgRbtWithoutText_Click.
        /// </summary>
        Dictionary<string, Action> actionDic = new Dictionary<string, Action>();//标注菜单点击关联方法集
       /// <summary>
       /// Created in Init with this window. Image_MouseLeave asks it whether a tag is still
       /// selected, and Image_MouseDown clears its selection.
       /// </summary>
       private SelectItemHandler itemHandler; 

       #region 属性
        public BookInfo BookInfo { get; set; }
        private UserInfo userInfo;
        /// <summary>
        /// Setting the user also pushes name and id into pdfView, so it needs InitializeComponent
        /// to have run and a non-null value. EnableToolBtn and most handlers read userInfo later,
        /// so it must be set before Loaded.
        /// </summary>
        public UserInfo UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value;
                this.pdfView.User = userInfo.UserName;
                this.pdfView.UserId = userInfo.Id;
            }
        }
        /// <summary>
        /// Write-only pass-through to pdfView. Init sets pdfView.Platform to "pc" in the
        /// constructor, so a later assignment here replaces that default.
        /// </summary>
        public string Platform { set { this.pdfView.Platform = value; } }

        /// <summary>
        /// Read once in MainWindow_Loaded to collapse the bottom toolbar.
        /// </summary>
        public bool HideToolBar { get; set; }
        #endregion
        /// <summary>
        /// Sizes the window from the work area, then runs Init. Init subscribes MainWindow_Loaded
        /// before this constructor subscribes MainWindow_Loaded1, so the PDF is opened before
        /// EnableToolBtn runs.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Size size = BookReader.WPF.Utils.SizeCalculator.GetSizeByWorkArea();
            this.Width = size.Width;
            this.Height = size.Height;

            this.Init();
            this.Loaded += MainWindow_Loaded1;
        }
        void MainWindow_Loaded1(object sender, RoutedEventArgs e)
        {

            EnableToolBtn();
        }
        public void Init()
        {
            
            itemHandler = new SelectItemHandler(this);

            // initToolbarAction returns early when the dictionary already has entries, so calling
            // Init again does not throw on duplicate keys from Dictionary.Add.
            this.initToolbarAction();
            // A Graphics for the null window handle reads the screen DPI, which pdfView takes as
            // whole numbers. It is disposed once both values are copied.
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            // Defaults are platform "pc" and a red thin pencil, the same choices
            // ImgRbtWithoutText_Click falls back to through rbt_Red and rbt_samllPen.
            this.pdfView.Platform = "pc";
            this.pdfView.PencilColor = System.Drawing.Color.Red;
            this.pdfView.PencilWidth = PencilWidth.Thin;
            this.pdfView.DpiX = (int)g.DpiX;
            this.pdfView.DpiY = (int)g.DpiY;
            g.Dispose();
            //标注资源注册
            this.pdfView.AddOpenResDelegate("Mark", new OpenResDelegate(OpenRes));
          
            // These handlers are added again on every call to Init; the constructor calls it once.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closed += new EventHandler(MainWindow_Closed);
            this.MouseDown += new MouseButtonEventHandler(MainWindow_MouseDown);
            this.Deactivated += MainWindow_Deactivated;
        }

        private void EnableToolBtn()
        {
            // Only the exact type "0" hides the three import buttons on the bottom, left and right
            // bars; any other value leaves them as laid out.
            if (userInfo.Type == "0")
            {
                this.ImportFile.Visibility = Visibility.Collapsed;
                this.ImportFile_Left.Visibility = Visibility.Collapsed;
                this.ImportFile_Right.Visibility = Visibility.Collapsed;
            }
        }

        //将按钮的单击事件与相关操作关联起来
        private void initToolbarAction()
        {
            if (actionDic.Count > 0)
            {
                return;
            }
            // Keys are the Tag strings of toolbar images and radio buttons. "01" and "901" both
            // switch page mode because Image_MouseDown swaps the tag between them on each click.
            // The "011_0n" keys exist because the hide toggles rewrite sub-button tags to that
            // form while a category is hidden.
            actionDic.Add("01", () => { this.pdfView.SwitchPageMode(); });
            actionDic.Add("901", () => { this.pdfView.SwitchPageMode(); });
            actionDic.Add("02_01", () => { OnAsyncToServerClicked(); });   //到云端
            actionDic.Add("02_02", () => { OnAsyncToLocalClicked(); });   //到本地
            // Insert and import do not act at once. They switch pdfView to "insert" mode and set
            // OnAddResDlg, the delegate that receives the clicked page index and coordinates; its
            // bool result reports whether the insert went ahead.
            actionDic.Add("03", () => { //插入批注
                Util.CommonHelper.CreateMessage("请点击需要添加批注的位置", this, 0);
                this.setToolMode("insert"); this.pdfView.OnAddResDlg = OnInsertAnnotateClicked; });
            actionDic.Add("04", () => { OnEditTopic(); });//编辑专辑
            actionDic.Add("05", () => { OnExportResClicked(); });//导出资源
            actionDic.Add("06", () => { //导入本地资源
                Util.CommonHelper.CreateMessage("请点击需要添加资源的位置", this, 0);
                this.setToolMode("insert"); this.pdfView.OnAddResDlg = OnAddLocalResourceClicked; });
            actionDic.Add("07", () => { this.setToolMode("normal"); this.pdfView.ZoomIn(); });
            actionDic.Add("08", () => { this.setToolMode("normal"); this.pdfView.ZoomOut(); });
            actionDic.Add("full", () => { this.setToolMode("normal"); OnFullScreenClicked(); });
            actionDic.Add("narrow", () => { this.setToolMode("normal"); OnNarrowScreenClicked(); });
            // Pen sub toolbar: 09_01 to 09_04 set the colour and 09_05 to 09_07 set the width.
            // Each one re-enters "ink" mode and installs onInsertInkOrErasePt, so non-textbook
            // pages are refused.
            actionDic.Add("09_01", () => { 
                this.setToolMode("ink"); this.pdfView.PencilColor = Color.Red; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("09_02", () => {
                this.setToolMode("ink"); this.pdfView.PencilColor = Color.Yellow; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("09_03", () => { 
                this.setToolMode("ink"); this.pdfView.PencilColor = Color.Blue; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("09_04", () => { 
                this.setToolMode("ink"); this.pdfView.PencilColor = Color.Gray; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("09_05", () => { 
                this.setToolMode("ink"); this.pdfView.PencilWidth = PencilWidth.Thin; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("09_06", () => { 
                this.setToolMode("ink"); this.pdfView.PencilWidth = PencilWidth.Medium; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("09_07", () => { 
                this.setToolMode("ink"); this.pdfView.PencilWidth = PencilWidth.Thick; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            // 10_01 clears all ink and returns to normal mode; 10_02 to 10_04 pick an eraser
            // radius in "eraser" mode.
            actionDic.Add("10_01", () => { 
                this.setToolMode("normal"); setMainBtnStatus(preBtnTag, "normal"); this.pdfView.ClearInk(); });
            actionDic.Add("10_02", () => { this.setToolMode("eraser"); this.pdfView.EraseWidth = EraseRadiuss.Small; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("10_03", () => { this.setToolMode("eraser"); this.pdfView.EraseWidth = EraseRadiuss.Medium; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("10_04", () => { this.setToolMode("eraser"); this.pdfView.EraseWidth = EraseRadiuss.Large; this.pdfView.OnAddResDlg = onInsertInkOrErasePt; });
            actionDic.Add("11_01", () => { this.OnHideProductAnnotClicked(); });
            actionDic.Add("011_01", () => { this.OnHideProductAnnotClicked(); });
            actionDic.Add("11_02", () => { this.OnHidePCAndroidAnnotClicked(); });
            actionDic.Add("011_02", () => { this.OnHidePCAndroidAnnotClicked(); });
            actionDic.Add("11_03", () => { this.OnHideMarkAnnotClicked(); });
            actionDic.Add("011_03", () => { this.OnHideMarkAnnotClicked(); });
            actionDic.Add("import", () => { this.OnImportResClicked(); });
        }

        //切换工具模式，并恢复画笔、橡皮擦按钮状态
        void setToolMode(string mode)
        {
            // Leaving eraser mode resets the eraser button (10), and leaving ink mode resets the
            // pen button (09). Only the button of the active drawing tool can stay highlighted;
            // mode "normal" resets both.
            if (mode != "eraser")
            {
                setMainBtnStatus("10", "normal");
            }
            if (mode != "ink")
            {
                setMainBtnStatus("09", "normal");
            }
            this.pdfView.ToolMode = mode;
        }
        /// <summary>
        /// UPLOAD_MODE_* values select the branch Ud_DownloadUploadCompleted takes. UPLOAD_SUFFIX
        /// is appended to the Name of the clientRes.json and fdf items so GetObjectKey can tell
        /// them from resource files and drop it again. The UPLOAD_*_TYPE numbers are what
        /// GetUploadType sends and what OnAsyncToLocalClicked reads back from item.Type.
        /// </summary>
        const string UPLOAD_MODE_TO_SERVER = "to_server";
        const string UPLOAD_MODE_TO_LOCAL = "to_local";
        const string UPLOAD_OBJECT_KEY_FIRST_PATH = "user-file";
        const string UPLOAD_SUFFIX = "------1";
        const string CLIENT_JSON_TYPE = "clientjson";
        const string FDF_TYPE = "fdf";
        const int UPLOAD_RES_TYPE = 0;
        const int UPLOAD_JSON_TYPE = 1;
        const int UPLOAD_FDF_TYPE = 2;
        /// <summary>
        /// Set by OnAsyncToServerClicked or OnAsyncToLocalClicked before the engine starts. It is
        /// shared state, so the completion handler sees the mode of the most recently started sync.
        /// </summary>
        string UploadMode = UPLOAD_MODE_TO_LOCAL;//上传模式，有两种：服务端到于本地 、本地到服务端
        /// <summary>
        /// ud holds the running engine. annotModifyInfo and clientJsonFdfAnnotInfos keep the
        /// uploaded set so the completion handler can report exactly what was sent; uploadedCount
        /// is only incremented and logged.
        /// </summary>
        BookObjectDownloadUpload ud = null;
        AnnotModifyInfo annotModifyInfo = null; //增加、删除的资源信息
        List<AnnotInfo> clientJsonFdfAnnotInfos = new List<AnnotInfo>();
        int uploadedCount = 0;//记录上传了几批资源
        Loading uploadLoading = null;
        /// <summary>
        /// Key for the open-book tracking record started in MainWindow_Loaded and ended in
        /// MainWindow_Closed. The format gives 16 digits of local time down to hundredths of a
        /// second.
        /// </summary>
        string TrackID = DateTime.Now.ToString("yyyyMMddHHmmssff");
        /// <summary>
        /// Set from a LoadingEnd message whose content mentions "Audio", and ended by
        /// BtnCloseAudio_Click.
        /// </summary>
        string audioTrackID = string.Empty;
        /// <summary>
        /// Places spTool centred and 50 units above the canvas bottom, and centres the side bars
        /// vertically 20 units above the middle. Example: a 1200 x 800 canvas with spTool 600 wide
        /// and spTool_left 560 high puts spTool at (300, 750) and spTool_left at top (800 - 560) /
        /// 2 - 20 = 100.
        /// </summary>
        private void SetToolBarPosition()
        {
            double mainCanvasH = this.MainCanvas.ActualHeight; double mainCanvasW = this.MainCanvas.ActualWidth;
            double mainToolbarW = this.spTool.ActualWidth;
            double x = (mainCanvasW - mainToolbarW) / 2;
            double y = mainCanvasH;
            Canvas.SetLeft(this.spTool, x);
            Canvas.SetTop(this.spTool, y - 50);
            //目录
            Canvas.SetLeft(this.spCatalog, Canvas.GetLeft(this.spTool_left));
            Canvas.SetTop(this.spCatalog, y - 50);
            y = (mainCanvasH - this.spTool_left.ActualHeight) / 2 - 20;
            Canvas.SetTop(this.spTool_left, y);
            y = (mainCanvasH - this.spTool_right.ActualHeight) / 2 - 20;
            Canvas.SetTop(this.spTool_right, y);
            y = (mainCanvasH - this.spBackForward.ActualHeight) / 2;
            Canvas.SetTop(this.spBackForward, y);
            Canvas.SetTop(this.spBackForwardRight, y);

        }

        #region 快捷工具栏
        /// <summary>
        /// Starts a toolbar drag from its grip image. It closes any open sub toolbar, then copies
        /// the toolbar's size and position and the grip's Tag onto the Thumb rectangle and shows it
        /// on MainCanvas. The MouseUp handler is removed before it is added, so repeated drags
        /// never stack duplicate handlers.
        /// </summary>
        private void spTool_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.hidePreSubToolbar();
            setToolCursor(Cursors.SizeAll);
            this.isToolBarDrag = true;
            try
            {
                this.curMoveToolbar = ((Image)sender).Parent as StackPanel;
                this.curMoveToolbarCopy = this.Thumb;
                this.curMoveToolbarCopy.Width = this.curMoveToolbar.ActualWidth;
                this.curMoveToolbarCopy.Height = this.curMoveToolbar.ActualHeight;
                // The grip's Tag decides in MainCanvas_MouseMove whether the preview hangs from
                // the pointer by its top-left corner ("0") or by its bottom-right corner.
                this.curMoveToolbarCopy.Tag = ((Image)sender).Tag;
                this.curMoveToolbarCopy.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(spTool_MouseUp);
                this.curMoveToolbarCopy.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(spTool_MouseUp);
                double left = Canvas.GetLeft(this.curMoveToolbar);
                // A toolbar anchored by Canvas.Right has a NaN Left, so the preview takes the same
                // Right value.
                if (double.IsNaN(left))
                {
                    Canvas.SetRight(this.curMoveToolbarCopy, Canvas.GetRight(this.curMoveToolbar));
                }
                Canvas.SetLeft(this.curMoveToolbarCopy, left);
                Canvas.SetTop(this.curMoveToolbarCopy, Canvas.GetTop(this.curMoveToolbar));
                this.curMoveToolbarCopy.Visibility = Visibility.Visible;
                this.MainCanvas.Children.Add(this.curMoveToolbarCopy);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Ends a drag and docks the toolbar by drop position, testing the left zone, then bottom,
        /// then right. Example on a 1200 x 800 canvas: a drop at (100, 500) has x &lt; 300 and 800
        /// - 500 &gt; 120, so it goes left. (600, 700) is only 100 from the bottom, so bottom.
        /// (1100, 400) is 100 from the right edge, so right. A drop in none of the zones keeps the
        /// previous toolbar.
        /// </summary>
        private void spTool_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isToolBarDrag)
            {
                Point mp = e.GetPosition(MainCanvas);

                Point tp = new Point(this.MainCanvas.ActualWidth, this.MainCanvas.ActualHeight);
                if (mp.X < 300 && (tp.Y - mp.Y) > 120)
                {
                    this.spTool.Visibility = Visibility.Collapsed;
                    this.spTool_right.Visibility = Visibility.Collapsed;
                    this.spTool_left.Visibility = Visibility.Visible;
                    this.curMoveToolbar = this.spTool_left;
                    // Passing nulls reuses MainCanvas_MouseDown as a reset of the drag flag, the
                    // main button picture and the sub toolbar.
                    MainCanvas_MouseDown(null, null);
                }
                else if ((tp.Y - mp.Y) < 300 && (tp.X - mp.X) > 120 && mp.X > 120)
                {
                    this.spTool_left.Visibility = Visibility.Collapsed;
                    this.spTool_right.Visibility = Visibility.Collapsed;
                    this.spTool.Visibility = Visibility.Visible;
                    this.curMoveToolbar = this.spTool;
                    MainCanvas_MouseDown(null, null);
                }
                else if ((tp.X - mp.X) < 300 && (tp.Y - mp.Y) > 120)
                {
                    this.spTool_left.Visibility = Visibility.Collapsed;
                    this.spTool_right.Visibility = Visibility.Visible;
                    this.spTool.Visibility = Visibility.Collapsed;
                    this.curMoveToolbar = this.spTool_right;
                    MainCanvas_MouseDown(null, null);
                }
                SetToolBarPosition();
            }
            // Runs even when no drag was active, so a plain click on the grip re-shows the current
            // toolbar unless isHiddenBar is set.
            if (this.curMoveToolbar != null && !this.isHiddenBar)
            {
                this.curMoveToolbar.Visibility = Visibility.Visible;
            }
            this.isToolBarDrag = false;
            setToolCursor(Cursors.Arrow);
            try
            {
                if (this.curMoveToolbarCopy != null)
                {
                    this.MainCanvas.Children.Remove(this.curMoveToolbarCopy);
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        /// <summary>
        /// While dragging, keeps the preview under the pointer and turns it to match the dock it
        /// would drop into. It is wider than tall in the bottom zone, taller than wide near either
        /// side, and the original size elsewhere. The zone tests match spTool_MouseUp, and Width
        /// and Height are swapped only when the shape is wrong, so the preview does not flip on
        /// every move.
        /// </summary>
        private void MainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isToolBarDrag)
            {
                Point mousePos = e.GetPosition(this.MainCanvas);
                if (this.curMoveToolbarCopy.Tag != null && this.curMoveToolbarCopy.Tag.ToString() == "0")
                {
                    Canvas.SetLeft(this.curMoveToolbarCopy, mousePos.X);
                    Canvas.SetTop(this.curMoveToolbarCopy, mousePos.Y);
                }
                else
                {
                    Canvas.SetLeft(this.curMoveToolbarCopy, mousePos.X - this.curMoveToolbarCopy.ActualWidth);
                    Canvas.SetTop(this.curMoveToolbarCopy, mousePos.Y - this.curMoveToolbarCopy.ActualHeight);
                }
                Point point = new Point(this.MainCanvas.ActualWidth, this.MainCanvas.ActualHeight);
                double actualWidth = this.curMoveToolbarCopy.Width;
                double actualHeight = this.curMoveToolbarCopy.Height;
                if ((point.Y - mousePos.Y) < 300 && (point.X - mousePos.X) > 120 && mousePos.X > 120)
                {
                    if (actualWidth < actualHeight)
                    {
                        this.curMoveToolbarCopy.Width = actualHeight;
                        this.curMoveToolbarCopy.Height = actualWidth;
                    }
                }
                else if ((mousePos.X < 300 || (point.X - mousePos.X) < 300) && (point.Y - mousePos.Y) > 120)
                {
                    if (actualWidth > actualHeight)
                    {
                        this.curMoveToolbarCopy.Width = actualHeight;
                        this.curMoveToolbarCopy.Height = actualWidth;
                    }
                }
                else
                {
                    this.curMoveToolbarCopy.Width = this.curMoveToolbar.ActualWidth;
                    this.curMoveToolbarCopy.Height = this.curMoveToolbar.ActualHeight;
                }
            }
        }
        //将窗体内主工具条背景颜色恢复
        private void MainCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.isToolBarDrag = false;
            // With INVALID_TAG, setMainBtnStatus returns without touching any picture.
            if (this.preBtnTag != null)
            {
                this.setMainBtnStatus(this.preBtnTag, "normal");
            }
            hidePreSubToolbar();
        }
        #endregion

        #region 标注工具栏事件
        /// <summary>
        /// Hover on a toolbar item: an Image swaps to its "_upon" picture, while an
        /// ImgRbtWithoutText only contributes its tag. A top-level tag (no underscore) that differs
        /// from the open one resets the previous main button before showSubToolbar opens its own
        /// sub toolbar. IsMainToolBar is true only for images directly in spTool, which changes the
        /// index arithmetic in showSubToolbar.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                bool IsMainToolBar = false;
                string tag = null;
                Image img = sender as Image;
                if (img != null)
                {
                    tag = img.Tag as string;
                    // Pictures follow the pattern tb_{tag}_{state}.png with the states normal,
                    // upon and click, so each tag needs those files under Resources/toolbar.
                    img.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + tag + "_upon.png", UriKind.Relative));
                    if ((img.Parent as StackPanel).Name == "spTool")
                    {
                        IsMainToolBar = true;
                    }
                }
                else
                {
                    tag = (sender as ImgRbtWithoutText).Tag as string;
                }
                if (tag.IndexOf("_") < 0 && tag != preBtnTag)
                {
                    setMainBtnStatus(preBtnTag, "normal");
                }
                showSubToolbar(tag, IsMainToolBar);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Restores the normal picture unless itemHandler.IsExist reports the tag, in which case
        /// the hover picture stays.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            string tag = img.Tag as string;
            bool isExist = itemHandler.IsExist(tag);
            if (!isExist)
            {
                img.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + tag + "_normal.png", UriKind.Relative));
            }
            e.Handled = true;
        }
        /// <summary>
        /// Pressing any toolbar image first drops ink or eraser mode. The pen (09) and eraser (10)
        /// buttons keep their picture here, other tags show the hover picture, and the sub-toolbar
        /// handling is the same as on hover.
        /// </summary>
        private void Image_PreviewDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool IsMainToolBar = false;
                if (this.pdfView.ToolMode == "ink" || this.pdfView.ToolMode == "eraser")
                {
                    setMainBtnStatus(preBtnTag, "normal");
                    this.pdfView.ToolMode = "normal";
                }
                Image img = sender as Image;
                string tag = img.Tag as string;
                if (tag != "09" && tag != "10")
                {
                    img.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + tag + "_upon.png", UriKind.Relative));
                }
                if (tag.IndexOf("_") < 0 && tag != preBtnTag)
                {
                    setMainBtnStatus(preBtnTag, "normal");
                }
                if ((img.Parent as StackPanel).Name == "spTool")
                {
                    IsMainToolBar = true;
                }
                showSubToolbar(tag, IsMainToolBar);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Handles a click on a sub-toolbar radio. The tag's action is queued on the dispatcher, so
        /// it runs after this handler returns. For pen radios it then makes sure one colour and one
        /// width are checked, queuing the red (09_01) or thin (09_05) action behind the clicked
        /// one, and unchecks the eraser radios. Any other radio unchecks the pen radios. Example:
        /// clicking yellow with no width checked queues 09_02 then 09_05, leaving ink mode with
        /// yellow and thin.
        /// </summary>
        private void ImgRbtWithoutText_Click(object sender, RoutedEventArgs e)
        {
            string tag = null;
            ImgRbtWithoutText img = sender as ImgRbtWithoutText;
            tag = img.Tag as string;
            if (actionDic.ContainsKey(tag))
            {
                Action action = actionDic[tag];
                if (action != null) //执行其定义的相关操作
                {
                    this.Dispatcher.BeginInvoke(action);//方法执行
                }
            }
            if (img.GroupName == "colors" || img.GroupName == "pens")
            {
                bool pencheck = false, colorcheck = false;
                foreach (var child in this.spTool09.Children)
                {
                    if ((child as ImgRbtWithoutText) != null)
                    {
                        var tmpImg = (child as ImgRbtWithoutText);
                        if (tmpImg.GroupName == "colors"  && tmpImg.IsChecked == true)
                        {
                            colorcheck = true;
                        }
                        if (tmpImg.GroupName == "pens" && tmpImg.IsChecked == true)
                        {
                            pencheck = true;
                        }
                    }
                }
                if (!pencheck)
                {
                    this.rbt_samllPen.IsChecked = true;
                    Action action = actionDic["09_05"];
                    if (action != null) //执行其定义的相关操作
                    {
                        this.Dispatcher.BeginInvoke(action);//方法执行
                    }
                }
                if (!colorcheck)
                {
                    this.rbt_Red.IsChecked = true;
                    Action action = actionDic["09_01"];
                    if (action != null) //执行其定义的相关操作
                    {
                        this.Dispatcher.BeginInvoke(action);//方法执行
                    }
                }
                foreach (var child in this.spTool10.Children)
                {
                    if ((child as ImgRbtWithoutText) != null)
                    {
                        (child as ImgRbtWithoutText).IsChecked = false;
                    }
                }
            }
            else
            {
                foreach (var child in this.spTool09.Children)
                {
                    if ((child as ImgRbtWithoutText) != null)
                    {
                        (child as ImgRbtWithoutText).IsChecked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Handles a click on a main or side toolbar image. It closes the catalog, clears the item
        /// selection, shows the click picture and queues the tag's action. The page-mode button
        /// flips its Tag between "01" and "901" before the lookup, so picture and tooltip already
        /// describe the other mode, and both tags run SwitchPageMode.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                ShowOrHideBookCatalog(false);
                this.itemHandler?.ClearSelect(null, null);
                string tag = null;
                Image img = sender as Image;
                if (img.Tag.ToString() == "901")
                {
                    img.Tag = "01"; img.ToolTip = "双页模式";
                }
                else if (img.Tag.ToString() == "01")
                {
                    img.Tag = "901"; img.ToolTip = "单页模式";
                }
                tag = img.Tag as string;
                img.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + tag + "_click.png", UriKind.Relative));
                // Only the pen and eraser buttons keep their sub-toolbar radios checked. Every
                // other click clears both groups, so no old drawing choice stays shown.
                if (tag != "09" && tag != "10") //清除其子工具条选项
                {
                    foreach (var child in this.spTool09.Children)
                    {
                        if ((child as ImgRbtWithoutText) != null)
                        {
                            (child as ImgRbtWithoutText).IsChecked = false;
                        }
                    }
                    foreach (var child in this.spTool10.Children)
                    {
                        if ((child as ImgRbtWithoutText) != null)
                        {
                            (child as ImgRbtWithoutText).IsChecked = false;
                        }
                    }
                }
                if (actionDic.ContainsKey(tag))
                {
                    Action action = actionDic[tag];
                    if (action != null) //执行其定义的相关操作
                    {
                        this.Dispatcher.BeginInvoke(action);//方法执行
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void PdfView_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region 目录
        BookCatalog popCatalog = null;
        /// <summary>
        /// Builds the catalog pop-up on first use from pdfView's catalog, anchored to spCatalog,
        /// and keeps it in MainCanvas for reuse. Tool mode is set to normal before the catalog is
        /// shown.
        /// </summary>
        private void Catalog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Image_MouseEnter(sender, e);
            if (this.popCatalog == null)
            {
                this.popCatalog = new BookCatalog(pdfView.GetBookCatalog(), spCatalog);
                this.popCatalog.CatalogSelectedChanged += PopCatalog_CatalogSelectedChanged;
                this.MainCanvas.Children.Add(this.popCatalog);
            }
            this.Activate();
            this.pdfView.ToolMode = "normal";
            ShowOrHideBookCatalog(true);
        }
        /// <summary>
        /// After a click the image shows its hover picture again, since the pointer is still over
        /// it.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                string tag = img.Tag as string;
                img.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + tag + "_upon.png", UriKind.Relative));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Hovering over the catalog button opens the catalog the same way a click does, creating
        /// it on first use.
        /// </summary>
        private void ImageCatalog_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Image_MouseEnter(sender, e);
            //弹出目录 目录单击事件
            if (this.popCatalog == null)            {
                this.popCatalog = new BookCatalog(pdfView.GetBookCatalog(), spCatalog);
                this.popCatalog.CatalogSelectedChanged += PopCatalog_CatalogSelectedChanged;
                this.MainCanvas.Children.Add(this.popCatalog);
 
            }
            Activate();
            this.pdfView.ToolMode = "normal";
            ShowOrHideBookCatalog(true);
            
        }
        #endregion

        #region 方法
        /// <summary>
        /// Closes the open sub toolbar named "spTool" + tag. Three-character tags such as "011" or
        /// "901" use their last two digits, so they find spTool11 and spTool01. The main button
        /// keeps its highlight while ink or eraser mode is on, so the active drawing tool stays
        /// marked. preBtnTag is then reset, so no sub toolbar counts as open.
        /// </summary>
        void hidePreSubToolbar() //关闭定义的子菜单
        {
            string subToolName = "spTool" + preBtnTag;
            if (preBtnTag.Length == 3)
            {
                subToolName = "spTool" + preBtnTag.Substring(1, 2);
            }
            if (!string.IsNullOrEmpty(subToolName))
            {
                UIElement preTool = this.FindName(subToolName) as UIElement;
                if (preTool != null)
                {
                    preTool.Visibility = Visibility.Hidden;
                }
            }
            if (this.pdfView.ToolMode != "ink" && this.pdfView.ToolMode != "eraser")
            {
                setMainBtnStatus(preBtnTag, "normal");//主菜单按钮状态更正
            }
            preBtnTag = INVALID_TAG;
        }
        /// <summary>
        /// For a top-level numeric tag it closes the old sub toolbar, records the tag and places
        /// the matching panel next to whichever toolbar is visible; a tag without a panel resets
        /// preBtnTag. The tag number becomes a button slot that depends on user type and toolbar.
        /// Example: user type "1", tag "09" on spTool gives 10 because 9 &gt; 5, then horizontal
        /// placement subtracts one for tags above 2, so the panel's left is spTool's left plus 8
        /// button widths. Tags with an underscore only highlight themselves through
        /// setMainBtnStatus.
        /// </summary>
        void showSubToolbar(string tag, bool IsMainToolBar) //子菜单显示
        {
            if (tag.IndexOf("_") < 0)
            {
                hidePreSubToolbar();
                int index;//确定其在主工具条中位置
                // Non-numeric tags such as "full" or "narrow" have no sub toolbar and leave
                // preBtnTag as the INVALID_TAG that hidePreSubToolbar just set.
                if (!int.TryParse(tag, out index))
                {
                    return;
                }
                preBtnTag = tag;
                string subToolName = "spTool" + tag;
                if (tag.Length == 3)
                {
                    subToolName = "spTool" + tag.Substring(1, 2);
                }
                UIElement curTool = this.FindName(subToolName) as UIElement;
                if (curTool != null)
                {
                    try
                    {
                        // For users whose trimmed type is not "1", tags 03 and 04 move up one slot
                        // on every bar, and tags 07 to 11 move up one slot on the side bars only.
                        // For type "1", tags above 5 move down one slot on spTool.
                        if (userInfo.Type.Trim() != "1")
                        {
                            if (index == 3 || index == 4)
                            {
                                index--;
                            }
                            else if (index >= 7 && index <= 11 && !IsMainToolBar)
                            {
                                index--;
                            }
                        }
                        else
                        {
                            if (index > 5)
                            {
                                if (IsMainToolBar)
                                { index = index + 1; }
                            }

                        }
                        if (this.spTool.Visibility == Visibility.Visible)//显示横向子菜单
                        {
                            // Buttons are treated as squares: the bar's height is the button
                            // width, and the panel sits one button height plus 2 units above the
                            // bar.
                            double width = this.spTool.ActualHeight;
                            double height = width;
                            double top = Canvas.GetTop(this.spTool) - height - 2;
                            Canvas.SetTop(curTool, top);
                            if (int.Parse(tag) > 2) { index--; }
                            Canvas.SetLeft(curTool, Canvas.GetLeft(this.spTool) + (index - 1) * width);
                        }
                        else if (this.spTool_left.Visibility == Visibility.Visible)//显示左侧竖向子菜单
                        {
                            double width = this.spTool_left.ActualWidth;
                            double height = width;
                            // Side bars stack buttons vertically, so the panel's top sits half a
                            // button above the slot index. Example: type "0", tag "09" on the left
                            // bar gives index 8 and top = bar top + 7.5 button heights, with the
                            // panel 2 units right of the bar.
                            double left = Canvas.GetTop(this.spTool_left) + (height) * (index - 0.5);
                            Canvas.SetTop(curTool, left);
                            Canvas.SetLeft(curTool, Canvas.GetLeft(this.spTool_left) + 2 + width);
                        }
                        else //右侧竖向子菜单
                        {
                            double width = this.spTool_right.ActualWidth;
                            double height = width;
                            double left = Canvas.GetTop(this.spTool_right) + (height) * (index - 0.5);
                            Canvas.SetTop(curTool, left);
                            // Left is cleared so that Canvas.Right positions the panel beside the
                            // right-hand bar.
                            Canvas.SetLeft(curTool, double.NaN);
                            Canvas.SetRight(curTool, Canvas.GetRight(this.spTool_right) + 2 + width);
                        }

                        curTool.Visibility = Visibility.Visible;//调至顶部显示
                    }
                    catch (Exception ex)
                    { logger.Error(ex); }
                }
                else
                {
                    preBtnTag = INVALID_TAG;
                }
            }
            else
            {
                setMainBtnStatus(tag, "upon");
            }
        }

        /// <summary>
        /// 设置主标注条按钮状态
        /// </summary>
        /// <param name="tag">操作标签</param>
        /// <param name="status">状态：normal/upon/click</param>
        public void setMainBtnStatus(string tag, string status)
        {
            // Maps a tag to spTool children. The part before an underscore gives the main index,
            // with a three-character "011" cut to "11", and indexes above 5 get plus one. The part
            // after the underscore gives the child index in panel spTool{n}. Example: "10_02"
            // updates spTool.Children[11] and spTool10.Children[2] to the given status. A tag that
            // does not parse returns without any change.
            int mainIndex = 0;  //主标注条坐标
            int subIndex = -1; //子标注条坐标
            string tempTag = tag;
            if (tag.IndexOf("_") < 0)
            {
                if (!int.TryParse(tag, out mainIndex))
                {
                    return;
                }
            }
            else
            {
                string[] strs = tag.Split('_');
                tag = strs[0];
                if (tag.Length == 3)
                {
                    tag = tag.Substring(1, 2); //隐藏状态的"011"对应子菜单spTool11
                }
                if (!int.TryParse(tag, out mainIndex))
                {
                    return;
                }
                if (!int.TryParse(strs[1], out subIndex))
                {
                    return;
                }
            }
            // Slots above 5 sit one child further in spTool: tag 11 maps to Children[12], the same
            // child the hide toggles rewrite.
            if (mainIndex > 5)
            {
                mainIndex = mainIndex + 1;
            }
            Image img = this.spTool.Children[mainIndex] as Image;
            if (img == null)
            {
                return;
            }
            // The main picture uses the image's current Tag rather than the given tag, so a
            // hidden-category button tagged "011" keeps its own picture set.
            img.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + img.Tag.ToString() + "_" + status + ".png", UriKind.Relative));
            if (subIndex != -1)
            {
                Image subImg = (this.FindName("spTool" + tag) as StackPanel).Children[subIndex] as Image;
                if (subImg != null)
                {
                    subImg.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_" + tempTag + "_" + status + ".png", UriKind.Relative));
                }
            }
        }
        void setToolCursor(Cursor cursor)
        {
            this.spTool_left.Cursor = cursor;
            this.spTool_right.Cursor = cursor;
            this.spTool.Cursor = cursor;
        }
        /// <summary>
        /// 窗体全屏操作
        /// </summary>
        void OnFullScreenClicked()
        {
            // Hides the custom title bar and maximises, then flips child 13 of each toolbar to the
            // "narrow" button so the next click restores.
            this.gridTitleBar.Visibility = Visibility.Collapsed;
            this.btnRestore.Visibility = Visibility.Visible;
            this.btnMax.Visibility = Visibility.Collapsed;
            WindowState = WindowState.Maximized;
            SetFullImage(spTool);
            SetFullImage(spTool_left);
            SetFullImage(spTool_right);
        }
        /// <summary>
        /// Reverses OnFullScreenClicked: the title bar comes back, the window state returns to
        /// normal and child 13 of each toolbar goes back to the "full" button.
        /// </summary>
        void OnNarrowScreenClicked()
        {
            this.gridTitleBar.Visibility = Visibility.Visible;
            this.btnMax.Visibility = Visibility.Visible;
            this.btnRestore.Visibility = Visibility.Collapsed;
            WindowState = WindowState.Normal;
            SetNarrowImage(spTool);
            SetNarrowImage(spTool_left);
            SetNarrowImage(spTool_right);
        }

        /// <summary>
        /// Callback for import-local-resource mode. Pages where GetBookPageIndex gives -100000 (the
        /// same test IsTextbookPage uses) or that have no chapter id are refused. Otherwise one
        /// file is chosen, copied into the book's res folder and added as annotations at the
        /// clicked book page and point. Any exception is logged and reported as false.
        /// </summary>
        bool OnAddLocalResourceClicked(int pageindex, int cX, int cY)
        {
            int bookPageIndex = this.pdfView.GetBookPageIndex(pageindex);
            string chapterId = this.pdfView.GetChapterId(pageindex);
            if (bookPageIndex == -100000 || string.IsNullOrEmpty(chapterId))
            {
                Util.CommonHelper.CreateMessage("当前页面不是教材内容，无法加入用户资源", this, 0);
                return false;
            }
            this.pdfView.ToolMode = "normal";
            string annotId = "";
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Multiselect = false;
                dialog.Title = "请选择文件";
                dialog.RestoreDirectory = true;
                // The picture filter also accepts .jpe; GetAnnotInfos groups files as pictures by
                // the same five extensions.
                dialog.Filter = "图片(*.jpg;*.jpeg;*.png;*.gif)|*.jpg;*.jpeg;*.jpe;*.png;*.gif" + "|视频文件(*.mp4)|*.mp4;" + "|音频文件(*.mp3)|*.mp3" + "|word文档(*.doc;*.docx)|*.doc;*.docx" + "|PPT文档(*.ppt;*.pptx)|*.ppt;*.pptx" + "|Excel文档(*.xls;*.xlsx)|*.xls;*.xlsx" + "|文本文档(*.txt;)|*.txt;";
                
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (dialog.FileNames.Length == 0)
                    {
                        return false;
                    }
                    List<AnnotInfo> annotInfos = GetAnnotInfos(dialog.FileNames, pageindex);
                    foreach (AnnotInfo annotInfo in annotInfos)
                    {
                        // GetAnnotInfos fills PageIndex with the current book page and X, Y with
                        // 0; these lines replace them with the clicked page and point.
                        annotInfo.PageIndex = bookPageIndex;
                        annotInfo.X = cX;
                        annotInfo.Y = cY;
                        this.pdfView.AddAnnot(annotInfo, ref annotId);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Toggles embedded product resources. SetHideItemsBtnStatus shows or hides them in
        /// pdfView, then the sub-button tag flips between "11_01" and "011_01", and child 12 of all
        /// three toolbars becomes "011" while hidden. The main buttons return to "11" only when no
        /// sub-button in spTool11 slots 1 to 3 still has a tag starting with "0". Example: hide
        /// products and marks, then show products: slot 3 is still "011_03", so the main buttons
        /// stay "011".
        /// </summary>
        void OnHideProductAnnotClicked()
        {
            this.showProductAnnot = !this.showProductAnnot;
            // Called before the tags change, so it resets the parent pictures from the old tag.
            SetHideItemsBtnStatus(1, showProductAnnot, "product", null, "内嵌资源");
            try
            {
                var subBtn = spTool11.Children[1] as Image;
                var leftBtn = spTool_left.Children[12] as Image;
                var mainBtn = spTool.Children[12] as Image;
                var rightBtn = spTool_right.Children[12] as Image;
                if (showProductAnnot)
                {
                    subBtn.Tag = "11_01";
                    subBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_01_normal.png", UriKind.Relative));
                    subBtn.ToolTip = "隐藏内嵌资源";
                    bool hasData = false;
                    for (int i = 1; i <= 3; i++)
                    {
                        if ((spTool11.Children[i] as Image).Tag.ToString().StartsWith("0"))
                        {
                            hasData = true; break;
                        }
                    }
                    if (!hasData)
                    {
                        leftBtn.Tag = "11";
                        mainBtn.Tag = "11"; mainBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                        rightBtn.Tag = "11"; rightBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                        leftBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                    }
                    // resOpenHelper may be null; when present, its hide flag is kept in step with
                    // this toggle.
                    if (pdfView.resOpenHelper != null)
                    {
                        pdfView.resOpenHelper.iSHideResources = false;
                    }
                }
                else
                {
                    subBtn.Tag = "011_01";
                    subBtn.ToolTip = "显示内嵌资源";
                    leftBtn.Tag = "011";
                    mainBtn.Tag = "011";
                    rightBtn.Tag = "011";
                    subBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_01_normal.png", UriKind.Relative));
                    leftBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    rightBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    mainBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    if (pdfView.resOpenHelper != null)
                    {
                        pdfView.resOpenHelper.iSHideResources = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Same toggle as OnHideProductAnnotClicked, for user-added resources: platform "pc"
        /// limited to the listed type names, sub-button slot 2 and resOpenHelper.iSHideMResources.
        /// </summary>
        void OnHidePCAndroidAnnotClicked()
        {
            List<string> msTypes = new List<string>() { "Other", "Word", "Pdf", "Ppt", "Txt", "Image", "Pics", "Audio", "Video" };
            this.showPCAndroidAnnot = !this.showPCAndroidAnnot;
            SetHideItemsBtnStatus(2, showPCAndroidAnnot, "pc", msTypes, "自主添加资源");
            try
            {
                var subBtn = spTool11.Children[2] as Image;
                var leftBtn = spTool_left.Children[12] as Image;
                var mainBtn = spTool.Children[12] as Image;
                var rightBtn = spTool_right.Children[12] as Image;
                if (showPCAndroidAnnot)
                {
                    subBtn.Tag = "11_02";
                    subBtn.ToolTip = "隐藏自主添加资源";
                    subBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_02_normal.png", UriKind.Relative));
                    bool hasData = false;
                    for (int i = 1; i <= 3; i++)
                    {
                        if ((spTool11.Children[i] as Image).Tag.ToString().StartsWith("0"))
                        {
                            hasData = true; break;
                        }
                    }
                    if (!hasData)
                    {
                        leftBtn.Tag = "11";
                        mainBtn.Tag = "11"; mainBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                        rightBtn.Tag = "11"; rightBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                        leftBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                    }

                    if (pdfView.resOpenHelper != null)
                    {
                        pdfView.resOpenHelper.iSHideMResources = false;
                    }
                }
                else
                {
                    subBtn.Tag = "011_02";
                    subBtn.ToolTip = "显示自主添加资源";
                    leftBtn.Tag = "011";
                    mainBtn.Tag = "011"; mainBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    rightBtn.Tag = "011"; rightBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    leftBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    subBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_02_normal.png", UriKind.Relative));
                    if (pdfView.resOpenHelper != null)
                    {
                        pdfView.resOpenHelper.iSHideMResources = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Same toggle for notes: only type "Mark" on platform "pc", sub-button slot 3 and
        /// resOpenHelper.iSHideMark.
        /// </summary>
        void OnHideMarkAnnotClicked()
        {
            List<string> msTypes = new List<string>() { "Mark" };
            this.showMarkAnnot = !this.showMarkAnnot;
            SetHideItemsBtnStatus(3, showMarkAnnot, "pc", msTypes, "标注");
            try
            {
                var subBtn = spTool11.Children[3] as Image;
                var leftBtn = spTool_left.Children[12] as Image;
                var mainBtn = spTool.Children[12] as Image;
                var rightBtn = spTool_right.Children[12] as Image;
                if (showMarkAnnot)
                {
                    subBtn.Tag = "11_03";
                    subBtn.ToolTip = "隐藏批注";
                    subBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_03_normal.png", UriKind.Relative));
                    bool hasData = false;
                    for (int i = 1; i <= 3; i++)
                    {
                        if ((spTool11.Children[i] as Image).Tag.ToString().StartsWith("0"))
                        {
                            hasData = true; break;
                        }
                    }
                    if (!hasData)
                    {
                        leftBtn.Tag = "11";
                        mainBtn.Tag = "11"; mainBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                        rightBtn.Tag = "11"; rightBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                        leftBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_11_upon.png", UriKind.Relative));
                    }
                    if (pdfView.resOpenHelper != null)
                    {
                        pdfView.resOpenHelper.iSHideMark = false;
                    }
                }
                else
                {
                    subBtn.Tag = "011_03";
                    subBtn.ToolTip = "显示批注";
                    leftBtn.Tag = "011";
                    mainBtn.Tag = "011"; mainBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    rightBtn.Tag = "011"; rightBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    leftBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_normal.png", UriKind.Relative));
                    subBtn.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_011_03_normal.png", UriKind.Relative));
                    if (pdfView.resOpenHelper != null)
                    {
                        pdfView.resOpenHelper.iSHideMark = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }


        /// <summary>
        /// Shows or hides annotations in pdfView for a platform and a type list (null in the
        /// product case). It sets the sub-button tooltip to the next action and resets to normal
        /// the parent picture of that sub-button on all three toolbars. Tool mode goes to normal
        /// either way.
        /// </summary>
        void SetHideItemsBtnStatus(int itemIndex, bool show, string platform, List<string> atypes, string sufText)
        {
            string txt = "";
            if (show)
            {
                this.pdfView.ToolMode = "normal";
                this.pdfView.ShowAnnot(platform, atypes);
                txt = "隐藏" + sufText;
            }
            else
            {
                this.pdfView.ToolMode = "normal";
                this.pdfView.HideAnnot(platform, atypes);
                txt = "显示" + sufText;
            }
            Image img = spTool11.Children[itemIndex] as Image;
            img.ToolTip = txt;
            // SetParentItemImage takes the tag part before the underscore, so "11_01" resets
            // images tagged "11" and "011_01" resets those tagged "011".
            SetParentItemImage(spTool, img.Tag.ToString(), "normal");
            SetParentItemImage(spTool_left, img.Tag.ToString(), "normal");
            SetParentItemImage(spTool_right, img.Tag.ToString(), "normal");
        }

        //分享资源
        private void OnShareResourcesClicked()
        {
            // Opens the share dialog filled with the current page, book, chapter and the user's
            // classes; errors are only logged.
            this.pdfView.ToolMode = "normal";
            try
            {
                BookReader.WPF.Dialog.ShareResources dialog = this.dialog.GetShareResources();
                dialog.Page = this.pdfView.GetCurPageIndex();
                dialog.BookId = this.BookInfo.Id;
                dialog.ChapterId = this.pdfView.GetChapterId();
                dialog.GradeClasses = userInfo.GradeClasses;
                dialog.Show();

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Builds the cloud upload list from the pending changes. It holds clientRes.json whenever
        /// anything was added or removed, every added non-Mark resource file, and the user's fdf
        /// file if it exists on disk. Each object goes to the application bucket under
        /// GetObjectKey's path. An empty list shows a toast; otherwise a loading dialog opens and
        /// the engine runs, with the result handled in Ud_DownloadUploadCompleted.
        /// </summary>
        private void OnAsyncToServerClicked()
        {
            UploadMode = UPLOAD_MODE_TO_SERVER;
            annotModifyInfo = BookCore.Util.AnnotInfoUtil.Instance.GetAnnotModifyInfo();
            this.clientJsonFdfAnnotInfos.Clear();
            this.uploadedCount = 0;
            BookObject bookObject = new BookObject();
            List<Util.Download.Entity.BookObject> cloudBookObjects = new List<BookObject>();
            // Mark annotations have no file of their own and are skipped in the loop below; the
            // config file is queued whenever the change set is not empty.
            if (annotModifyInfo.AnnotInfos.Count > 0 || annotModifyInfo.RemovedIds.Count > 0)
            {
                AnnotInfo annotInfo = new AnnotInfo();
                annotInfo.Id = "clientRes.json";
                annotInfo.Name = "clientRes.json" + UPLOAD_SUFFIX;
                annotInfo.Type = CLIENT_JSON_TYPE;
                this.clientJsonFdfAnnotInfos.Add(annotInfo);
                bookObject = new BookObject();
                bookObject.UserData = annotInfo;
                bookObject.ObsInfo = new Util.Download.Entity.ObsInfo();
                bookObject.ObsInfo.BucketName = ObsConstant.ApplicationBucketName;
                // Example: user "u1" and book "b1" give key "user-file/u1/b1/clientRes.json",
                // since GetObjectKey drops UPLOAD_SUFFIX.
                bookObject.ObsInfo.ObjectKey = GetObjectKey(userInfo.Id, this.BookInfo.Id, annotInfo.Name);
                bookObject.ObsInfo.DownloadUploadFile = BookCore.Util.Util.GetBookResConfigFilePath(this.pdfView.GetBookFolder(), "pc", userInfo.UserName);
                cloudBookObjects.Add(bookObject);
            }
            foreach (AnnotInfo annotInfo in annotModifyInfo.AnnotInfos)
            {
                if (annotInfo.Type == "Mark") continue;
                bookObject = new Util.Download.Entity.BookObject();
                bookObject.UserData = annotInfo;
                bookObject.ObsInfo = new Util.Download.Entity.ObsInfo();
                bookObject.ObsInfo.BucketName = ObsConstant.ApplicationBucketName;
                bookObject.ObsInfo.ObjectKey = GetObjectKey(userInfo.Id, this.BookInfo.Id, annotInfo.Name);
                bookObject.ObsInfo.DownloadUploadFile = BookCore.Util.Util.GetBookResFilePath(this.pdfView.GetBookFolder(), "pc", userInfo.UserName, annotInfo.Name);
                cloudBookObjects.Add(bookObject);
            }
            // The fdf file is uploaded whenever it exists, even when no annotation changed.
            string fdFileName = BookCore.Util.Util.GetFDFilePath(this.pdfView.GetBookFolder(), userInfo.UserName, userInfo.Id);
            if (System.IO.File.Exists(fdFileName))
            {
                AnnotInfo annotInfo = new AnnotInfo();
                annotInfo.Id = userInfo.Id + ".fdf";
                annotInfo.Name = userInfo.Id + ".fdf"+ UPLOAD_SUFFIX;
                annotInfo.Type = FDF_TYPE;
                this.clientJsonFdfAnnotInfos.Add(annotInfo);
                bookObject = new BookObject();
                bookObject.UserData = annotInfo;
                bookObject.ObsInfo = new Util.Download.Entity.ObsInfo();
                bookObject.ObsInfo.BucketName = ObsConstant.ApplicationBucketName;
                bookObject.ObsInfo.ObjectKey = GetObjectKey(userInfo.Id, this.BookInfo.Id, annotInfo.Name);
                bookObject.ObsInfo.DownloadUploadFile = fdFileName;
                cloudBookObjects.Add(bookObject);
            }
            if (cloudBookObjects.Count > 0)
            {
                uploadLoading = dialog.GetLoading();
                uploadLoading.LoadingInfo = "正在同步到云端";
                uploadLoading.CompleteInfo = "同步到云端成功";
                uploadLoading.Show();
                ud = BookDownloadEngine.CreateBookObjectUploadWithoutProgressReport("res_upload", cloudBookObjects);
                ud.DownloadUploadCompleted +=
                    new DownloadUploadCompletedDelegate(this.Ud_DownloadUploadCompleted);
                ud.Start();
            }
            else
            {
                Controls.Toast.Show(MainCanvas, "暂无同步到云端的数据！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
            }
        }

        /// <summary>
        /// Completion handler for both sync directions, chosen by UploadMode; UI work is queued
        /// through Dispatcher.BeginInvoke. For a finished upload it reports every sent item to the
        /// BookShare API in one AddAsync call. On success it clears the pending added and removed
        /// ids and stores the returned modified stamp, so the next upload sends only newer changes.
        /// A failed or cancelled upload closes the dialog and asks the user to retry.
        /// </summary>
        void Ud_DownloadUploadCompleted(object sender, DownloadUploadCompletedEventArgs args)
        {
            string errMsg = "";
            if (UploadMode == UPLOAD_MODE_TO_SERVER)//到服务端
            {
                // Removals alone still pass this check, since they put clientRes.json into
                // clientJsonFdfAnnotInfos.
                if (this.annotModifyInfo.AnnotInfos.Count <= 0 && this.clientJsonFdfAnnotInfos.Count <= 0)
                {
                    return;
                }
                long modified = -1;
                this.uploadedCount++;
                if (args.State == DownloadUploadCompleteState.BookCompleted)
                {
                    this.Dispatcher.BeginInvoke((Action)(()=>
                    {
                        uploadLoading.Close();
                    }));
                    Console.WriteLine("-------upload count--" + this.uploadedCount + " annot count " + (this.annotModifyInfo.AnnotInfos.Count + this.clientJsonFdfAnnotInfos.Count).ToString() + "-----" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
                    List<BookAsyncItem> items = new List<BookAsyncItem>();
                    foreach (AnnotInfo annotInfo in this.annotModifyInfo.AnnotInfos)
                    {
                        if (annotInfo.Type == "Mark") continue;
                        // Each added resource is reported by file name without extension plus its
                        // extension, with GetUploadType's number, which OnAsyncToLocalClicked
                        // later reads from item.Type. Example: "abc.png" gives "abc" and ".png"
                        // with type 0.
                        BookAsyncItem item = new BookAsyncItem(this.BookInfo.Id, this.annotModifyInfo.Modified,"",string.IsNullOrEmpty(annotInfo.Name)?null: Path.GetFileNameWithoutExtension(annotInfo.Name), null, Path.GetExtension(annotInfo.Name),GetUploadType( annotInfo.Type), userInfo.Id, null);
                        items.Add(item);
                    }
                    foreach (AnnotInfo annotInfo in this.clientJsonFdfAnnotInfos)
                    {
                        
                        // clientRes.json and the fdf file carry no name here, only their extension
                        // and type 1 or 2.
                        BookAsyncItem item = new BookAsyncItem(this.BookInfo.Id, this.annotModifyInfo.Modified, "",null, null, Path.GetExtension(annotInfo.Name), GetUploadType(annotInfo.Type), userInfo.Id, null);
                        items.Add(item);
                    }
                    foreach (string resID in this.annotModifyInfo.RemovedIds)
                    {
                        // Removed resources are sent by id, with 1 where the other items pass
                        // null; OnAsyncToLocalClicked skips items whose Status is 1.
                        BookAsyncItem item = new BookAsyncItem(this.BookInfo.Id, this.annotModifyInfo.Modified, "", resID,  1, null, 0, userInfo.Id, null);
                        items.Add(item);
                    }
                    // AddAsync runs synchronously in this handler and returns the new modified
                    // stamp through its out parameter.
                    if (!Util.Http.HttpEngine.BookShareApi.AddAsync(items, out modified, out errMsg))
                    {
                        logger.Error("BookShareApi.AddAsync error " + errMsg);
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Controls.Toast.Show(MainCanvas, "同步到云端失败，请重试！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                        }));
                        return;
                    }
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        BookCore.Util.AnnotInfoUtil.Instance.RemoveAnnotModifyRemovedds();
                        BookCore.Util.AnnotInfoUtil.Instance.RemoveAnnotModifyAddIds();
                        BookCore.Util.AnnotInfoUtil.Instance.SetModified(modified);
                        Controls.Toast.Show(MainCanvas, "同步到云端成功！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                    }));
                    
                }
                else if (args.State == DownloadUploadCompleteState.Exception || args.State == DownloadUploadCompleteState.Cancelled)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        uploadLoading.Close();
                        Controls.Toast.Show(MainCanvas, "同步到云端失败，请重试！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                    }));
                }
            }
            else
            {
                // Download branch: the PDF view is reloaded both when the download completed and
                // when it threw, so files already written appear. A cancelled download has no
                // branch here.
                if (args.State == DownloadUploadCompleteState.BookCompleted)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        uploadLoading.Close();
                        this.pdfView.Reload();
                        CommonHelper.CreateMessage("同步到本地成功！", this, 0);
                    }));
                }
                else if (args.State == DownloadUploadCompleteState.Exception)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        uploadLoading.Close();
                        this.pdfView.Reload();
                        CommonHelper.CreateMessage("同步到本地失败！", this, 0);
                    }));
                }
            }
        }
        /// <summary>
        /// Asks the BookShare API for items changed since the stored modified stamp (0 when none is
        /// stored), passing the locally removed ids. It then downloads each usable item over its
        /// local file. Items are skipped when marked deleted (Status 1), when their path ends in
        /// ".", is empty or lacks "user-file", or when their type is not 0, 1 or 2. The object key
        /// is the path from "user-file" on; example: ".../user-file/u1/b1/x.png" gives key
        /// "user-file/u1/b1/x.png" and local name "x.png".
        /// </summary>
        private void OnAsyncToLocalClicked()
        {
                UploadMode = UPLOAD_MODE_TO_LOCAL;
                annotModifyInfo = BookCore.Util.AnnotInfoUtil.Instance.GetAnnotModifyInfo();
                string errMsg = "";
                List<BookAsyncItem> items = new List<BookAsyncItem>();
                BookAsyncFindParam param = new BookAsyncFindParam();
                param.UserId = userInfo.Id;
                param.BookId = this.BookInfo.Id;
                param.Modified = annotModifyInfo.Modified == null ? 0 : annotModifyInfo.Modified.Value;
                param.ResIds = annotModifyInfo.RemovedIds;
                if (!Util.Http.HttpEngine.BookShareApi.ListAsync(param, out items, out errMsg))
                {
                    logger.Error("BookShareApi.ListAsync error " + errMsg);
                    Controls.Toast.Show(MainCanvas, "同步到本地失败，请重试！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                    return;
                }
                BookObject bookObject = null;
                List<Util.Download.Entity.BookObject> localBookObjects = new List<BookObject>();
                foreach (BookAsyncItem item in items)
                {
                    if (item.Status == 1) continue;//删除的不处理
                    if(item.Path != null && item.Path.EndsWith(".")) //客户端添加的用于记录删除文件个数
                    {
                        continue;
                    }
                    if(string.IsNullOrEmpty(item.Path))
                    {
                        logger.Warn("the path is empty");
                        continue;
                    }
                    int index = item.Path.IndexOf(UPLOAD_OBJECT_KEY_FIRST_PATH);
                    if (index<0)
                    {
                        logger.Warn("the path " + item.Path + " does not contain " + UPLOAD_OBJECT_KEY_FIRST_PATH);
                        continue;
                    }
                    bookObject = new BookObject();
                    bookObject.UserData = item;
                    bookObject.ObsInfo = new Util.Download.Entity.ObsInfo();
                    bookObject.ObsInfo.BucketName = ObsConstant.ApplicationBucketName;
                    bookObject.ObsInfo.ObjectKey = item.Path.Substring(index);
                    string resName = Path.GetFileName(bookObject.ObsInfo.ObjectKey);
                    // The type picks the target: 0 a resource file named like the key, 1 the
                    // user's clientRes config, 2 the user's fdf file.
                    if (item.Type.GetValueOrDefault() == UPLOAD_RES_TYPE)
                    {
                        bookObject.ObsInfo.DownloadUploadFile = BookCore.Util.Util.GetBookResFilePath(this.pdfView.GetBookFolder(), "pc", userInfo.UserName, resName);
                    }
                    else if (item.Type.GetValueOrDefault() == UPLOAD_JSON_TYPE)
                    {
                        bookObject.ObsInfo.DownloadUploadFile = BookCore.Util.Util.GetBookResConfigFilePath(this.pdfView.GetBookFolder(), "pc", userInfo.UserName);
                    }
                    else if (item.Type.GetValueOrDefault() == UPLOAD_FDF_TYPE)
                    {
                        bookObject.ObsInfo.DownloadUploadFile = BookCore.Util.Util.GetFDFilePath(this.pdfView.GetBookFolder(), userInfo.UserName, userInfo.Id);
                    }
                    else
                    {
                        if (item.Type == null)
                        {
                            logger.Warn("the upload type is null");
                        }
                        else
                        {
                            logger.Warn("the upload type " + item.Type.ToString() + " is unexcepted");
                        }
                        continue;
                    }
                    // An existing target is deleted before the download starts; otherwise its
                    // folder is created so the engine can write the file.
                    if (System.IO.File.Exists(bookObject.ObsInfo.DownloadUploadFile))
                    {
                        System.IO.File.Delete(bookObject.ObsInfo.DownloadUploadFile);
                    }
                    else
                    {
                        string dir = System.IO.Path.GetDirectoryName(bookObject.ObsInfo.DownloadUploadFile);
                        if (!System.IO.Directory.Exists(dir))
                        {
                            System.IO.Directory.CreateDirectory(dir);
                        }
                    }
                    localBookObjects.Add(bookObject);
                }
                if (localBookObjects.Count <= 0)
                {
                    Controls.Toast.Show(MainCanvas, "暂无同步到本地的资源！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                    return;
                }
                uploadLoading = dialog.GetLoading();
                uploadLoading.LoadingInfo = "正在同步到本地";
                uploadLoading.CompleteInfo = "同步到本地成功";
                uploadLoading.Show();
                ud = BookDownloadEngine.CreateBookObjectDownloadWithoutProgressReport("res_download", localBookObjects);
                ud.DownloadUploadCompleted +=
                    new DownloadUploadCompletedDelegate(this.Ud_DownloadUploadCompleted);
                ud.Start();
        }

        /// <summary>
        /// Builds "user-file/{userId}/{bookId}/{name}". The two suffixed names are recognised and
        /// mapped to their plain file names, so the server sees clientRes.json and {id}.fdf. The
        /// fdf case compares with userInfo.Id rather than userId; every caller passes userInfo.Id,
        /// so both are the same here.
        /// </summary>
        string GetObjectKey(string userId, string bookId, string resName)
        {
            if (resName == "clientRes.json"+ UPLOAD_SUFFIX)
            {
                return UPLOAD_OBJECT_KEY_FIRST_PATH + "/" + userId + "/" + bookId + "/clientRes.json";
            }
            else if(resName== userInfo.Id + ".fdf"+ UPLOAD_SUFFIX)
            {
                return UPLOAD_OBJECT_KEY_FIRST_PATH + "/" + userId + "/" + bookId + "/" + userInfo.Id + ".fdf";
            }
            return UPLOAD_OBJECT_KEY_FIRST_PATH + "/" + userId + "/" + bookId + "/" + resName;
        }

        /// <summary>
        /// Maps the internal Type string to the number stored with the item: "fdf" is 2,
        /// "clientjson" is 1, and anything else, meaning every resource type, is 0.
        /// </summary>
        int GetUploadType(string type)
        {
            if (type == FDF_TYPE) return UPLOAD_FDF_TYPE;
            if (type == CLIENT_JSON_TYPE) return UPLOAD_JSON_TYPE;
            return UPLOAD_RES_TYPE;
        }

        //插入标注
        bool OnInsertAnnotateClicked(int pageindex, int cX, int cY)
        {
            // Insert-note callback. It returns to normal mode at once and refuses non-textbook
            // pages. Otherwise the note dialog opens with the book page and click point and calls
            // OnInsertAnnotationCallback when confirmed.
            this.setToolMode("normal");
            int bookPageIndex = this.pdfView.GetBookPageIndex(pageindex);
            string chapterId = this.pdfView.GetChapterId(pageindex);
            if (bookPageIndex == -100000 || string.IsNullOrEmpty(chapterId))
            {
                Util.CommonHelper.CreateMessage("当前页面不是教材内容，无法加入用户资源", this, 0);
                return false;
            }
            try
            {
                InsertAnnotation dialog = this.dialog.GetInsertAnnotation(bookPageIndex, cX, cY);
                dialog.OnInsertAnnotation = OnInsertAnnotationCallback;
                dialog.Show();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            return true;
        }

        //插入标注回调方法
        void OnInsertAnnotationCallback(int pageindex, int cX, int cY, string content)
        {
            // Builds a Mark annotation from the dialog text. The id is a new 32-hex-digit GUID in
            // "N" format and also serves as the name. Size is the UTF-8 byte count, so "笔记" gives
            // 6. The click point goes into XF and YF, not X and Y, and the chapter is taken from
            // the current page rather than from pageindex.
            string annotId = "";
            AnnotInfo annotInfo = new AnnotInfo();
            annotInfo.BookId = this.BookInfo.Id;
            annotInfo.ChapterId = this.pdfView.GetChapterId();//标注的章节id
            annotInfo.Id = Guid.NewGuid().ToString("N");
            annotInfo.Name = annotInfo.Id;
            annotInfo.PageIndex = pageindex;// 标注所在页索引
            annotInfo.Platform = "pc";
            annotInfo.RealName = "";
            annotInfo.Size = System.Text.Encoding.UTF8.GetBytes(content).Length;
            annotInfo.Text = content; // 标注内容
            annotInfo.Type = "Mark";
            annotInfo.XF = cX; // 标注X偏移位置(点击的横坐标)
            annotInfo.YF = cY; // 标注Y偏移位置(点击的纵坐标)
            this.pdfView.AddAnnot(annotInfo, ref annotId);
        }

        /// <summary>
        /// Installed as the ink and eraser callback, it only checks the page. On a non-textbook
        /// page it leaves drawing mode, shows a message and returns false; otherwise it returns
        /// true and does nothing else.
        /// </summary>
        bool onInsertInkOrErasePt(int pageindex, int cX, int cY)
        {
            int bookPageIndex = this.pdfView.GetBookPageIndex(pageindex);
            string chapterId = this.pdfView.GetChapterId(pageindex);
            if (bookPageIndex == -100000 || string.IsNullOrEmpty(chapterId))
            {
                this.setToolMode("normal");
                Util.CommonHelper.CreateMessage("当前页面不是教材内容，无法加入用户资源", this, 0);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes every book annotation and its files to {chosen folder}/{BookName}.gepres. The
        /// file holds an 8-byte header with the lengths of the encrypted book id and user name,
        /// then those two strings, then a zip whose password is the book id. The zip holds the
        /// serialised annotation list as the clientRes config, the fdf file when it is not empty,
        /// and each file named in an annotation's Names. The loading grid is collapsed in finally,
        /// so the cancel and nothing-to-export returns hide it too.
        /// </summary>
        void OnExportResClicked()
        {
            try
            {
                GridLoading.Visibility = Visibility.Visible;
                string bookID = this.BookInfo.Id;
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.Description = "请选择导出路径";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                string saveFile = dialog.SelectedPath + "/" + this.BookInfo.BookName + ".gepres";
                string fdFileName = BookCore.Util.Util.GetFDFilePath(this.pdfView.GetBookFolder(), userInfo.UserName, userInfo.Id);
                if (System.IO.File.Exists(saveFile))
                {
                    System.IO.File.Delete(saveFile);
                }
               
                var list = BookCore.Util.AnnotInfoUtil.Instance.GetBookAnnotInfos();
                // Nothing to export means no annotations and no fdf file; by this point any
                // existing output file has already been deleted.
                if (list.Count == 0 && !File.Exists(fdFileName))
                {
                    CommonHelper.CreateMessage("本书暂无可导出的资源！", this, 0);
                    return;
                }
                string clientResStr = JsonConvert.SerializeObject(list);
                byte[] fdfBytes = null;
                if (System.IO.File.Exists(fdFileName))
                {
                    try
                    {
                        fdfBytes = System.IO.File.ReadAllBytes(fdFileName);
                    }
                    catch (Exception ex) { logger.Error("read fdf error "+ex.Message); }

                }

                //文件头：加密后的书本ID和用户名（导入时校验用）
                List<byte> byteStream = new List<byte>();
                // Header layout read back by OnImportResClicked: the Int32 length of the book-id
                // bytes, the Int32 length of the user bytes (BitConverter, machine byte order),
                // then the bytes. Example: 24-byte and 16-byte strings make a 48-byte prefix, so
                // the zip starts at offset 48.
                byte[] bookIDBytes = System.Text.Encoding.UTF8.GetBytes(Util.Encryption.Encrypt(bookID));
                byte[] bookIDLengthBytes = BitConverter.GetBytes(bookIDBytes.Length);
                byte[] userBytes = System.Text.Encoding.UTF8.GetBytes(Util.Encryption.Encrypt(userInfo.UserName));
                byte[] userLengthBytes = BitConverter.GetBytes(userBytes.Length);
                byteStream.AddRange(bookIDLengthBytes);
                byteStream.AddRange(userLengthBytes);
                byteStream.AddRange(bookIDBytes);
                byteStream.AddRange(userBytes);
               
                using (FileStream fsWrite = File.Create(saveFile))
                {
                  
                    fsWrite.Write(byteStream.ToArray(), 0, byteStream.Count);
                    
                    // The stream is already at the end after the header write, so the zip data
                    // follows the header directly.
                    fsWrite.Position = fsWrite.Length;
                    //加密使用
                    using (ZipOutputStream outPutStream = new ZipOutputStream(fsWrite))
                    {
                        outPutStream.Password = bookID;
                        this.AddToZip(outPutStream, BookCore.Util.Util.GetSubBookResConfigFilePath(this.pdfView.Platform, this.UserInfo.UserName), System.Text.Encoding.UTF8.GetBytes(clientResStr));
                        if(fdfBytes!=null&&fdfBytes.Length>0)
                        {
                            this.AddToZip(outPutStream, BookCore.Util.Util.GetSubFDFilePath(this.UserInfo.UserName, this.UserInfo.Id), fdfBytes);
                        }
                        // Files that are missing or unreadable are logged and left out, and the
                        // export still succeeds.
                        foreach (var annotInfo in list)
                        {
                            foreach (string annotInfoName in annotInfo.Names)
                            {
                                string localFile = BookCore.Util.Util.GetBookResFilePath(this.pdfView.GetBookFolder(), "pc", userInfo.UserName, annotInfoName);
                                if (!System.IO.File.Exists(localFile))
                                {
                                    logger.Warn(localFile + " does not exist");
                                    continue;
                                }
                                byte[] fileBytes = null;
                                try
                                {
                                    fileBytes = System.IO.File.ReadAllBytes(localFile);
                                }
                                catch (Exception ex)
                                { logger.Error("zip read file error " + ex.Message); continue; }
                                this.AddToZip(outPutStream, BookCore.Util.Util.GetSubResFilePath(this.pdfView.Platform, this.UserInfo.UserName, annotInfoName), fileBytes);
                            }
                        }

                    }
                }
                CommonHelper.CreateMessage("导出资源成功！", this, 0);
            }
            catch (Exception ex)
            { CommonHelper.CreateMessage("导出资源失败:" + ex.Message, this, 0); logger.Error(ex); }
            finally { GridLoading.Visibility = Visibility.Collapsed; }
        }

        /// <summary>
        /// Writes one zip entry with the given path and contents. Errors are logged and rethrown so
        /// that OnExportResClicked reports failure.
        /// </summary>
        void AddToZip(ZipOutputStream ZipStream, string name, byte[] bytes)
        {
            try
            {
                ZipEntry entry = new ZipEntry(name);
                ZipStream.PutNextEntry(entry);
                ZipStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex) { logger.Error(ex); throw; }
        }

        //导入资源
        void OnImportResClicked()
        {
            // Reads a .gepres file written by OnExportResClicked: first the header lengths, then
            // the encrypted book id and user name, which must match the open book and the current
            // user. Zip entries are then handled by name. The clientRes config is merged through
            // AddClientResJson, the user's fdf replaces the local one, and any other entry is
            // written under the book folder only when its resolved path stays inside it. The view
            // is reloaded on success and on failure.
            string fileName = "";
            this.pdfView.ToolMode = "normal";
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "请选择文件";
            fileDialog.RestoreDirectory = true;
            fileDialog.Filter = string.Format("资源文件(*{0})|*{0};", ".gepres");
            
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            if (fileDialog.FileNames.Length == 0)
            {
                return;
            }
            fileName = fileDialog.FileName;
            Loading loading = null;
            byte[] bytes = new byte[8];
            try
            {
                using (FileStream fsRead = File.Open(fileName, FileMode.Open))
                {
                    fsRead.Read(bytes, 0, 8);
                    // The first 8 bytes give the two header lengths, so these arrays take exactly
                    // the stored sizes and leave the stream at the start of the zip.
                    byte[] bookIDByte = new byte[BitConverter.ToInt32(bytes, 0)];
                    byte[] userByte = new byte[BitConverter.ToInt32(bytes, 4)];
                    fsRead.Read(bookIDByte, 0, bookIDByte.Length);
                    fsRead.Read(userByte, 0, userByte.Length);
                    string savedBookID = Util.Encryption.Decrypt(System.Text.Encoding.UTF8.GetString(bookIDByte));
                    string savedUser = Util.Encryption.Decrypt(System.Text.Encoding.UTF8.GetString(userByte));//byte转出来是加密的
                    //验证：
                    if(BookInfo.Id!= savedBookID)
                    {
                        Controls.Toast.Show(MainCanvas, "当前教材不对应，请先下载对应教材并导入！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                        return; 
                    }
                    if(userInfo.UserName!= savedUser)
                    {
                        Controls.Toast.Show(MainCanvas, "导入的资源不是当前用户创建，无法导入！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                        return;
                    }
                    loading = dialog.GetLoading();
                    loading.LoadingInfo = "正在导入。。。";
                    loading.CompleteInfo = "导入完成";
                    loading.Show();
                    using (ZipInputStream zipInputStream = new ZipInputStream(fsRead))
                    {
                        zipInputStream.Password = savedBookID;
                        ZipEntry zipEntry = zipInputStream.GetNextEntry();
                        while (zipEntry != null)
                        {
                            string resFileName = "";
                            if (!string.IsNullOrEmpty(zipEntry.Name))
                            {
                                // Entries keep the exporter's user folder. The check above
                                // requires savedUser to equal the current user name, so the
                                // replacement keeps the same path.
                                resFileName = pdfView.GetBookFolder()+"/" + zipEntry.Name.Replace("/" + savedUser + "/", "/" + userInfo.UserName + "/");
                                // Order matters: the config and fdf names are tested by suffix
                                // before the general resource case.
                                if (zipEntry.Name.EndsWith("clientRes.json"))
                                {
                                    byte[] resConfigBytes = ReadFromZip(zipInputStream);
                                    pdfView.AddClientResJson(System.Text.Encoding.UTF8.GetString(resConfigBytes));
                                }
                                else if(zipEntry.Name.EndsWith(userInfo.Id+".fdf"))
                                {
                                    byte[] fdfBytes = ReadFromZip(zipInputStream);
                                    string fdFileName = BookCore.Util.Util.GetFDFilePath(pdfView.GetBookFolder(), userInfo.UserName, userInfo.Id);
                                    if (System.IO.File.Exists(fdFileName))
                                    {
                                        System.IO.File.Delete(fdFileName);
                                    }
                                    else
                                    {
                                        string dir = System.IO.Path.GetDirectoryName(fdFileName);
                                        if (!System.IO.Directory.Exists(dir))
                                        {
                                            System.IO.Directory.CreateDirectory(dir);
                                        }
                                    }
                                    System.IO.File.WriteAllBytes(fdFileName, fdfBytes);
                                }
                                else if (IsPathInFolder(pdfView.GetBookFolder(), resFileName))
                                {
                                    WriteToLocalRes(zipInputStream, resFileName);
                                }
                                else
                                {
                                    logger.Warn("the zip entry " + zipEntry.Name + " is outside the book folder");
                                }
                            }
                            zipEntry = zipInputStream.GetNextEntry();
                        }
                       
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                if (loading != null)
                {
                    loading.Close();
                }
                this.pdfView.Reload();
                Controls.Toast.Show(MainCanvas, "导入资源失败！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                return;
            }
            if (loading != null)
            {
                loading.Complete();
                loading.Close();
            }
            this.pdfView.Reload();
            Controls.Toast.Show(MainCanvas, "导入资源成功！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
        }


        //判断路径是否位于指定目录内
        private bool IsPathInFolder(string folder, string path)
        {
            // Both paths are made absolute, and the folder gets a trailing separator so a sibling
            // with a longer name does not match. Example: folder D:\book becomes D:\book\, so
            // D:\book\res\a.png is inside while D:\bookX\a.png and D:\book\..\x.png are not. The
            // comparison ignores case.
            string baseDir = Path.GetFullPath(folder + "/");
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        //文件写入到res
        void WriteToLocalRes(ZipInputStream ZipStream, string resFullName)
        {
            // An existing file is kept and its entry is left unread for GetNextEntry to move past.
            if (File.Exists(resFullName))
            {
                return;
            }
            string dir = Path.GetDirectoryName(resFullName);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            byte[] bytes = ReadFromZip(ZipStream);
            using (FileStream fs = new FileStream(resFullName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }

        //从压缩文件中读取
        byte[] ReadFromZip(ZipInputStream zipStream)
        {
            // Reads the rest of the current entry in 2048-byte chunks until Read returns 0 at its
            // end. Example: a 5000-byte entry reads 2048, 2048, 904, then 0.
            MemoryStream outPutStream = new MemoryStream();
            int size;
            byte[] buf = new byte[2048];
            while (true)
            {
                try
                {
                    size = zipStream.Read(buf, 0, buf.Length);
                    if (size > 0)
                    {
                        outPutStream.Write(buf, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    throw;
                }
            }
            var arr = outPutStream.ToArray();
            outPutStream.Close();
            return arr;
        }

        //编辑专辑
        private void OnEditTopic()
        {
            // Opens the album editor with the user's type and classes; errors are only logged.
            this.pdfView.ToolMode = "normal";
            try
            {
                BookReader.WPF.Dialog.EditTopic dialog = this.dialog.GetEditTopic();
                dialog.UserType = userInfo.Type;
                dialog.GradeClasses = userInfo.GradeClasses;
                dialog.Show();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        //目录单击关联事件
        void PopCatalog_CatalogSelectedChanged(object sender, Catalog catalog)
        {
            // A null selection is ignored, and page navigation is queued on the dispatcher.
            if (catalog == null)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.pdfView.GoToPage(catalog.Page);
            }));
        }
        //设置全屏标注背景
        private void SetFullImage(StackPanel toolBar)
        {
            // Child 13 of each toolbar is the full-screen toggle. Changing its Tag to "narrow"
            // also makes the next click run the "narrow" action. A visible toolbar shows the click
            // picture, a hidden one the normal picture.
            var fullScreenImg = toolBar.Children[13] as Image;
            if (fullScreenImg != null)
            {
                if ((fullScreenImg.Tag as string) != "narrow")
                {
                    fullScreenImg.Tag = "narrow"; fullScreenImg.ToolTip = "还原";
                    if (toolBar.Visibility == Visibility.Visible)
                    {
                        fullScreenImg.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_narrow_click.png", UriKind.Relative));
                    }
                    else
                    {
                        fullScreenImg.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_narrow_normal.png", UriKind.Relative));
                    }
                }
            }
        }
        //设置还原标注背景
        private void SetNarrowImage(StackPanel toolBar)
        {
            // Child 13 goes back to the "full" tag and action, with pictures chosen the opposite
            // way to SetFullImage.
            var fullScreenImg = toolBar.Children[13] as Image;
            if (fullScreenImg != null)
            {
                if ((fullScreenImg.Tag as string) != "full")
                {
                    fullScreenImg.Tag = "full"; fullScreenImg.ToolTip = "全屏";
                    if (toolBar.Visibility == Visibility.Visible)
                    {
                        fullScreenImg.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_full_normal.png", UriKind.Relative));
                    }
                    else
                    {
                        fullScreenImg.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_full_click.png", UriKind.Relative));
                    }
                }
            }
        }
        /// <summary>
        /// Sets every image in the panel whose Tag equals the part of childTag before its first
        /// underscore to tb_{part}_{status}.png. childTag must contain an underscore, and each
        /// child is read as an Image.
        /// </summary>
        void SetParentItemImage(StackPanel parentPanel, string childTag, string itemStatus)
        {
            int index = childTag.IndexOf("_");
            string itemTag = childTag.Substring(0, index);
            foreach (var tmp in parentPanel.Children)
            {
                Image img = tmp as Image;
                if (img.Tag.ToString() == itemTag)
                {
                    img.Source = new BitmapImage(new Uri(string.Format("/BookReader.WPF;component/Resources/toolbar/tb_{0}_{1}.png", itemTag, itemStatus), UriKind.Relative));
                }
            }
        }
        /// <summary>
        /// Copies the chosen files into the book's res folder, then builds annotations. If the
        /// first copied file has a picture extension, all files become one Image annotation;
        /// otherwise there is one annotation per file. Skipped copies are left out of both lists,
        /// which stay index-aligned. If every copy is skipped, originFiles is empty and
        /// originFiles[0] throws, which OnAddLocalResourceClicked catches and logs before returning
        /// false.
        /// </summary>
        List<AnnotInfo> GetAnnotInfos(string[] originFilePaths, int pageIndex)
        {
            List<AnnotInfo> annotInfos = new List<AnnotInfo>();
            List<string> targetFilePaths = new List<string>();
            List<string> originFiles = new List<string>();
            CopyLocalFilesToBookRes(originFilePaths, out originFiles, out targetFilePaths);
         
            Dictionary<string, bool> picExtNames = new Dictionary<string, bool>();
            picExtNames.Add(".jpg", true);
            picExtNames.Add(".jpeg", true);
            picExtNames.Add(".jpe", true);
            picExtNames.Add(".png", true);
            picExtNames.Add(".gif", true);
            string ext = System.IO.Path.GetExtension(originFiles[0].ToLower());
            if (picExtNames.ContainsKey(ext))
            {
                AnnotInfo annotInfo = GetAnnotInfoByPics(originFiles.ToArray(), targetFilePaths.ToArray(), pageIndex);
                if (annotInfo != null)
                {
                    annotInfos.Add(annotInfo);
                }
            }
            else
            {
                for (int i = 0; i < targetFilePaths.Count; i++)
                {
                    AnnotInfo annotInfo = GetAnnotInfoByFile(originFiles[i], targetFilePaths[i], pageIndex);
                    if (annotInfo != null)
                    {
                        annotInfos.Add(annotInfo);
                    }
                }
            }
            return annotInfos;
        }
        /// <summary>
        /// Builds a single-file annotation. Files over 200 * 1024 * 1024 bytes (209,715,200) or
        /// that cannot be read give null. The id is the copied file's GUID name without extension,
        /// Text is its full path, and Type comes from AnnoType by file.
        /// </summary>
        AnnotInfo GetAnnotInfoByFile(string originFilePath, string targetFilePath, int pageIndex)
        {
            System.IO.FileInfo targetFileInfo = null;
            try
            {
                targetFileInfo = new System.IO.FileInfo(targetFilePath);
                if (targetFileInfo.Length > 200 * 1024 * 1024)
                {
                    logger.Warn("the size of file is greater than 200 * 1024 * 1024");
                    return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
            string chapterId = this.pdfView.GetChapterId(pageIndex);
            string realName = System.IO.Path.GetFileName(originFilePath);
            AnnotInfo annotInfo = new AnnotInfo
            {
                BookId = this.BookInfo.Id,
                ChapterId = chapterId,
                Id = System.IO.Path.GetFileNameWithoutExtension(targetFileInfo.Name),
                Name = targetFileInfo.Name,
                PageIndex = this.pdfView.GetCurBookPageIndex(),
                Platform = "pc",
                RealName = realName,
                Size = (int)targetFileInfo.Length,
                Text = targetFilePath,
                Type = AnnoType.GetAnnotTypeByFile(targetFilePath),
                X = 0,
                Y = 0
            };
            return annotInfo;
        }
        /// <summary>
        /// Joins all picture names with commas into one Image annotation, and one oversized or
        /// unreadable file drops the whole group. Example: "a1.png,b2.png" gets a new GUID id,
        /// while a single "a1.png" keeps "a1".
        /// </summary>
        AnnotInfo GetAnnotInfoByPics(string[] originFilePaths, string[] targetFilePaths, int pageIndex)
        {
            string names = "";
            string realNames = "";
            for (int i = 0; i < targetFilePaths.Length; i++)
            {
                string filePath = targetFilePaths[i];
                System.IO.FileInfo fileInfo = null;
                try
                {
                    fileInfo = new System.IO.FileInfo(filePath);
                    if (fileInfo.Length > 200 * 1024 * 1024)
                    {
                        logger.Warn("the size of file is greater than 200 * 1024 * 1024");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    return null;
                }
                if (names == "")
                {
                    names = fileInfo.Name;
                }
                else
                {
                    names = names + "," + fileInfo.Name;
                }
                if (realNames == "")
                {
                    realNames = System.IO.Path.GetFileName(originFilePaths[i]);
                }
                else
                {
                    realNames = realNames + "," + System.IO.Path.GetFileName(originFilePaths[i]);
                }
            }
            string chapterId = this.pdfView.GetChapterId(pageIndex);
            AnnotInfo annotInfo = new AnnotInfo
            {
                BookId = this.BookInfo.Id,
                ChapterId = chapterId,
                Id = names.IndexOf(",") > 0 ? Guid.NewGuid().ToString("N") : System.IO.Path.GetFileNameWithoutExtension(names),
                Name = names,
                PageIndex = this.pdfView.GetCurBookPageIndex(),
                Platform = "pc",
                RealName = realNames,
                Size = 0,
                Text = names,
                Type = "Image",
                X = 0,
                Y = 0
            };
            return annotInfo;
        }
        /// <summary>
        /// Copies each file, skipping those over 200 * 1024 * 1024 bytes (reported in a message
        /// box) and those whose copy fails. It returns true in every case.
        /// </summary>
        bool CopyLocalFilesToBookRes(string[] originFiles, out List<string> outOriginFiles, out List<string> outTargetFiles)
        {
            outOriginFiles = new List<string>();
            outTargetFiles = new List<string>();
            foreach (string originFile in originFiles)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(originFile);
                if (fileInfo.Length > 200 * 1024 * 1024)
                {
                    logger.Warn("the size of file is greater than 200 * 1024 * 1024");
                   MessageBox.Show("文件大小超过20M,无法添加：" + originFile);
                    continue;
                }
                string targetFile = CopyLocalFileToRes(originFile);
                if (targetFile == "")
                {
                    continue;
                }
                outOriginFiles.Add(originFile);
                outTargetFiles.Add(targetFile);
            }
            return true;
        }
        /// <summary>
        /// Copies a file into the book's res folder under a new GUID name with the original
        /// extension, overwriting if needed, so adding the same file twice gives two copies. It
        /// returns the new path, or "" when the source is missing, the book folder is empty or the
        /// copy throws.
        /// </summary>
        string CopyLocalFileToRes(string fileName)
        {
            string targetFile = string.Empty;
            try
            {
                if (!System.IO.File.Exists(fileName))
                {
                    logger.Error("the local file " + fileName + " does not exist");
                    return "";
                }
                string fileExt = System.IO.Path.GetExtension(fileName);
                string targetFileName = Guid.NewGuid().ToString("N") + fileExt;
                string bookDir = this.pdfView.GetBookFolder();
                if (bookDir == "")
                {
                    logger.Warn("the folder of book is empty");
                    return "";
                }
                string bookResFile = BookCore.Util.Util.GetBookResFilePath(bookDir, this.pdfView.Platform, this.userInfo.UserName, targetFileName);
                System.IO.File.Copy(fileName, bookResFile, true);
                return bookResFile;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return "";
            }
        }
        /// <summary>
        /// 显示或隐藏目录浮动菜单
        /// </summary>
        void ShowOrHideBookCatalog(bool show)
        {
            // Setting IsOpen to the opposite value first changes the property twice, so the pop-up
            // is closed and opened again even when it was already open. The change is queued on
            // the dispatcher.
            if (this.popCatalog != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    popCatalog.IsOpen = !show;
                    popCatalog.IsOpen = show;
                }));
            }
        }
        /// <summary>
        /// Shows a toast and returns false when the current page is not a textbook page.
        /// </summary>
        bool ShowTipIfNotTextbookPage()
        {
            if (IsTextbookPage(this.pdfView.GetCurPageIndex()))
            {
                return true;
            }
            else
            {
                Controls.Toast.Show(MainCanvas, "当前页不是教材页，无法添加指定资源！", System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center);
                return false;
            }
        }
        /// <summary>
        /// Only the value -100000 from GetBookPageIndex counts as not a textbook page; the insert
        /// callbacks use the same test.
        /// </summary>
        bool IsTextbookPage(int pageIndex)
        {
            int bookPageIndex = this.pdfView.GetBookPageIndex(pageIndex);
            if (bookPageIndex == -100000)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region MainWindow.cs
        /// <summary>
        /// Page shown by MainWindow_Loaded once the PDF is open.
        /// </summary>
        public int StartIndex = 0;
        Storyboard storyboard;
        HwndSource hWndSource;
        /// <summary>
        /// openWay is recorded in the open-book track and passed to pdfView. dlgSetOwnerVisibility
        /// must be set before Loaded, since Loaded hides the owner through it and Closed shows it
        /// again.
        /// </summary>
        public OpenWay openWay;
        public SetOwnerVisibility dlgSetOwnerVisibility;
        /// <summary>
        /// A click anywhere on the window closes sub toolbars and the catalog, resets the other
        /// drawing button, and saves a note being edited.
        /// </summary>
        void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            hidePreSubToolbar();
            ShowOrHideBookCatalog(false);
            // In ink mode the eraser button is reset, and in eraser mode the pen button, leaving
            // the active tool highlighted.
            if (pdfView.ToolMode == "ink")
            {
                setMainBtnStatus("10", "normal");
            }
            else if (pdfView.ToolMode == "eraser")
            {
                this.setMainBtnStatus("09", "normal");
            }
            SaveNote();
        }
        /// <summary>
        /// Leaving the window closes the catalog pop-up.
        /// </summary>
        void MainWindow_Deactivated(object sender, EventArgs e)
        {
            ShowOrHideBookCatalog(false);
        }

        #region 自定义标题栏
        //自定义标题栏事件
        private void main_toolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles maximise through whichever title-bar button is visible, and a
            // single press drags the window. DragMove throws when the left button is no longer
            // down, and that exception is ignored.
            if (e.ClickCount == 2)
            {
                if (btnMax.Visibility == System.Windows.Visibility.Visible)
                {
                    btnMax.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, btnMax));
                }
                else
                {
                    btnRestore.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, btnRestore));
                }
            }
            else
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception ex)
                { }
                e.Handled = true;
            }
        }
        /// <summary>
        /// btnMax maximises and hides the custom title bar, switching child 13 to "narrow" with the
        /// normal picture. btnRestore returns the window to normal state.
        /// </summary>
        private void OnTitleBarBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.btnClose)
            {
                this.Close();
            }
            else if (sender == this.btnMax)
            {
                this.gridTitleBar.Visibility = System.Windows.Visibility.Collapsed;
                this.btnRestore.Visibility = System.Windows.Visibility.Visible;
                this.btnMax.Visibility = System.Windows.Visibility.Collapsed;
                this.WindowState = System.Windows.WindowState.Maximized;
                SetNarrowNormalImage(spTool);
                SetNarrowNormalImage(spTool_left);
                SetNarrowNormalImage(spTool_right);
            }
            else if (sender == this.btnMin)
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            else if (sender == this.btnRestore)
            {
                this.btnMax.Visibility = System.Windows.Visibility.Visible;
                this.btnRestore.Visibility = System.Windows.Visibility.Collapsed;
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }
        #endregion

        /// <summary>
        /// The left and right copies of the back and forward buttons share this handler.
        /// </summary>
        private void BtnNextPre_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnNext || sender == btnNextRight)
            {
                this.pdfView.GoToNextPage();
            }
            else if (sender == btnBack || sender == btnBackRight)
            {
                this.pdfView.GoToPrePage();
            }
        }
        /// <summary>
        /// Ends the audio tracking record, kills any GEPlayer process by name and hides both
        /// close-audio buttons.
        /// </summary>
        private void BtnCloseAudio_Click(object sender, RoutedEventArgs e)
        {
            TrackService.SingleTon.TrackDataEnd<RecOpenRes>(audioTrackID);
            Util.SystemHelper.KillProcByName("GEPlayer");
            spCloseGepl.Visibility = Visibility.Hidden;
            spCloseGepr.Visibility = Visibility.Hidden;
        }
        private void BtnClosel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Like SetFullImage, but always shows the normal picture.
        /// </summary>
        private void SetNarrowNormalImage(StackPanel toolBar)
        {
            var fullScreenImg = toolBar.Children[13] as Image;
            if (fullScreenImg != null)
            {
                if ((fullScreenImg.Tag as string) != "narrow")
                {
                    fullScreenImg.Tag = "narrow"; fullScreenImg.ToolTip = "还原";
                    fullScreenImg.Source = new BitmapImage(new Uri("/BookReader.WPF;component/Resources/toolbar/tb_narrow_normal.png", UriKind.Relative));
                }
            }
        }
        /// <summary>
        /// A click on the read-only note text switches to the editable box holding the same text.
        /// </summary>
        private void TbMark_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.tbMark.Visibility = Visibility.Collapsed;
            this.txtMark.Text = this.tbMark.Text;
            this.txtMark.Visibility = Visibility.Visible;
        }

        //打开标注：在弹出框中显示标注内容
        public void OpenRes(AnnotArg arg)
        {
            // Registered in Init for "Mark" annotations, with the work queued on the dispatcher.
            // The note's text fills both views, and the annotation is kept in popNote.Tag for
            // SaveNote. Closing and then opening the pop-up reopens it for a new note.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbMark.Text = arg.AnnotInfo.Text;
                txtMark.Text = tbMark.Text;
                popNote.Tag = arg.AnnotInfo;
                popNote.IsOpen = false;
                popNote.IsOpen = true;
            }));
        }

        //保存标注的修改内容
        void SaveNote()
        {
            // Takes the open note and clears Tag, so the same edit is saved only once. The pop-up
            // closes, and pdfView.EditAnnot is called only when the trimmed text changed. The
            // views are then reset to read-only with both texts cleared.
            AnnotInfo annotInfo = popNote.Tag as AnnotInfo;
            popNote.Tag = null;
            if (annotInfo != null)
            {
                popNote.IsOpen = false;
                if (annotInfo.Text.Trim() != txtMark.Text.Trim())
                {
                    annotInfo.Text = txtMark.Text.Trim();
                    tbMark.Visibility = Visibility.Visible;
                    txtMark.Visibility = Visibility.Collapsed;
                    tbMark.Text = "";
                    txtMark.Text = "";
                    this.pdfView.EditAnnot(annotInfo);
                }
            }
        }
        #region 键盘事件
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape leaves full screen only when the window is maximised.
            if (e.Key == Key.Escape)
            {
                if (this.WindowState == System.Windows.WindowState.Maximized)
                {
                    OnNarrowScreenClicked();
                }
            }
        }
        #endregion

        #region 控件大小变化引起pdfView大小变化
        /// <summary>
        /// pdfView is null after MainWindow_Closed releases it, hence the check.
        /// </summary>
        private void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.pdfView != null)
            {
                this.pdfView.UpdateControlSize();
            }
        }
        /// <summary>
        /// Any resize re-centres the toolbars, resets button and sub-toolbar state and closes the
        /// catalog, since their positions were computed for the old size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            SetToolBarPosition();
            MainCanvas_MouseDown(null, null);
            ShowOrHideBookCatalog(false);
        }
        #endregion


        private void ImageCatalog_MouseEnter(object sender, MouseButtonEventArgs e)
        {


        }



        #region 初始化
        /// <summary>
        /// Spins LoadingImage from 0 to 48 degrees in 200 ms, repeated forever at 0.8 speed, so
        /// each turn takes 250 ms. It is built in MainWindow_Loaded and used by
        /// Grid_IsVisibleChanged.
        /// </summary>
        public void InitStoryboard()
        {
            storyboard = new Storyboard();
            DoubleAnimation _Animation = new DoubleAnimation();
            RotateTransform _RotateTransform = new RotateTransform();
            LoadingImage.RenderTransform = _RotateTransform;
            storyboard.RepeatBehavior = RepeatBehavior.Forever;
            storyboard.SpeedRatio = 0.8;
            _Animation.From = 0;
            _Animation.To = 48;
            _Animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
            Storyboard.SetTarget(_Animation, LoadingImage);
            Storyboard.SetTargetProperty(_Animation, new PropertyPath("RenderTransform.Angle"));
            storyboard.Children.Add(_Animation);
        }

        /// <summary>
        /// Starts the spinner when the loading grid becomes visible and stops it otherwise.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (GridLoading.Visibility == Visibility.Visible)
            {
                storyboard.Begin(this.LoadingImage);
            }
            else
            {
                storyboard.Stop(this.LoadingImage);
            }
        }
        private bool OpenPDFFile(string pdf_file_name)
        {
            if (!pdfView.OpenPDF(pdf_file_name))
            {
                return false;
            }
            return true;
        }
        public void GoToPage(int page_index)
        {
            pdfView.GoToPage(page_index);
        }

        #endregion
        /// <summary>
        /// Win32 WM_COPYDATA message id.
        /// </summary>
        const int WM_CopyData = 0x4A;
        /// <summary>
        /// Window hook added in MainWindow_Loaded. A WM_COPYDATA message carries a JSON TagContent
        /// in lpData. LoadingBegin shows the loading grid. LoadingEnd hides it and, when the
        /// content contains "Audio", shows the close-audio buttons and keeps the rest as the track
        /// id (example: "Audio42" gives "42"). PlayerClose ends that track and hides the buttons.
        /// The message is not marked handled, and IntPtr.Zero is returned.
        /// </summary>
        IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_CopyData:
                    {
                        CustomMsg copyData = (CustomMsg)Marshal.PtrToStructure(lParam, typeof(CustomMsg));
                        logger.Debug("阅读器处理窗体消息：" + copyData.lpData);
                        TagContent tcContent = Newtonsoft.Json.JsonConvert.DeserializeObject<TagContent>(copyData.lpData);
                        if (tcContent.tag == "LoadingBegin")
                        {
                            GridLoading.Visibility = Visibility.Visible;
                        }
                        else if (tcContent.tag == "LoadingEnd")
                        {
                            GridLoading.Visibility = Visibility.Collapsed;
                            if (tcContent.content.Contains("Audio"))
                            {
                                spCloseGepl.Visibility = Visibility.Visible;
                                spCloseGepr.Visibility = Visibility.Visible;
                                audioTrackID = tcContent.content.Replace("Audio", "");
                            }
                        }
                        else if (tcContent.tag == "PlayerClose")
                        {
                            if (!string.IsNullOrEmpty(tcContent.content))
                            {
                                TrackService.SingleTon.TrackDataEnd<RecOpenRes>(tcContent.content);
                            }
                            spCloseGepl.Visibility = Visibility.Hidden;
                            spCloseGepr.Visibility = Visibility.Hidden;
                        }
                    }
                    break;

                default: break;

            }
            return IntPtr.Zero;
        }
        public void CloseSpGe()
        {
        }
        /// <summary>
        /// Hides the owner window, hooks window messages and builds the spinner. It then creates
        /// client/{user}/res beside the PDF before opening it, so that folder exists for later
        /// resource copies. Finally it goes to StartIndex and starts the open-book track.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            dlgSetOwnerVisibility(Visibility.Hidden);
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            hWndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hWndSource.AddHook(MainWindowProc);

            InitStoryboard();
            // An empty FullName is replaced by a fixed path before use.
            if (string.IsNullOrEmpty(this.BookInfo.FullName))
            {
                this.BookInfo.FullName = "E:/书本测试/5c629fa831c44e52aa25b5ba8cd0945e/5c629fa831c44e52aa25b5ba8cd0945e.pdf";
            }
            string dir = System.IO.Path.GetDirectoryName(this.BookInfo.FullName);
            System.IO.Directory.CreateDirectory(dir+"/client/"+userInfo.UserName);
            System.IO.Directory.CreateDirectory(dir + "/client/" + userInfo.UserName + "/res");
            this.OpenPDFFile(this.BookInfo.FullName);
            if (this.HideToolBar)
            {
                this.spTool.Visibility = Visibility.Collapsed;
            }
            this.GoToPage(StartIndex);
            TrackService.SingleTon.TrackDataStart(new RecOpenBook() { BookId = BookInfo.Id,BookOpenWay=openWay.ToString() }, TrackID);
            this.pdfView.openWay = openWay.ToString();
        }
        /// <summary>
        /// Undoes MainWindow_Loaded. It removes the hook, stops media in the resource helper,
        /// releases pdfView and sets it to null, and kills GEPlayer. It then empties Cache\Tmp
        /// under the app folder, shows the owner again and ends the open-book track.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            hWndSource.RemoveHook(MainWindowProc);
            if (this.pdfView != null)
            {
                this.pdfView.resOpenHelper?.HotArePlayer.Player_MediaEnded(null, null);
                this.pdfView.Release(); this.pdfView = null;
            }
            Util.SystemHelper.KillProcByName("GEPlayer");
            Util.FileHelper.DeleteFileInDir(AppDomain.CurrentDomain.BaseDirectory + "\\Cache\\Tmp\\");

            dlgSetOwnerVisibility(Visibility.Visible);
            TrackService.SingleTon.TrackDataEnd<RecOpenBook>(TrackID);
        }


        #endregion
    }
}
