using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Communication;

// A copy of the programs' folder with its Communication.cnf, the stand-ins started for a test and
// a project folder; everything started is ended on Dispose.
public class Rig : IDisposable
{
    /// <summary>
    /// Ports start at 10000 + (process id % 1000) * 20, so concurrent test processes draw from
    /// different ranges of 20: process 4321 starts at 16420 and its first Port() is 16421.
    /// </summary>
    static int nextPort = 10000 + Process.GetCurrentProcess().Id % 1000 * 20;
    /// <summary>
    /// The build output is found four folders above the test binaries' folder.
    /// </summary>
    public static string Build = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../build"));
    public string Dir = Path.Combine(Path.GetTempPath(), "rig-" + Guid.NewGuid());
    public string Project;
    public Process Stub;    // the last device stand-in started
    List<Process> processes = new List<Process>();
    /// <summary>
    /// Lines arrive on each process's reader thread, so every access to a list is made under a lock
    /// on that list.
    /// </summary>
    Dictionary<Process, List<string>> output = new Dictionary<Process, List<string>>();

    public Rig()
    {
        Directory.CreateDirectory(Dir);
        // Only the top-level files are copied; subfolders of the build folder are not.
        foreach (string file in Directory.GetFiles(Build))
            File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
        Project = Path.Combine(Dir, "project");
        Directory.CreateDirectory(Project);
        File.WriteAllText(Path.Combine(Project, "project.inf"), "ELP20\n");
        // A fixed seed gives the same files on each run: version.bin is 16 bytes and the others
        // 300 to 799 bytes, since Next(500) returns 0 to 499.
        Random random = new Random(1);
        foreach (string name in new string[] { "project", "regsdefvals", "alarms", "regsdescr", "menuctrl", "bacnetconf", "version" })
        {
            byte[] data = new byte[name == "version" ? 16 : 300 + random.Next(500)];
            random.NextBytes(data);
            File.WriteAllBytes(Path.Combine(Project, name + ".bin"), data);
        }
    }

    public static int Port()
    {
        // Interlocked keeps two callers from getting the same port.
        return Interlocked.Increment(ref nextPort);
    }

    public static CurrentConfiguration Config(ComModeType mode, TCPUDPModeType tcpudp, int port)
    {
        CurrentConfiguration c = new CurrentConfiguration();
        c.ComMode = mode;
        c.TcpUdpMode = tcpudp;
        c.LocalAddr = "127.0.0.1";
        c.RemoteAddr = "127.0.0.2";
        c.TcpUdpPort = port;
        c.BACnetPort = port;
        c.BroadcastIPs = new string[] { "127.0.0.2" };
        c.BACnetTimeout = 2000;
        return c;
    }

    public void Write(CurrentConfiguration c)
    {
        // writeConfiguration saves Configuration.Current, so that is set first; it also stays set
        // for the test process afterwards.
        Configuration.Current = c;
        Configuration.writeConfiguration(Path.Combine(Dir, "Communication.cnf"));
    }

    public Process Start(string program, string arguments, params string[] environment)
    {
        ProcessStartInfo info = new ProcessStartInfo(program, arguments);
        info.UseShellExecute = false;
        info.WorkingDirectory = Dir;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        // Extra variables come as name, value pairs; an odd last name is ignored by the i + 1
        // check.
        for (int i = 0; i + 1 < environment.Length; i += 2)
            info.EnvironmentVariables[environment[i]] = environment[i + 1];
        Process process = new Process();
        process.StartInfo = info;
        List<string> lines = new List<string>();
        // The end of output arrives as a null line, which is stored too; Value skips it.
        process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (lines) lines.Add(e.Data); };
        process.Start();
        // Asynchronous reading can begin only after Start.
        process.BeginOutputReadLine();
        processes.Add(process);
        output[process] = lines;
        return process;
    }

    // the device stand-in; returns the folder where it keeps what it receives
    public string Device(string link, params string[] options)
    {
        string folder = Path.Combine(Dir, "device-" + Guid.NewGuid());
        Stub = Start("mono", Path.Combine(Dir, "DeviceStub.exe") + " link=" + link + " folder=" + folder + " " + string.Join(" ", options));
        WaitFor(Path.Combine(folder, "registers.bin"), 20);
        Thread.Sleep(300);
        return folder;
    }

    public Process Upload(string arguments, params string[] environment)
    {
        // The project folder is always the first argument, ahead of the test's own.
        return Start("mono", Path.Combine(Dir, "ApplicationUploader.exe") + " " + Project + " " + arguments, environment);
    }

    // true once a process has printed the line
    public bool Printed(Process process, string line, int seconds)
    {
        // Polls every 100 ms, so seconds * 10 checks in all.
        for (int t = 0; t < seconds * 10; t++)
        {
            lock (output[process])
                if (output[process].Contains(line))
                    return true;
            Thread.Sleep(100);
        }
        return false;
    }

    // the value of a NAME=value line that a process printed before it ended
    public int Value(Process process, string name)
    {
        // Waiting for exit makes sure all lines are in; the first NAME= line wins and its value is
        // parsed as an int, and a missing line throws.
        process.WaitForExit();
        lock (output[process])
            foreach (string line in output[process])
                if (line != null && line.StartsWith(name + "="))
                    return int.Parse(line.Substring(name.Length + 1));
        throw new InvalidOperationException(name + " not printed");
    }

    public static bool WaitFor(string file, int seconds)
    {
        for (int t = 0; t < seconds * 10 && !File.Exists(file); t++)
            Thread.Sleep(100);
        // The 200 ms pause comes even when the file was already found, before the final check.
        Thread.Sleep(200);
        return File.Exists(file);
    }

    public void AssertSame(string device, params string[] names)
    {
        foreach (string name in names)
            Xunit.Assert.Equal(File.ReadAllBytes(Path.Combine(Project, name)), File.ReadAllBytes(Path.Combine(device, name)));
    }

    public void Dispose()
    {
        // Kill throws for processes that have already ended; that failure, and any failure to
        // wait, is ignored so every process gets its turn.
        foreach (Process process in processes)
        {
            try
            {
                process.Kill();
                process.WaitForExit(2000);
            }
            catch (Exception)
            {
            }
        }
        // Closes the link that tests open in-process through Connection.
        Connection.Close();
        try
        {
            // Deleting may fail while files are still in use; the folder is then left behind.
            Directory.Delete(Dir, true);
        }
        catch (Exception)
        {
        }
    }
}
