/// <summary>
/// The menu writes the upper-case names and ChallengeManager reads Random; both name one value.
/// </summary>
public enum OpponentType
{
    RANDOM = 0,
    FRIEND = 1,
    Random = RANDOM
}
