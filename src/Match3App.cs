/*
 * Installs the match-three player factory before the base app runs its own start-up loading.
 */
using Mitosis;
using Mitosis.MatchThreeGame;
using Quavinix;

public class Match3App : MiderelApp
{
    protected override void CustomStartLoading()
    {
        gameFactory = new Match3GamePlayerFactory();
        base.CustomStartLoading();
    }
}
