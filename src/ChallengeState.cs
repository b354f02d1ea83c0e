// Challenge.state carries the number, so the server uses the same values.
public enum ChallengeState
{
	yourTurn = 0,
	theirTurn = 1,
	finished = 2
}
