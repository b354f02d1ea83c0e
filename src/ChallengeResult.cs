/// <summary>
/// Outcomes a challenge can end in, each pinned to an explicit number.
/// </summary>
public enum ChallengeResult
{
	Won = 0,
	Lost = 1,
	Tied = 2
}
