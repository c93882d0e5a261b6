/*
 * Reads a definitions file beside the executable to find the AppName and IconFile entries. It then
 * uses the Windows Script Host shell COM object to create a desktop shortcut to "Scan App.exe"
 * with a renamed icon, and a Programs-folder shortcut unless the OS version starts with 6.2. The
 * loop ends at the first IconFile line, so AppName must appear before it or the description stays
 * empty. Progress is written to the console and to an appended log, and both streams are closed in
 * finally.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SetIcon
{
    class Program
    {
        static void Main(string[] args)
        {
            string line; string exepath;
            string appname = "";
            string iconname;
            string desktop;
            string progs;   string osver;
            TextReader tr = null; TextWriter wlog = null;

            try
            {
                exepath = Assembly.GetExecutingAssembly().Location;
                string exedir = Path.GetDirectoryName(exepath);
                                                // set up TextReader for Definitions file
                tr = new StreamReader(exedir + @"\SVEXPrivateLabel\IXNELIADefinitions.txt");

                line = tr.ReadToEnd();          // GetText for IXNELIADefinitions file
                // Splitting on both '\r' and '\n' leaves empty entries between CRLF pairs; these
                // match neither check and are skipped.
                String[] splitPrim = line.Split(new Char[] { '\r', '\n' });
                for (int ip = 0; ip < splitPrim.Length; ip++)
                {
                    // recsec[1] is the text between the first and second colon, so any value
                    // containing a colon is cut off there.
                    String[] recsec = splitPrim[ip].Split(new Char[] { ':' });
                    if (splitPrim[ip].Contains("AppName"))
                    {                               // set up AppName = exe-file name
                        appname = recsec[1];
                        Console.Write(appname + " Setup.. ");
                    }
                    else if (splitPrim[ip].Contains("IconFile"))
                    {                               // read and set icon
                        // Strips the extension, e.g. "IconFile:MyApp.ico" gives "MyApp". A value
                        // without ".ico" makes IndexOf return -1, and Substring then throws.
                        iconname = recsec[1].Substring(0, recsec[1].IndexOf(".ico"));

                        desktop = System.Environment.GetFolderPath(
                                     Environment.SpecialFolder.DesktopDirectory);
                        progs = System.Environment.GetFolderPath(
                                     Environment.SpecialFolder.Programs);
                        // The COM class is looked up by CLSID, falling back to the interop type
                        // name, and is used late-bound through dynamic.
                        Type Wtype = Type.GetTypeFromCLSID(new Guid(
                                             "72C24DD5-D70A-438B-8A42-98424B88AFB8"))
                                     ?? Type.GetType("IWshRuntimeLibrary.WshShell");
                        dynamic shell = Activator.CreateInstance(Wtype);
                        // The second argument opens the log in append mode, so each run adds a
                        // block headed NEW.
                        wlog = new StreamWriter(exedir + @"\SetIcon.txt", true);

                        wlog.WriteLine("\r\n\n\nNEW\r\n");
                        wlog.WriteLine("AppName= " + appname);
                        wlog.WriteLine("IconName= " + iconname);
                        wlog.WriteLine("DesktopFolder= " + desktop);
                        wlog.WriteLine("ProgFolder= " + progs);
                        wlog.WriteLine("ExecutePath= " + exedir);

                        // An existing desktop shortcut with the same name is removed first so the
                        // new one replaces it.
                        if (File.Exists(desktop + "\\" + iconname + ".lnk"))
                        {
                            File.Delete(desktop + "\\" + iconname + ".lnk");
                            wlog.WriteLine("Delete installed Icon\r\n");
                        }
                        // File.Move throws if the target already exists, so a previous renamed
                        // icon is deleted first.
                        if (File.Exists(exedir + @"\SVEXPrivateLabel\" + iconname + ".ico"))
                        {
                            File.Delete(exedir + @"\SVEXPrivateLabel\" + iconname + ".ico");
                        }

                        // TargetApp.ico is consumed by the rename. A later run without a fresh
                        // copy fails here with a FileNotFoundException, which the IOException
                        // handler catches.
                        File.Move(exedir + @"\SVEXPrivateLabel\TargetApp.ico",
                                  exedir + @"\SVEXPrivateLabel\" + iconname + ".ico");

                        var shortcut = shell.CreateShortcut(
                                       desktop + "\\" + iconname + ".lnk");            //  .lnk file

                        shortcut.Description = appname;
                        shortcut.TargetPath = exedir + @"\Scan App.exe";
                        shortcut.IconLocation = exedir + @"\SVEXPrivateLabel\" + iconname + ".ico";
                        shortcut.WorkingDirectory = exedir;
                        shortcut.Save();
                        wlog.WriteLine("Icon .lnk saved\r\n");

                        osver = Environment.OSVersion.Version.ToString();
                        wlog.WriteLine("OS Version \r\n" + osver);
                        // Leaving the loop here skips the Programs-folder shortcut entirely on
                        // versions starting with 6.2.
                        if (osver.StartsWith("6.2"))     // Windows8
                            break;

                        if (File.Exists(progs + "\\" + iconname + ".lnk"))
                        {
                            File.Delete(progs + "\\" + iconname + ".lnk");
                            wlog.WriteLine("Delete ProgFolder entry\r\n");
                        }
                        // This shortcut gets the same target and icon but no working directory.
                        shortcut = shell.CreateShortcut(
                                       progs + "\\" + iconname + ".lnk");             // Program .lnk file

                        shortcut.Description = appname;
                        shortcut.TargetPath = exedir + @"\Scan App.exe";
                        shortcut.IconLocation = exedir + @"\SVEXPrivateLabel\" + iconname + ".ico";
                        shortcut.Save();
                        wlog.WriteLine("ProgFolder .lnk saved\r\n");
                        break;
                    }
                }                           // end-for
            }                               // end-try

            catch (IOException ioe)
            {
                // Only IOException and its subclasses are handled; any other exception propagates
                // after finally runs.
                line = ioe.Message;
                if (wlog != null)
                    wlog.WriteLine("** Catch= " + line);
                else
                    Console.WriteLine("** Catch= " + line);
            }

            finally
            {
                // Both streams are closed whether the run succeeded or failed, so the appended log
                // is flushed.
                if (tr != null) tr.Close();
                if (wlog != null) wlog.Close();
            }
        }
    }
}
