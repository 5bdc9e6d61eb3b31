/*
 * Takes a user name and password from the command line and stores them with a window state through
 * Properties, encrypting the password. It then prints what a second Properties built with the same
 * key reads back, and where the settings are stored.
 */
using System;
using System.Windows.Forms;
using Dalnelio.WebFillerLite.Configuration;

namespace Example
{
    public enum Setting { UserName, Password, WindowState }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example.exe <user name> <password>");
                return 1;
            }

            Properties properties = new Properties("example key");
            properties.SetSetting(Setting.UserName, args[0]);
            // Passing true asks for this value to be stored encrypted under the key given to the
            // constructor.
            properties.SetSetting(Setting.Password, args[1], true);
            properties.SetSetting(Setting.WindowState, FormWindowState.Maximized);
            properties.Save();

            // A fresh instance reads only what Save wrote, and it needs the same key to decrypt
            // the password.
            Properties read = new Properties("example key");
            Console.WriteLine("user name:    " + read.GetSetting<string>(Setting.UserName));
            Console.WriteLine("password:     " + read.GetSetting<string>(Setting.Password));
            Console.WriteLine("window state: " + read.GetSetting<FormWindowState>(Setting.WindowState));
            Console.WriteLine("stored in:    " + read.SettingsPath);
            return 0;
        }
    }
}
