/*
 * Draws a dig tile whose Animator state follows the tile's remaining hit points, and can overlay
 * small cubes that mirror per-cell flags. InternalFactoryCreation caches the Animator, subscribes
 * OnDig to the element's DigEvent and plays the current HP state at once; each later DigEvent
 * replays it through SetHP. When the global Match3Data settings ask for locks or connectivity,
 * cubes are created once as children, and Update then switches each cube on or off every frame
 * from the cell at the dig's row and column. CustomDispose unhooks the event and drops the
 * references.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mitosis.MatchThreeGame
{
    [RequireComponent(typeof(Animator))]
    public class DigElementView : BaseElementView
    {
        /// <summary>
        /// Hashes are computed once so SetTrigger can take int ids instead of hashing a string on
        /// every call.
        /// </summary>
        private static int TRIGGER_HP2 = Animator.StringToHash("HP2");
        private static int TRIGGER_HP1 = Animator.StringToHash("HP1");
        private static int TRIGGER_HP0 = Animator.StringToHash("HP0");

        /// <summary>
        /// Cubes created on demand by ShowLocks or ShowConnectivity; they stay null until then, and
        /// Update treats a null _Xul as no overlay at all.
        /// </summary>
        protected GameObject _Xul = null;
        protected GameObject _Xu = null;
        protected GameObject _Xur = null;
        protected GameObject _Xb = null;
        protected GameObject _Xbl = null;

        public Animator Animator { get; private set; }

        public DigElement Dig
        {
            get { return this.Element as DigElement; }
        }
        
        protected override void CustomDispose()
        {
            Animator = null;
            // Unsubscribing stops DigEvent from calling SetHP on this disposed view, whose
            // Animator has just been set to null.
            Dig.DigEvent -= OnDig;

            _Xul = null;
            _Xu = null;
            _Xur = null;
            _Xb = null;
            _Xbl = null;
        }

        protected override void InternalFactoryCreation()
        {
            Animator = this.GetComponent<Animator>();
            
            // Add listener for game logic updates
            Dig.DigEvent += OnDig;
            
            // Set the proper state and animation
            SetHP();
            
            // show lock 
            if(Match3Data.Global.ShowLocks)
            {
                // Locks win: when both settings are on, only the five lock cubes are made.
                ShowLocks();
            }
            else if(Match3Data.Global.ShowConnectivity)
            {
                ShowConnectivity();
            }
        }

        public void OnDig(DigElement dig)
        {
            SetHP();
        }

        protected void SetHP()
        {
            // Only 0, 1 and 2 map to a trigger; any other value, such as 3, leaves the animator in
            // its current state.
            var hp = Dig.CurrentHP;
            
            switch(hp)
            {
                case 0: Animator.SetTrigger(TRIGGER_HP0); break;
                case 1: Animator.SetTrigger(TRIGGER_HP1); break;
                case 2: Animator.SetTrigger(TRIGGER_HP2); break;
            }
        }

        public void ShowConnectivity()
        {
            // Each cube is made only if missing, so repeated calls keep a single set, and cubes
            // already made by ShowLocks are reused as they are.
            if(_Xul == null)
            {
                _Xul = AddConCube(-0.3f, 0.3f);
            }
            if(_Xu == null)
            {
                _Xu = AddConCube(0f, 0.35f);
            }
            if(_Xur == null)
            {
                _Xur = AddConCube(0.3f, 0.3f);
            }
            if(_Xb == null)
            {
                // _Xbl is not created in this mode; Update reads it only while ShowLocks is set.
                _Xb = AddCube(0f, -0.3f);
            }
        }

        /// <summary>
        /// Places a 0.15 unit cube at local (x, y, -0.45), slightly further toward negative z than
        /// AddCube's -0.4.
        /// </summary>
        private GameObject AddConCube(float x, float y)
        {
            GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cube);
            o.transform.SetParent(this.transform);
            o.transform.localPosition = new Vector3(x, y, -0.45f);
            o.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
            
            return o;
        }

        public void ShowLocks()
        {
            if(_Xul == null)
            {
                _Xul = AddCube(-0.3f, 0.3f);
            }
            if(_Xu == null)
            {
                _Xu = AddCube(0f, 0.35f);
            }
            if(_Xur == null)
            {
                _Xur = AddCube(0.3f, 0.3f);
            }
            if(_Xb == null)
            {
                _Xb = AddCube(0f, -0.3f);
            }
            if(_Xbl == null)
            {
                _Xbl = AddCube(-0.3f, -0.3f);
            }
        }

        void Update()
        {
            // Without cubes there is nothing to update; both Show methods create _Xul first.
            if(_Xul == null)
                return;

            // Lock mode: the three cubes at positive y show swap, match and spawn-or-fatigue locks
            // above zero; the two at negative y show a static gem and a gem held by a box or
            // chain.
            if(Match3Data.Global != null && Match3Data.Global.ShowLocks)
            {
                _Xul.SetActive(State.Cells[Dig.Row, Dig.Col].SwapLock > 0);
                _Xu.SetActive(State.Cells[Dig.Row, Dig.Col].MatchLock > 0);
                _Xur.SetActive(State.Cells[Dig.Row, Dig.Col].SpawnLock > 0 || State.Cells[Dig.Row, Dig.Col].FatigueLock > 0);
                _Xb.SetActive(State.Cells[Dig.Row, Dig.Col].Gem != null && State.Cells[Dig.Row, Dig.Col].Gem.IsStatic);
                _Xbl.SetActive(State.Cells[Dig.Row, Dig.Col].Gem != null && (State.Cells[Dig.Row, Dig.Col].Gem.IsImmobilizedByBox || State.Cells[Dig.Row, Dig.Col].Gem.IsImmobilizedByChain));
            }
            else if(Match3Data.Global != null && Match3Data.Global.ShowConnectivity)
            {
                // Connectivity mode tests single bits of UpstreamConnection; for example a value
                // with only the Left flag set lights _Xul and hides the other three cubes.
                _Xu.SetActive((State.Cells[Dig.Row, Dig.Col].UpstreamConnection & (int)CellElement.UpstreamConnectionFlag.Up) != 0);
                _Xul.SetActive((State.Cells[Dig.Row, Dig.Col].UpstreamConnection & (int)CellElement.UpstreamConnectionFlag.Left) != 0);
                _Xur.SetActive((State.Cells[Dig.Row, Dig.Col].UpstreamConnection & (int)CellElement.UpstreamConnectionFlag.Right) != 0);
                _Xb.SetActive((State.Cells[Dig.Row, Dig.Col].UpstreamConnection & (int)CellElement.UpstreamConnectionFlag.UpDirect) != 0);
            }
        }

        /// <summary>
        /// Cube of 0.15 by 0.3 by 0.3 at local z -0.4, parented to this view so it moves with it
        /// and is destroyed with it.
        /// </summary>
        private GameObject AddCube(float x, float y)
        {
            GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cube);
            o.transform.SetParent(this.transform);
            o.transform.localPosition = new Vector3(x, y, -0.4f);
            o.transform.localScale = new Vector3(0.15f, 0.3f, 0.3f);
            
            return o;
        }
    }
}
