/// <summary>
/// 语言. The values are fixed by the language buttons "Button2/5/8/9", whose number is parsed
/// back into this enum; none means no language chosen yet.
/// </summary>
public enum Langue
{
    none = -1,
    ja = 1,
    ko = 2,
    es = 5,
    en = 8,
    zh = 9,
}
