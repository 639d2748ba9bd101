/*
 * Abstract board element created with undefined coordinates that stores an integer LinkedRuid and
 * reports itself as a Link element.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
public abstract class LinkedOnboardElement : OnboardElement
{
    const int UNDEFINED_LINK = -1;
	public int LinkedRuid { get; private set; }

	public LinkedOnboardElement(BoardState state, int link) : base(state, -1, -1)
	{
		this.LinkedRuid = link;
	}

	public override BoardElement.TypeOfElement ElementType
	{
		get { return BoardElement.TypeOfElement.Link; }
	}
}
}
