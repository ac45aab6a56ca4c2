// Stand-in for the VB-CABLE driver pack's custom installer and uninstaller, third-party programs that install a
// Windows audio driver. Built once and packed under both names, it installs no driver: it writes Output.log beside
// itself with the line its action, told by its own file name, reports on success.
using System;
using System.IO;

static class VBCableSetup
{
    static int Main()
    {
        var program = AppDomain.CurrentDomain.FriendlyName;
        var line = program.Contains("_uninstall") ? "Driver has been removed from the system" : "Installation Complete and Successful";
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Output.log"), line + Environment.NewLine);
        return 0;
    }
}
