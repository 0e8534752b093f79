/// <summary>
/// Names eight parameter slots, numbered 0 to 7 in declaration order.
/// </summary>
public enum MathParameters
{
    x = 0,
    z = 1,
    C0 = 2,
    C1 = 3,
    C2 = 4,
    C3 = 5,
    C4 = 6,
    C5 = 7,
}
