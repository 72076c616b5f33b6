using System.Windows;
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
            Instance = this;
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
