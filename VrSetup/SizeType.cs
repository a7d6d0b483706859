/// <summary>
/// The system's font size setting, as LocalizationManager reports it.
/// </summary>
public enum SizeType
{
    Normal,
}
