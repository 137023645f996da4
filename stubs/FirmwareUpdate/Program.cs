// Stand-in for FirmwareUpdate.exe, the maker's separate flashing program, which is not on this
// machine. It flashes nothing: it appends the argument it was started with (the path of
// devices\<name>.bin) to FirmwareUpdate.log beside it and exits, so the hand-off can be checked.
using System;
using System.IO;

class FirmwareUpdate
{
    static void Main(string[] args)
    {
        // the uploader starts it as <folder>\FirmwareUpdate.exe
        string folder = Path.GetDirectoryName(typeof(FirmwareUpdate).Assembly.Location.Replace('\\', '/'));
        File.AppendAllText(Path.Combine(folder, "FirmwareUpdate.log"), string.Join(" ", args) + "\n");
    }
}
