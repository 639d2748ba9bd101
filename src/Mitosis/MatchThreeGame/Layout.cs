/*
 * Turns the camera's design parameters into a world-unit layout of the screen, then derives from
 * it the board's scale and placement. The constructor calls CalculateLayout right away, so the
 * parent's cameras and board state must already exist. The layout splits the view into a HUD band
 * on the left and a playable strip, sizes the 2D camera to match, and centres the board in the
 * strip. The results are stored in properties with private setters for other views to read.
 * BuildGuides can add marker spheres at key positions under one "Guides" object.
 */
using UnityEngine;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
    public class Layout : DisposableObject
    {
        private GameObject _guides;

        public Layout(Match3View parent)
        {
            this.Parent = parent;
            this.CalculateLayout();
        }

        public Match3View Parent { get; private set; }
        public BoardState State { get { return this.Parent.State.Board; } }
        public BoardVisualsModel Visuals { get { return this.Parent.State.Model.Visuals; } }

        public int Rows { get { return this.State.Model.Rows; } }
        public int Columns { get { return this.State.Model.Columns; } }
        public CameraUtil.DesignParameters CameraParameters { get { return Match3Data.Global.CameraParams; } }

        public float PPU { get; private set; }
        public float Aspect { get; private set; }
        public float HeightUnits { get; private set; }
        public float WidthUnits { get; private set; }
        public float HudAreaWidthUnits { get; private set; }
        public float PlayableAreaWidthUnits { get; private set; }
        public float PlayableAreaCenterXUnits { get; private set; }
        public Vector3 BoardPosition { get; private set; }
        public float BoardScale { get; private set; }
        public Vector3 BoardScaleVector { get; private set; }
        public Vector3 SunVector { get; private set; }
        public Vector3 BoardCenterWorldPosition { get; private set; }

        protected override void CustomDispose()
        {
            this.Parent = null;
        }

        public void CalculateLayout()
        {
            // our Y unit is independent of our X unit

            CameraUtil.ApplyPerspective(this.Parent.Camera3D, this.CameraParameters);

            // For example, a design height of 1536 with a PPU of 100 gives 15.36 height units, and
            // an aspect of 1.5 then gives 23.04 width units.
            this.PPU = this.CameraParameters.PPU;
            this.Aspect = this.Parent.Camera3D.aspect;

            // Y Units span from -height/2 to height/2.
            this.HeightUnits = this.CameraParameters.DesignHeight / this.PPU;

            // X Units span from -width/2 to width/2.
            this.WidthUnits = this.HeightUnits * this.Aspect;
            // The HUD band is a fraction of the width; for example, fractions adding up to 0.25
            // give 5.76 of 23.04 units, leaving 17.28 for play.
            this.HudAreaWidthUnits = this.WidthUnits * (Match3Data.Global.HudLeftMarginPercent + Match3Data.Global.HudWidthPercent);
            this.PlayableAreaWidthUnits = this.WidthUnits - this.HudAreaWidthUnits;
            // With the HUD band at the left edge, the playable strip runs from -W/2 + H to W/2, so
            // its midpoint is H/2 (2.88 in the example).
            this.PlayableAreaCenterXUnits = this.HudAreaWidthUnits / 2;

            // Adjust the 2D camera for screen size
            this.Parent.Camera2D.orthographicSize = (this.HeightUnits / 2);

            // Compute board placement and scale
            float cellHeight = (this.HeightUnits * 0.8f) / (this.Rows - 1);
            float cellWidth = ((this.PlayableAreaWidthUnits) * 0.8f) / this.Columns;

            // A 4x3 aspect ratio (1.333...) will consume more screen
            // space above and below the board.
            // This algorithm will force zoomed in boards for large (>= 16x10?) aspect ratios
            float zoomInFactor = (this.Aspect - 1.3333334f) / (1.6f - 1.3333334f);
            // Maps aspect 4:3 to 0 and 1.6 to 1, with values clamped outside that range; for
            // example, aspect 1.5 gives (1.5 - 1.333) / (1.6 - 1.333) = 0.625.
            zoomInFactor = Mathf.Clamp(zoomInFactor, 0f, 1f);

            this.BoardScale = Match3Data.Global.MinBoardScale + (Match3Data.Global.MaxBoardScale - Match3Data.Global.MinBoardScale) * zoomInFactor;
            // A per-board fixed scale replaces the aspect-based scale entirely.
            if (Visuals.UseScale == true)
            {
                this.BoardScale = Visuals.Scale;
            }

            // Compute scaling vector to make the new unit system
            this.BoardScaleVector = new Vector3(this.BoardScale, this.BoardScale, this.BoardScale);

            // Anchors sit at cell centres (column c at x = c), so the half-cell term centres the
            // board; with 8 columns, scale 1 and centre 2.88, x = 2.88 - 4 + 0.5 = -0.62.
            float x = this.PlayableAreaCenterXUnits - this.Columns * this.BoardScale / 2.0f + 0.5f * this.BoardScale;
            float y = this.Rows * this.BoardScale / 2.0f;
            // The board's visual offsets are added last, after centring.
            this.BoardPosition = new Vector3(x + this.State.Model.Visuals.OffsetX, y + this.State.Model.Visuals.OffsetY);

            this.BoardCenterWorldPosition = this.BoardPosition + new Vector3(this.Columns / 2.0f, -this.Rows / 2.0f, 0);
        }
        private void BuildGuides()
        {
            // Guides are built only once; later calls return without adding more spheres.
            if (_guides == null)
            {
                _guides = ObjectUtil.CreateEmptyObject("Guides", this.Parent.transform);
            }
            else
            {
                return;
            }

            // These four corners come straight from the design height and PPU.
            AddSphere(CameraParameters.DesignHeight / 2f / PPU * Aspect, CameraParameters.DesignHeight / 2f / PPU);
            AddSphere(CameraParameters.DesignHeight / 2f / PPU * Aspect, -CameraParameters.DesignHeight / 2f / PPU);
            AddSphere(-CameraParameters.DesignHeight / 2f / PPU * Aspect, CameraParameters.DesignHeight / 2f / PPU);
            AddSphere(-CameraParameters.DesignHeight / 2f / PPU * Aspect, -CameraParameters.DesignHeight / 2f / PPU);

            // The next four mark the corners of the computed width and height units.
            AddSphere(WidthUnits / 2f, HeightUnits / 2f);
            AddSphere(WidthUnits / 2f, -HeightUnits / 2f);
            AddSphere(-WidthUnits / 2f, HeightUnits / 2f);
            AddSphere(-WidthUnits / 2f, -HeightUnits / 2f);

            // center
            AddSphere(0, 0);

            // Marks the centre of the playable strip.
            AddSphere(PlayableAreaCenterXUnits, 0);
        }

        private void AddSphere(float x, float y)
        {
            GameObject refAssets = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            refAssets.transform.position = new Vector3(x, y, 0);
            // Each marker is a sphere 0.3 units across, placed in world space before it is
            // parented.
            refAssets.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            refAssets.transform.SetParent(_guides.transform);
        }

        private void AddQuad(float x, float y, float sx, float sy)
        {
            GameObject refAssets = GameObject.CreatePrimitive(PrimitiveType.Quad);
            refAssets.transform.position = new Vector3(x, y, 0);
            refAssets.transform.localScale = new Vector3(sx, sy, 1);
            refAssets.transform.SetParent(_guides.transform);
        }
    }
}
