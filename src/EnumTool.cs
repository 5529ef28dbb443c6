using System;

/// <summary>
/// Converts between Langue and its name ("zh", "en", ...).
/// </summary>
public static class EnumTool
{
    public static string EnumtoString(Langue lang)
    {
        return lang.ToString();
    }

    /// <summary>
    /// A name that is not a language gives Langue.none.
    /// </summary>
    public static Langue StringtoEnum(string langname)
    {
        if (!CheckLangnameValid(langname))
        {
            return Langue.none;
        }
        return (Langue)Enum.Parse(typeof(Langue), langname);
    }

    public static bool CheckLangnameValid(string langname)
    {
        return langname != null && langname != "none" && Enum.IsDefined(typeof(Langue), langname);
    }
}
