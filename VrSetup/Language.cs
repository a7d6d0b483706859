/// <summary>
/// Languages of the localization table, in the registry's order (0 zh, 1 en, 2 ja).
/// </summary>
public enum Language
{
    zh,
    en,
    ja,
}
