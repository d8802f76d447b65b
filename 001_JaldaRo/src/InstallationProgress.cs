namespace JaldaRo;

/// <param name="Percent">0–100，整体进度（含下载与解压）</param>
/// <param name="Message">当前步骤，用于状态栏显示</param>
public sealed record InstallationProgress(double Percent, string Message);
