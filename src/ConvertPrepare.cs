/*
 * Converts widget files in two modes. prepareAndConvertSingle converts the one file given to the
 * constructor. readMultipleConfig instead treats that path as a key = value config file: it checks
 * the input and output folders, stores the default size in the settings and hands off to
 * prepareAndConvertMultiple, which filters a folder by extension and converts the files one by
 * one. Each widget gets its own working directory, named after the file plus the current time.
 * detectWidgetFormat chooses the converter from the extension and the XML shape, and ConvertFinish
 * then packages the result. Single runs report through message boxes, while batch runs collect a
 * text log that is written to the output folder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using System.Security;

namespace Galnodex.Colorado
{
    class ConvertPrepare
    {
        /// <summary>
        /// Holds the widget file for single conversion, or the config file for readMultipleConfig;
        /// only the constructor sets it.
        /// </summary>
        private string path=string.Empty;

        public ConvertPrepare(string path)
        {            
            this.path = path;
        }

        /// <summary>
        /// Does nothing when path is not an existing file. Errors from format detection or
        /// conversion are shown in a message box and skip the finishing step; errors thrown by
        /// finishConversion are not caught here.
        /// </summary>
        internal void prepareAndConvertSingle()
        {            
            string currWorkingDir = string.Empty;

            if (File.Exists(path))
            {                
                // The working root comes from the settings and is created when it is missing, so
                // the first run needs no setup.
                if (!Directory.Exists(Galnodex.Colorado.Properties.Settings.Default.WorkingDir))
                {
                    Directory.CreateDirectory(Galnodex.Colorado.Properties.Settings.Default.WorkingDir);
                }
                // Turns the current time into a folder-name suffix: dots and colons become dashes
                // and the space becomes an underscore, because Windows folder names can't contain
                // colons. The exact text follows the current culture's date format.
                string now = DateTime.Now.ToString();
                now = now.Replace('.', '-');
                now = now.Replace(':', '-');
                now = now.Replace(' ', '_');                
                
                // The last segment after the separator is the file name. Names longer than
                // WorkDirNameLength are cut to that length before the suffix is added. With the 20
                // set in Program, a 25 character name keeps its first 20 characters, while
                // mywidget.wgt stays whole and becomes mywidget.wgt_ plus the time.
                string[] split = path.Split(Path.DirectorySeparatorChar);
                if (split[split.Length - 1].Length > Properties.Settings.Default.WorkDirNameLength)
                {
                    currWorkingDir = Path.Combine(Properties.Settings.Default.WorkingDir, split[split.Length - 1].Remove(Properties.Settings.Default.WorkDirNameLength) + "_" + now);
                }
                else
                {
                    currWorkingDir = Path.Combine(Properties.Settings.Default.WorkingDir, split[split.Length - 1] + "_" + now);
                }
                // CreateDirectory returns without error if the folder already exists; this path
                // has no loop that looks for a free name.
                Directory.CreateDirectory(currWorkingDir);

                bool finished = true;
                try
                {
                    // Each converter is built only for what its constructor does with
                    // currWorkingDir, and the object is then discarded. This path passes false as
                    // the third argument, where the batch path passes true.
                    widgetFormat testType = detectWidgetFormat(path);
                    switch(testType)
                    {
                        case widgetFormat.opera:
                            {
                                new OperaWidgetConverter(path, currWorkingDir, false);
                            }
                            break;
                        case widgetFormat.igoogle:
                            {
                                new IGoogleGadgetConverter(path, currWorkingDir, false);
                            }
                            break;
                        case widgetFormat.uwa:
                            {
                                new UWAWidgetConverter(path, currWorkingDir, false);
                            }
                            break;
                        // Reached for unvalid, which means any extension other than wgt, xml or
                        // html. The throw lands in the catch below, like any converter error.
                        default:
                            {
                                throw new Exception("Please check the file extension of the given file (.wgt - Opera Widget, .xml - iGoogle Gadget, .html or .xml - UWA Widget).");
                            }
                    }                                           
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    finished = false;
                }

                // Only a conversion that raised no exception gets packaged; in single mode the
                // name returned by finishConversion is ignored.
                if (finished)
                {
                    ConvertFinish convFin = new ConvertFinish();
                    convFin.finishConversion(currWorkingDir,split[split.Length-1]);
                    MessageBox.Show("Finished conversion.");
                }                
            }
        }

        /// <summary>
        /// Converts every matching file under inputpath, copies each packaged result into
        /// outputpath and writes log.txt there. When one file fails, the failure is logged and the
        /// loop moves on to the next file.
        /// </summary>
        internal void prepareAndConvertMultiple(string inputpath,SearchOption option,string outputpath, bool overwrite, bool deletework)
        {
            // option decides whether subfolders are searched as well. Directory.GetFiles throws if
            // inputpath doesn't exist, and readMultipleConfig checks for that before calling.
            string[] dirfiles = Directory.GetFiles(inputpath, "*", option);


            List<string> finalfiles = new List<string>();

            foreach (string curfile in dirfiles)
            {
                // The extension is whatever follows the last dot, compared case-sensitively, so
                // widget.XML and files with no dot are left out. For example, a/b.c/w.wgt splits
                // into a/b, c/w and wgt.
                string app = curfile.Split(".".ToCharArray())[curfile.Split(".".ToCharArray()).Length - 1];

                if (app == "xml" || app == "html" || app == "wgt")
                {
                    finalfiles.Add(curfile);
                }
            }

            string log = string.Empty;            
            // Starts at the total and loses one for each failed conversion or failed packaging
            // step; this is the count shown in the log header. Three files with one failure report
            // 2 of 3.
            int finCounter = finalfiles.Count;

            foreach (string widget in finalfiles)
            {
                string currWorkingDir=string.Empty;
                if (File.Exists(widget))
                {
                    if (!Directory.Exists(Galnodex.Colorado.Properties.Settings.Default.WorkingDir))
                    {
                        Directory.CreateDirectory(Galnodex.Colorado.Properties.Settings.Default.WorkingDir);
                    }
                    DateTime starttime = DateTime.Now;
                    string now = starttime.ToString();
                    now = now.Replace('.', '-');
                    now = now.Replace(':', '-');
                    now = now.Replace(' ', '_');                    

                    string[] split = widget.Split(Path.DirectorySeparatorChar);
                    if (split[split.Length - 1].Length > Properties.Settings.Default.WorkDirNameLength)
                    {
                        currWorkingDir = Path.Combine(Properties.Settings.Default.WorkingDir, split[split.Length - 1].Remove(Properties.Settings.Default.WorkDirNameLength) + "_" + now);
                    }
                    else
                    {
                        currWorkingDir = Path.Combine(Properties.Settings.Default.WorkingDir, split[split.Length - 1] + "_" + now);
                    }
                    // a widget of the same name converted within the same second gets a working directory of its own
                    while (Directory.Exists(currWorkingDir))
                    {
                        // For example, if name_time exists, name_time_ is tried next, then
                        // name_time__.
                        currWorkingDir = currWorkingDir + "_";
                    }
                    Directory.CreateDirectory(currWorkingDir);

                    // Each widget's block in the log starts with its file name and ends with the
                    // blank line added after the delete step.
                    log = log + split[split.Length - 1] + ":\r\n";

                    bool finished = true;
                    try
                    {

                        // Same dispatch as the single path, except that true is passed as the
                        // third converter argument.
                        widgetFormat testType = detectWidgetFormat(widget);
                        switch (testType)
                        {
                            case widgetFormat.opera:
                                {
                                    new OperaWidgetConverter(widget, currWorkingDir,true);
                                }
                                break;
                            case widgetFormat.igoogle:
                                {
                                    new IGoogleGadgetConverter(widget, currWorkingDir, true);
                                }
                                break;
                            case widgetFormat.uwa:
                                {
                                    new UWAWidgetConverter(widget, currWorkingDir, true);
                                }
                                break;
                            default:
                                {
                                    throw new Exception("Please check the file extension of the given file (.wgt - Opera Widget, .xml - iGoogle Gadget, .html or .xml - UWA Widget).\r\n\r\n");
                                }
                        }                        
                    }
                    catch (Exception ex)
                    {
                        // The exception text goes into the log instead of a message box, so the
                        // batch continues without a dialog for each failure.
                        log = log+ex.Message +"\r\n\r\n";
                        finCounter = finCounter - 1;
                        finished = false;
                    }

                    if (finished)
                    {
                        // finishConversion returns the package name. The package is looked up
                        // under that name in currWorkingDir and copied to outputpath under the
                        // same name. Any exception from packaging or copying is logged as Zipping
                        // failed.
                        try
                        {
                            ConvertFinish convFin = new ConvertFinish();
                            string zipoutputfilename = convFin.finishConversion(currWorkingDir, split[split.Length - 1]);
                            // An existing file in outputpath is replaced only when overwrite is
                            // set. Otherwise the existing file is kept, and the widget is still
                            // logged as successfully converted.
                            if (File.Exists(Path.Combine(outputpath, zipoutputfilename)))
                            {
                                if (overwrite)
                                {
                                    File.Copy(Path.Combine(currWorkingDir, zipoutputfilename), Path.Combine(outputpath, zipoutputfilename), true);
                                }
                            }
                            else
                            {
                                File.Copy(Path.Combine(currWorkingDir, zipoutputfilename), Path.Combine(outputpath, zipoutputfilename));
                            }

                            log = log + "Successfully converted.\r\n";
                        }
                        catch
                        {
                            log = log + "Zipping failed.\r\n";
                            finCounter = finCounter - 1;
                        }
                    }
                }

                // Runs whether the widget succeeded or failed, and removes the whole working tree,
                // including the package already copied out. A failure here only adds a log line
                // and leaves finCounter unchanged.
                if (deletework)
                {
                    try
                    {
                        Directory.Delete(currWorkingDir, true);
                    }
                    catch
                    {
                        log = log + "Can´t delete the working directory for this widget.\r\n";
                    }
                }
                log = log + "\r\n";

            }

            // The summary is put in front so that it heads log.txt, above the blocks for each
            // widget. WriteAllText replaces any log.txt left from an earlier run.
            log = "Successfully converted " + finCounter + " of " + finalfiles.Count + " files in the given directory.\r\n\r\n" + log;

            try
            {
                File.WriteAllText(Path.Combine(outputpath, "log.txt"), log);
            }
            catch
            {
                MessageBox.Show("Can't write the log of the conversion to the widgetoutput path.");
            }
            MessageBox.Show("Finished conversion.");

        }

        /// <summary>
        /// Reads path as a batch config of key = value lines, skipping blank lines and lines
        /// starting with #. Unknown keys are ignored, and a repeated key keeps its last value.
        /// Defaults: top folder only, output into the input folder, the default size from the
        /// settings, no overwrite, and deletion of working folders.
        /// </summary>
        internal void readMultipleConfig()
        {
            string widgetinput = string.Empty;
            SearchOption option = SearchOption.TopDirectoryOnly;
            string widgetoutput = string.Empty;
            int widgetwidth=Properties.Settings.Default.WidgetDefWidth;
            int widgetheight=Properties.Settings.Default.WidgetDefHeight;
            bool widgetoutputoverwrite=false;
            bool widgetworkdelete=true;

            string[] lines = File.ReadAllLines(path);
            foreach (string line in lines)
            {
                string myline = line.Trim();

                if (myline!=string.Empty && myline[0] != '#')
                {
                    // A line containing more than one = splits into more than two parts and is
                    // dropped entirely.
                    string[] finalline = myline.Split("=".ToCharArray());
                    if (finalline.Length==2)
                    {
                        finalline[0] = finalline[0].Trim();
                        finalline[1] = finalline[1].Trim();

                        switch (finalline[0])
                        {
                            case "widgetinput":
                                {
                                    widgetinput = finalline[1];                                    
                                }
                                break;

                            case "searchoption":
                                {
                                    // Only the exact text AllDirectories switches to searching
                                    // subfolders; any other value keeps the top-folder default.
                                    if (finalline[1]=="AllDirectories")
                                    {
                                        option = SearchOption.AllDirectories;
                                    }                                    
                                }
                                break;

                            case "widgetoutput":
                                {
                                    widgetoutput = finalline[1];
                                }
                                break;

                            case "widgetwidth":
                                {
                                    // A value that isn't an integer, such as widgetwidth = wide,
                                    // silently keeps the previous width.
                                    try
                                    {
                                        widgetwidth=Convert.ToInt32(finalline[1]);
                                    }
                                    catch
                                    {
                                    }                                    
                                }
                                break;

                            case "widgetheight":
                                {
                                    try
                                    {
                                        widgetheight = Convert.ToInt32(finalline[1]);
                                    }
                                    catch
                                    {
                                    }    
                                }
                                break;

                            case "widgetoutputoverwrite":
                                {
                                    // Only lowercase true counts; True or yes leave overwriting
                                    // off.
                                    if (finalline[1] == "true")
                                    {
                                        widgetoutputoverwrite = true;
                                    }
                                }
                                break;

                            case "widgetworkdelete":
                                {
                                    // Unlike overwrite, any value other than true turns deletion
                                    // off, so an empty or misspelt value disables it.
                                    if (finalline[1] == "true")
                                    {
                                        widgetworkdelete = true;
                                    }
                                    else
                                    {
                                        widgetworkdelete = false;
                                    }
                                }
                                break;

                            default:
                                { 
                                    //noop.
                                }
                                break;
                        }
                            
                    }
                }
            }

            // A missing or non-existent input folder ends the run with a message before anything
            // is converted.
            if (widgetinput == string.Empty || !Directory.Exists(widgetinput))
            {
                if (widgetinput == string.Empty)
                {
                    MessageBox.Show("The widgetinput have to be specified by a path to a folder with widgets in the config file.");
                    return;
                }
                else
                {
                    MessageBox.Show(widgetinput + " is not a valid path to a directory.");
                    return;
                }                
            }
            
            // With no widgetoutput, the packages and log.txt go into the input folder itself; a
            // given output folder is created if it is missing.
            if (widgetoutput == string.Empty)
            {
                widgetoutput = widgetinput;
            }
            else
            {
                if (!Directory.Exists(widgetoutput))
                {
                    Directory.CreateDirectory(widgetoutput);
                }
            }

            // The configured size is written into the application settings before conversion
            // starts; Save is not called in this method.
            Properties.Settings.Default.WidgetDefHeight = widgetheight;
            Properties.Settings.Default.WidgetDefWidth = widgetwidth;

            prepareAndConvertMultiple(widgetinput, option, widgetoutput,widgetoutputoverwrite,widgetworkdelete);
        }

       

        /// <summary>
        /// Classifies by extension: wgt is Opera, html is UWA, and anything else is unvalid. An xml
        /// file must parse first. It counts as iGoogle only when it has exactly one Module element
        /// and that element is the root, and as UWA otherwise. A parse failure throws, and the
        /// callers catch it like a conversion error.
        /// </summary>
        private widgetFormat detectWidgetFormat(string widgetfile)
        {
            string app = widgetfile.Split(".".ToCharArray())[widgetfile.Split(".".ToCharArray()).Length - 1];

            switch (app)
            {
                case "wgt":
                    {
                        return widgetFormat.opera;
                    }
                case "xml":
                    {
                        XmlDocument document = new XmlDocument();
                        if (!loadXML(widgetfile, ref document))
                        {
                            throw new Exception("Can´t load the widgets XML file. Please check that the xml code is well-formed.");
                        }
                        else
                        {
                            if (document.GetElementsByTagName("Module").Count == 1 && document.GetElementsByTagName("Module")[0].ParentNode == document)
                            {
                                return widgetFormat.igoogle;
                            }
                            else
                            {
                                return widgetFormat.uwa;
                            }                            
                        }                        
                    }
                case "html":
                    {
                        return widgetFormat.uwa;
                    }
            }

            return widgetFormat.unvalid;
        }

        /// <summary>
        /// Loads into the caller's document and returns false instead of throwing, so that
        /// detectWidgetFormat can raise its own message. Setting XmlResolver to null keeps Load
        /// from fetching external DTDs or entities that the file references.
        /// </summary>
        private bool loadXML(string pathToFile, ref XmlDocument doc)
        {
            try
            {
                doc.XmlResolver = null;
                doc.Load(pathToFile);
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
