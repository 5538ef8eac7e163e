/*
 * Four record states, which EF Core stores by default as their int values 0 to 3.
 */
namespace Zalvotia.Ics.Blend.Enums;

public enum BlendRecordState
{
    Wight,
    Yellow,
    Orange,
    Red
}
