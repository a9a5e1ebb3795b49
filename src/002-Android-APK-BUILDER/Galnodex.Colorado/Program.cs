using System;
using System.Windows.Forms;
using System.Reflection;


namespace Galnodex.Colorado
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string currdir = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            
            
            string[] directoryarr = currdir.Split("\\".ToCharArray());
            currdir = string.Empty;

            foreach (string directory in directoryarr)
            {
                currdir = currdir + directory + "\\";
            }
                        
            Properties.Settings.Default.IncludeDir = currdir+"resources";
            Properties.Settings.Default.WorkDirNameLength = 20;
            Properties.Settings.Default.WorkingDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString() + "\\WidgetConverter\\WorkingDir";
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());    
            
        }
    }
}
