/// <summary>
/// The menu writes the upper-case names and ChallengeManager reads the others; both name one value.
/// </summary>
public enum GameType
{
    PVP = 0,
    PARTNERSHIP = 1,
    Partnership = PARTNERSHIP
}
