/*
 * Lists named keys from Window to MusicUnavailable with no explicit values, so each key takes its
 * declaration position, counting from zero.
 */
namespace JaldaRo;

internal enum TextKey
{
    Window,
    PreviewWindow,
    Heading,
    Description,
    Browse,
    Install,
    Path,
    Picker,
    InvalidPath,
    Preparing,
    Installing,
    Progress,
    Complete,
    Shortcut,
    Launch,
    Register,
    Finish,
    FinishFailed,
    Language,
    Minimize,
    Close,
    PauseMusic,
    ResumeMusic,
    MusicUnavailable,
}
