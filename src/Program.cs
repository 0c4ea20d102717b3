/*
 * Runs the update check only when started with at least three arguments, whose values are not
 * otherwise read. It asks the form for the server and local versions and opens the form only when
 * the server's is higher, showing a message built from WebVersionInfo. Otherwise the process ends
 * without showing anything.
 */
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
                // The constructor sets the application name that the version lookups below depend
                // on.
                Form1 MainForm = new Form1();
                if (Form1.ServerVersionIsHigher(MainForm.GetLatestVersionOnServer(), MainForm.GetLatestLocalVersion()))
                {
                    string userString;
                    // The release stamp is included only when the server supplied a third part.
                    if (!string.IsNullOrEmpty(MainForm.WebVersionInfo.TimeStamp))
                    {
                        userString = "There is a new version of your software available. You have " +
                            MainForm.LocalVer + ", on server found " + MainForm.WebVersionInfo.Version + " (Release date: "
                            + MainForm.WebVersionInfo.TimeStamp + "). Please Update Your Software";
                    }
                    else
                    {
                        userString = "There is a new version of your software available. You have " +
                        MainForm.LocalVer + ", on server found " + MainForm.WebVersionInfo.Version + ". Please Update Your Software";
                    }
                    if (!string.IsNullOrEmpty(MainForm.WebVersionInfo.Announcement))
                    {
                        // Each '+' in the announcement starts a new bullet line, and the result is
                        // appended directly after the message text.
                        userString = userString + MainForm.WebVersionInfo.Announcement.Replace("+", "\r\n•");
                    }                       
                       MainForm.SetUserString(userString);
                       Application.Run(MainForm);                    
                }
                
            }

        }
    }
}
