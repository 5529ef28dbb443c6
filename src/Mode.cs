/// <summary>
/// Where the activation dialog was opened from, so the QR screen knows where to go back to.
/// The homepage calls it fromhome, the dialog normal and the QR screen web: one mode.
/// </summary>
public enum Mode
{
    normal,
    fromar,
    fromhome = normal,
    web = normal,
}
