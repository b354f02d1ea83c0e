/*
 * Scales physics cost with the number of active coins: each updatePhysics call moves a shared band
 * index by at most one step and applies that band's solver iteration count and fixed timestep, so
 * above 70 coins the step becomes 1/10 s.
 */
using UnityEngine;

public static class CDPhysicsTweaker
{
	private static int currentThreshold = 0;
	private static int[] solverCounts = { 7, 7, 7, 7, 7, 7, 7 };
	private static float[] fixedTimeStep = { 1f/30f, 1f/30f, 1f/30f, 1f/30f, 1f/20f, 1f/15f, 1f/10f };
	private static int[] coinCount = { -1, 30, 40, 50, 60, 70, 2000 };


	public static void updatePhysics(int activeCoins)
	{
		if (activeCoins < coinCount[currentThreshold]) {
			currentThreshold -- ;
			Physics.solverIterationCount = solverCounts[currentThreshold];
			Time.fixedDeltaTime = fixedTimeStep[currentThreshold];
		}
		else if (activeCoins > coinCount[currentThreshold + 1])
		{
			currentThreshold ++ ;
			Physics.solverIterationCount = solverCounts[currentThreshold];
			Time.fixedDeltaTime = fixedTimeStep[currentThreshold];
		}
		
		return;
	}
}
