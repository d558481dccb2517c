using System;
using System.Windows.Forms;
using DataUtil;

namespace NetShop.Client.View
{
    public static class Program
    {
        /// <summary>
        /// Creates the database when it is missing, signs in, starts the download engine, then opens
        /// the main window.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            DbHelperFactory.CreateDatabaseIfMissing();
            // Windows always has this key; the product check reads it (CheckBaseController.GetRegValue
            // throws when it is missing), and Mono's registry starts empty.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings").Close();
            using (LoginForm login = new LoginForm())
            {
                if (login.ShowDialog() != DialogResult.OK) return;
            }
            NetShop.OperateUtil.DownloadTaskRunner.Start();
            Application.Run(new MainForm());
        }
    }
}
