/*
 * Tracks the play phase and simulation mode of a meta scene. The phase starts at WaitingToStart,
 * and StartGame moves it to GameStart. In a MonteCarlo simulation, where visuals are skipped,
 * StartGame calls the empty OnGameStartComplete directly.
 */
namespace Mitosis.DecoratorMetaGame
{
    public class DecoratorMetaSceneState
    {
        public enum PlayPhase
        {
            WaitingToStart,
            GameStart,
        }

        public enum SimulationType
        {
            NormalGame,
            AutoPlay,
            MonteCarlo
        }

        public SceneModel Model { get; private set; }
        public ObservableValue<PlayPhase> Phase { get; private set; }

        public SimulationType Simulation { get; private set; }

        /// <summary>
        /// True only for MonteCarlo; AutoPlay and NormalGame still run visuals.
        /// </summary>
        public bool SkipVisuals { get {
                return Simulation == SimulationType.MonteCarlo;
            }
        }

        public DecoratorMetaSceneState(SceneModel scene, SimulationType simulation)
        {
            Model = scene;
            Simulation = simulation;

            Phase = new ObservableValue<PlayPhase>();
            Phase.Value = PlayPhase.WaitingToStart;
        }

        public void StartGame()
        {
            Phase.Value = PlayPhase.GameStart;

            if (SkipVisuals)
            {
                OnGameStartComplete();
            }
        }

        public void OnGameStartComplete()
        {
        }
    }
}
