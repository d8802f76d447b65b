namespace JaldaRo;

/// <summary>Test double for the WPF installer window: SetupInstall reads only the interface language.</summary>
public class InstallerWindow
{
    public string InterfaceLanguageCode { get; init; } = "zh";
}
