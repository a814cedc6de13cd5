/*
 * Runs the two helper executables from beside the test assembly as separate processes and checks
 * what they do to the file system. Each test makes throwaway folders under the temp path and
 * writes any post-run list there. It then starts the tool and waits with a timeout, so a tool that
 * hangs fails the test instead of blocking it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

public class ToolsTests
{
    /// <summary>
    /// Folder of the test assembly, taken from its CodeBase URI as a local path; the tools are
    /// started from here.
    /// </summary>
    static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ToolsTests).Assembly.CodeBase).LocalPath);

    static string NewFolder()
    {
        // The "N" format gives 32 hex digits without hyphens, so each call yields a new folder
        // name.
        string dir = Path.Combine(Path.GetTempPath(), "evrorotools-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // the .xpr file as ContentManagerFactory.Dispose writes it into the temp folder
    static string WritePostRun(params string[] dirs)
    {
        // Builds a PostRun root holding one Uninstalls list, with a dir-typed Path element for
        // each folder given.
        XElement x = new XElement("PostRun", new XElement("Uninstalls"));
        foreach (string d in dirs)
            x.Element("Uninstalls").Add(new XElement("Path", new XAttribute("type", "dir"), d));
        // Only the bare name is returned. The tool receives it as /file:, and the test later
        // expects the file to be gone from the temp folder.
        string name = "postrun_" + Guid.NewGuid().ToString("N") + ".xpr";
        File.WriteAllText(Path.Combine(Path.GetTempPath(), name), x.ToString());
        return name;
    }

    static Process Start(string program, string args, string workDir = null)
    {
        ProcessStartInfo psi = new ProcessStartInfo(program, args);
        if (workDir != null)
            psi.WorkingDirectory = workDir;
        return Process.Start(psi);
    }

    [Fact]
    public void PostRunRemovesListedProductFoldersAndItsFile()
    {
        string product = NewFolder();
        Directory.CreateDirectory(Path.Combine(product, "data"));
        File.WriteAllText(Path.Combine(product, "data", "content.manifest"), "x");
        string kept = NewFolder();
        // The second entry names a folder that doesn't exist. Exit code 0 and the surviving parent
        // folder show that a missing path is skipped.
        string name = WritePostRun(product, Path.Combine(kept, "missing"));

        Process p = Start(Path.Combine(Bin, "ctvpostrun.exe"), "/app:EvroRo /file:" + name);
        Assert.True(p.WaitForExit(30000));

        Assert.Equal(0, p.ExitCode);
        Assert.False(Directory.Exists(product));
        Assert.True(Directory.Exists(kept));
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name)));
    }

    [Fact]
    public void PostRunWaitsUntilTheAppHasExited()
    {
        // a process with a name of its own stands for the viewer
        string app = "pr" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string appExe = Path.Combine(NewFolder(), app);
        // The sleep binary, copied under that name, lives for as many seconds as its argument,
        // here 3.
        File.Copy("/bin/sleep", appExe);
        Process.Start("chmod", "+x " + appExe).WaitForExit();
        Process viewer = Start(appExe, "3");
        string product = NewFolder();
        string name = WritePostRun(product);

        Process p = Start(Path.Combine(Bin, "ctvpostrun.exe"), "/app:" + app + " /file:" + name);

        // One second in, the tool must still be running and the folder untouched, because the
        // named process hasn't ended yet.
        Assert.False(p.WaitForExit(1000));
        Assert.True(Directory.Exists(product));
        Assert.True(viewer.WaitForExit(10000));
        Assert.True(p.WaitForExit(30000));
        Assert.False(Directory.Exists(product));
    }

    [Fact]
    public void RestarterStartsTheViewerBesideIt()
    {
        string dir = NewFolder();
        File.Copy(Path.Combine(Bin, "CTVRestarter.exe"), Path.Combine(dir, "CTVRestarter.exe"));
        string viewer = Path.Combine(dir, "EvroRo.exe");
        // The script writes started.txt into its working directory.
        File.WriteAllText(viewer, "#!/bin/sh\necho started > started.txt\n");
        Process.Start("chmod", "+x " + viewer).WaitForExit();

        // The restarter runs with the temp folder as its working directory. started.txt turning up
        // in dir therefore shows the viewer was started in its own folder.
        Process p = Start(Path.Combine(dir, "CTVRestarter.exe"), "", Path.GetTempPath());
        Assert.True(p.WaitForExit(30000));

        string started = Path.Combine(dir, "started.txt");
        // Polls up to 50 times at 100 ms, five seconds in all, because the viewer may still be
        // starting after the restarter exits.
        for (int i = 0; i < 50 && !File.Exists(started); i++)
            System.Threading.Thread.Sleep(100);
        Assert.True(File.Exists(started));
    }
}
