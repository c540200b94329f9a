/// <summary>
/// The two UI themes ThemeManager switches between; the name is what PlayerPrefs keeps under "Theme".
/// </summary>
public enum ThemeType
{
    Dark,
    Light
}
