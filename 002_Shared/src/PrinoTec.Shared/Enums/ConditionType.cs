/*
 * Whether a condition sets a lower or an upper limit; zero matches no member.
 */
namespace PrinoTec.Shared.Enums
{
    public enum ConditionType
    {
        MinLimit = 1,
        MaxLimit = 2,
    }
}
