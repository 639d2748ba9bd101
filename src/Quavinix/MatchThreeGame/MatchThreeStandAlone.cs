using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// A standalone app entry that holds one board asset; Start does nothing.
	/// </summary>
	public class MatchThreeStandAlone : QuavinixApp
	{
		public GameObject PlayerRoot = null;
		public TextAsset StandAloneBoard = null;

		void Start()
		{
		}
	}
}
