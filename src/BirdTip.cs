/// <summary>
/// Indices into Bird.bonusTips.
/// </summary>
public static class BirdTip
{
    public const int Perfect = 0;
    public const int Fair = 1;
}
