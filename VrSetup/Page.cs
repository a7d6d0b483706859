/// <summary>
/// Which page of the auto-regulation anomaly panel a component serves.
/// </summary>
public enum Page
{
    one,
    two,
}
