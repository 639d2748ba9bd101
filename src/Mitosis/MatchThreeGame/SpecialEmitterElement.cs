/*
 * Emitter that takes gems from one of three special factory streams, chosen by the level cell's
 * tag at construction; an unknown tag logs an error and yields no gem.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
public class SpecialEmitterElement : EmitterElement
{
	public enum SpecialType
	{
		special0,
		special1,
		special2,
	}
	
	public SpecialType Special;

	public SpecialEmitterElement(BoardState state, int row, int col) : base(state, row, col)
	{
		Special = (SpecialType)state.Model.Cells[row, col].Tag;
	}

	protected override GemData NextGem()
	{
		switch (Special)
		{
		case SpecialType.special0: return State.Factory.NextGemSpecial0();
		case SpecialType.special1: return State.Factory.NextGemSpecial1();
		case SpecialType.special2: return State.Factory.NextGemSpecial2();

		default:
		{
			Debug.LogError("in SpecialEmitterElement.NextGem(): Unknown special type: " + this.Special);
			return null;
		}
		}
	}
};
}
