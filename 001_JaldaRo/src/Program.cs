/*
 * Builds the installer window and wires its install callback and default folder. It then either
 * shows the window, or, when given --render and an output path, writes the laid-out content to a
 * 1280×760 PNG and exits with 0.
 */
using System.Windows;

namespace JaldaRo;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        return Run(args);
    }

    private static int Run(string[] args)
    {
        var app = new Application();
        InstallerWindow? window = null;
        // The lambda reads window only when an install runs, which is after the assignment; that
        // is why the null-forgiving operator holds.
        window = new InstallerWindow(
            (target, progress) => SetupInstall.RunAsync(window!, target, progress));
        window.ResolveTarget = SetupInstall.ResolveTarget;
        window.Folder.Text = SetupInstall.DefaultFolder();
        // 仅供开发与交付验证：把渲染后的控件树导出成 PNG。带此参数时不会显示窗口，也不会安装任何文件。
        if (args is { Length: 2 } && args[0] == "--render")
        {
            var content = (FrameworkElement)window!.Content;
            var size = new Size(1280, 760);
            // Measure and Arrange give the content a size even though it is never shown, so Render
            // has something to draw.
            content.Measure(size);
            content.Arrange(new Rect(size));
            content.UpdateLayout();
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(1280, 760, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(content);
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
            using var stream = System.IO.File.Create(args[1]);
            encoder.Save(stream);
            return 0;
        }

        return app.Run(window);
    }
}
