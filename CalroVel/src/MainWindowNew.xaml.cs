using System.Collections.Generic;
using System.IO;
using System.Windows;
using BookReader.WPF;
using BookReader.WPF.Entity;
using CalroVel.Dialog;
using CalroVel.Entity;
using CalroVel.Utils;

namespace CalroVel
{
    /// <summary>
    /// The shell's main window; the panels and dialogs reach it through Instance.
    /// </summary>
    public partial class MainWindowNew : Window
    {
        public static MainWindowNew Instance { get; private set; }

        public MainWindowNew()
        {
            InitializeComponent();
            Instance = this;
            myQuestion.OnReportEvent += Panel_OnReportEvent;
            myCollection.OnReportEvent += Panel_OnReportEvent;
        }

        /// <summary>
        /// Shows the panel of the clicked tab; a panel loads its list when it becomes visible.
        /// </summary>
        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            myQuestion.Visibility = sender == QuestionTab ? Visibility.Visible : Visibility.Collapsed;
            myCollection.Visibility = sender == CollectionTab ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// "其它原因": the report text is asked for in the report dialog.
        /// </summary>
        private void Panel_OnReportEvent(string questionId, string replyId, string reportType)
        {
            ReportDialog reportDialog = dialogHandler.GetReportDialog();
            reportDialog.OnSubmit = message =>
            {
                ReportRequest(questionId, replyId, message, reportType);
                reportDialog.Close();
            };
            dialogHandler.Show();
        }

        /// <summary>
        /// ShareArea is a Window of its own, opened here modally with this window as its owner.
        /// </summary>
        private void ShareArea_Click(object sender, RoutedEventArgs e)
        {
            ShareArea shareArea = new ShareArea() { Owner = this };
            shareArea.Init();
            shareArea.ShowDialog();
        }

        private void OpenBook_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "PDF|*.pdf";
            if (fileDialog.ShowDialog(this) == true)
            {
                OpenBook(fileDialog.FileName);
            }
        }

        /// <summary>
        /// Opens the reader on a book file, at the page this user left it; the reader hides this
        /// window while it is open. The shell holds no class list, so the reader gets an empty one.
        /// </summary>
        public void OpenBook(string bookPath)
        {
            var user = GlobalData.UserInfo;
            BookCore.Util.AnnotInfoUtil.Instance.Load(BookCore.Util.Util.GetBookFolderByBookFile(bookPath), "pc", user.UserName);
            BookReader.WPF.MainWindow reader = new BookReader.WPF.MainWindow()
            {
                BookInfo = new BookInfo() { FullName = bookPath, BookName = Path.GetFileNameWithoutExtension(bookPath) },
                UserInfo = new BookReader.WPF.Entity.UserInfo() { Id = user.Uuid, UserName = user.UserName, Type = user.UserType.ToString(), GradeClasses = new List<GradeClass>() },
                openWay = OpenWay.数字教材,
                StartIndex = BookCore.Util.AnnotInfoUtil.Instance.GetPageIndex(),
                dlgSetOwnerVisibility = state => Visibility = state
            };
            reader.Show();
        }

        /// <summary>
        /// Posts a report; reportType "2" = on a reply. True when the service took it.
        /// </summary>
        public static bool ReportRequest(string questionId, string replyId, string content, string reportType)
        {
            var request = new Models.MyQuestionAndReply.AddReport.Request()
            {
                QuestionId = questionId,
                ReplyId = replyId,
                Content = content,
                ReportType = reportType
            };
            var response = RestManager.CallRest<Models.MyQuestionAndReply.AddReport.Request, Models.MyQuestionAndReply.AddReport.Response>(request, request.RespType);
            return response != null && response.Code == 200;
        }

        /// <summary>
        /// A modal message over this window.
        /// </summary>
        public void ShowMessageModal(string message)
        {
            MessageBox.Show(this, message);
        }
    }
}
