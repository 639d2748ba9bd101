/*
 * Manager type on BaseManager whose constructor, dispose hook and Initialize all have empty
 * bodies.
 */
using Mitosis;

namespace Quavinix
{
    public class Match3Manager : BaseManager<Match3Manager>
    {
        public Match3Manager()
        {
        }

		protected override void CustomDispose()
		{
		}

		public static void Initialize()
		{
		}
	}
}
