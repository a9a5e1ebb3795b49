/*
 * Starts the application. It first fills run-time settings that other classes read: the resources
 * folder next to the executable, the length limit for working folder names, and a working root
 * under the user's documents folder. It then opens MainForm.
 */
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
            
            
            // Splitting and rejoining with the separator adds a trailing separator, so C:\app\bin
            // becomes C:\app\bin\ and IncludeDir becomes C:\app\bin\resources.
            string[] directoryarr = currdir.Split(System.IO.Path.DirectorySeparatorChar);
            currdir = string.Empty;

            foreach (string directory in directoryarr)
            {
                currdir = currdir + directory + System.IO.Path.DirectorySeparatorChar;
            }
                        
            Properties.Settings.Default.IncludeDir = currdir+"resources";
            Properties.Settings.Default.WorkDirNameLength = 20;
            Properties.Settings.Default.WorkingDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WidgetConverter", "WorkingDir");
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());    
            
        }
    }
}
