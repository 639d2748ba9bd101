namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// One pooled step of an ActionList: the elements it holds, in the order they were added, and
	/// the return to its pool once they have been applied or handed on.
	/// </summary>
	public interface IAction
	{
		ActionElement[] Elements { get; }
		int ElementCount { get; }
		void ReturnToPool();
	}
}
