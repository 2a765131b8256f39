/*
 * Declares two enums with fixed integer values: curve segment kinds and turn rules.
 */
namespace GHCsPotrace
{
    public enum CurveKind
    {
        Line = 0,
        Bezier = 1
    }

    public enum TurnPolicy
    {
        minority = 0,
        majority = 1,
        right = 2,
        black = 3,
        white = 4
    }
}
