using System;
using System.Windows.Forms;

namespace AppUpdater
{
    static class Program
    {
 
        [STAThread]
        static void Main(String[]args)
        {
            if (args.Length >= 3)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Updater.FormNew MainForm = new Updater.FormNew(args[0].Replace("&", " "), args[1], args[2], args.Length > 3 ? args[3] : "", args.Length > 4 ? args[4] : "");
                if (Updater.FormNew.ServerVersionIsHigher(MainForm.GetLatestVersionOnServer(), MainForm.GetLatestLocalVersion()))
                {
                    string s12;
                    if (!string.IsNullOrEmpty(MainForm.WebVersionInfo.TimeStamp))
                    {
                        s12 = "There is a new version of your software available. You have " +
                            MainForm.LocalVer + ", on server found " + MainForm.WebVersionInfo.Version + " (Release date: "
                            + MainForm.WebVersionInfo.TimeStamp + "). Please Update Your Software";
                    }
                    else
                    {
                        s12 = "There is a new version of your software available. You have " +
                        MainForm.LocalVer + ", on server found " + MainForm.WebVersionInfo.Version + ". Please Update Your Software";
                    }
                    if (!string.IsNullOrEmpty(MainForm.WebVersionInfo.Announcement))
                    {
                        string s13 = MainForm.WebVersionInfo.Announcement.Replace("+", "\r\n•");
                        s12 = s12 + s13;
                    }                       
                       MainForm.SetUserString(MainForm.LocalVer, MainForm.WebVersionInfo.Version);
                       Application.Run(MainForm);                    
                }
                
            }

        }
    }
}
