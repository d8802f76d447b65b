/*
 * Creates a desktop .lnk for the launcher, or starts the launcher through the shell. The shortcut
 * is built by late-bound reflection calls on the WScript.Shell COM object. Both COM objects are
 * released however the steps end.
 */
using System.Diagnostics;
using System.IO;

namespace JaldaRo;

/// <summary>Creates the launcher's desktop shortcut or opens the launcher.</summary>
internal static class InstallerDesktop
{
    internal static void CreateShortcut(string launcher, string name, string? desktopFolder = null)
    {
        // The message is a fixed file name, not the launcher path that was passed in.
        if (!File.Exists(launcher)) throw new FileNotFoundException("神灵洛奇登陆器.exe");
        // A supplied desktopFolder overrides the user's desktop. An empty or blank result is
        // rejected.
        var desktop = desktopFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if (string.IsNullOrWhiteSpace(desktop)) throw new DirectoryNotFoundException("Desktop");
        // Passing true makes a missing ProgID throw here instead of returning null.
        var type = Type.GetTypeFromProgID("WScript.Shell", true)!;
        // Both references are declared outside the try so the finally can release whichever COM
        // objects were created, even if a later step throws.
        object? shell = null, shortcut = null;
        try
        {
            shell = Activator.CreateInstance(type);
            // The shortcut file is named from name; for example, "Game" becomes "Game.lnk" in the
            // desktop folder.
            shortcut = type.InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { Path.Combine(desktop, name + ".lnk") });
            shortcut!.GetType().InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { launcher });
            shortcut.GetType().InvokeMember("WorkingDirectory", System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { Path.GetDirectoryName(launcher)! });
            // The ",0" suffix selects the first icon in the launcher's own resources.
            shortcut.GetType().InvokeMember("IconLocation", System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { launcher + ",0" });
            // Nothing is written to disk until Save is invoked.
            shortcut.GetType().InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, shortcut, Array.Empty<object>());
        }
        finally { if (shortcut is not null) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut); if (shell is not null) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell); }
    }
    /// <summary>
    /// With shell execution the launcher's folder becomes its working directory, so its relative
    /// paths resolve as they would from a shortcut.
    /// </summary>
    internal static void OpenLauncher(string launcher) => Process.Start(new ProcessStartInfo(launcher) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(launcher)! });
}
