using System;
using System.Configuration;
using System.IO;
using System.Windows;
using CalroVel.DataTrack;
using CalroVel.Entity;
using CalroVel.Entity.DataTrack;
using Util.DB;

namespace CalroVel
{
    /// <summary>
    /// App.xaml 的交互逻辑: the user from the settings, the local database and the usage tracking,
    /// then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The online-time record of this run; track ids start with the date, as the reader's do.
        /// </summary>
        private string onlineTrackID = DateTime.Now.ToString("yyyyMMddHHmmssff");

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var settings = ConfigurationManager.AppSettings;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // DigiContext.CurrentUser is the same object as GlobalData.UserInfo.
            GlobalData.DefaultCachePath = Path.Combine(baseDir, settings["CachePath"]);
            GlobalData.UserInfo = new UserInfo()
            {
                Uuid = settings["UserId"],
                UserName = settings["UserName"],
                Name = settings["UserRealName"],
                UserType = int.Parse(settings["UserType"])
            };

            DBEngine.Init(Path.Combine(baseDir, settings["DbPath"]));
            TrackService.SingleTon.inInitialize(Path.Combine(baseDir, settings["TrackIniPath"]), GlobalData.UserInfo.Uuid);
            TrackService.SingleTon.TrackDataStart(new RecOnline(), onlineTrackID);
            TrackService.SingleTon.UploadTracedData();

            MainWindowNew window = new MainWindowNew();
            window.Show();
            // A book path on the command line opens the reader at once.
            if (e.Args.Length > 0)
            {
                window.OpenBook(e.Args[0]);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            TrackService.SingleTon.TrackDataEnd<RecOnline>(onlineTrackID);
            TrackService.SingleTon.Dispose();
        }
    }
}
