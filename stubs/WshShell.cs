// Stand-in for the Windows shell object WScript.Shell (Windows Script Host) where Windows is absent:
// only the members SetIcon calls. A shortcut is saved as a plain-text Desktop Entry, not a Windows .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// Any file name is accepted here, unlike WScript.Shell, which rejects a path not ending in
        /// .lnk or .url.
        /// </summary>
        public WshShortcut CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    public class WshShortcut
    {
        private readonly string path;

        public WshShortcut(string path)
        {
            this.path = path;
        }

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string IconLocation { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllText(path, "[Desktop Entry]\nType=Application\nName=" + Description
                + "\nExec=\"" + TargetPath + "\"\nIcon=" + IconLocation + "\nPath=" + WorkingDirectory + "\n");
        }
    }
}
