/*
 * Runs the installed SetIcon program as a separate dotnet process inside a throwaway folder tree,
 * then checks its console output, the icon file it renames, and the shortcuts and log it writes.
 * Each test gets its own temporary root: a field initializer creates it, the constructor fills it,
 * and Dispose removes it recursively, since xUnit builds a new instance for every test. Run starts
 * the process with HOME and the working folder redirected, reads all of standard output before
 * waiting, and requires exit code zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetIcon.Tests
{
    // Each test installs SetIcon.dll in root/app, with root/home/Desktop as HOME and root/work as the
    // working folder, and starts it as a user does: dotnet app/SetIcon.dll.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so root already exists when the
        /// constructor builds paths under it.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("SetIcon").FullName;
        readonly string app;

        public ProgramTests()
        {
            app = Path.Combine(root, "app");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(Path.Combine(root, "home", "Desktop"));
            Directory.CreateDirectory(Path.Combine(root, "work"));
            // Only the assembly and its runtime config are copied; dotnet needs the runtimeconfig
            // file to start a framework-dependent dll.
            foreach (string f in new[] { "SetIcon.dll", "SetIcon.runtimeconfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(app, f));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        string Run()
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = Path.Combine(root, "work"),
                RedirectStandardOutput = true,
            };
            psi.ArgumentList.Add(Path.Combine(app, "SetIcon.dll"));
            // Overriding HOME sends the desktop shortcut into root/home/Desktop instead of the
            // real user's desktop.
            psi.Environment["HOME"] = Path.Combine(root, "home");
            using var p = Process.Start(psi);
            // Reading to the end before WaitForExit keeps the child from blocking on a full output
            // pipe while the test waits.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Because a nonzero exit fails here, the failure test also expects the program to
            // catch its errors and exit with 0.
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        [Fact]
        public void RenamesIconAndMakesShortcuts()
        {
            // Arbitrary bytes; the test only checks that they survive the rename unchanged.
            byte[] icon = { 0, 0, 1, 0, 42 };
            File.WriteAllText(app + @"\SVEXPrivateLabel\IXNELIADefinitions.txt",
                              "AppName:Scan Pro\r\nVendor:Acme\r\nIconFile:ScanPro.ico\r\n");
            File.WriteAllBytes(app + @"\SVEXPrivateLabel\TargetApp.ico", icon);
            string desktopLink = Path.Combine(root, "home", "Desktop") + @"\ScanPro.lnk";
            File.WriteAllText(desktopLink, "old");

            Assert.Contains("Scan Pro Setup.. ", Run());

            Assert.False(File.Exists(app + @"\SVEXPrivateLabel\TargetApp.ico"));
            Assert.Equal(icon, File.ReadAllBytes(app + @"\SVEXPrivateLabel\ScanPro.ico"));
            foreach (string link in new[] { desktopLink, Path.Combine(root, "work", @"\ScanPro.lnk") })
            {
                string text = File.ReadAllText(link);
                Assert.Contains("Name=Scan Pro\n", text);
                Assert.Contains("\"" + app + "\\Scan App.exe\"", text);
                Assert.Contains("Icon=" + app + @"\SVEXPrivateLabel\ScanPro.ico", text);
            }
            string log = File.ReadAllText(app + @"\SetIcon.txt");
            Assert.Contains("AppName= Scan Pro", log);
            Assert.Contains("Delete installed Icon", log);
            Assert.Contains("Icon .lnk saved", log);
            Assert.Contains("ProgFolder .lnk saved", log);
        }

        [Fact]
        public void ReportsIOFailureOnConsoleUntilLogIsOpen()
        {
            // No definitions file exists yet, so the caught error appears on the console.
            string output = Run();
            Assert.Contains("** Catch= ", output);
            Assert.Contains(@"\SVEXPrivateLabel\IXNELIADefinitions.txt", output);

            File.WriteAllText(app + @"\SVEXPrivateLabel\IXNELIADefinitions.txt",
                              "AppName:Scan Pro\r\nIconFile:ScanPro.ico\r\n");
            // With definitions present, the caught error goes to SetIcon.txt, not the console.
            Assert.DoesNotContain("** Catch= ", Run());
            Assert.Contains("** Catch= ", File.ReadAllText(app + @"\SetIcon.txt"));
        }
    }
}
