/*
 * Round phases, from idle and countdown through battle or race to results.
 */
namespace Zalritor
{
	public enum GameState { Idle, Countdown, Race, Battle, FlagCaptured, Results, FinishRace }
}
