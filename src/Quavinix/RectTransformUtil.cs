using UnityEngine;
using Mitosis;

namespace Quavinix
{
	public class RectTransformUtil
	{
		// Coordinate (position + size of rect only, no Quaternion/Rotation)
		public struct CoordRect
		{
			public Vector3 LowerLeft;
			public Vector3 UpperRight;
			public float CenterX { get { return ((LowerLeft.x + UpperRight.x) / 2); } }
			public float CenterY { get { return ((LowerLeft.y + UpperRight.y) / 2); } }
			public float Width { get { return (UpperRight.x - LowerLeft.x); } }
			public float Height { get { return (UpperRight.y - LowerLeft.y); } }
		}

		//==============================================
		// Properties
		//==============================================
		public Rect UnitRect { get; private set; }
		public bool WidthUsesPixels { get; private set; }
		public bool HeightUsesPixels { get; private set; }
		public Camera ViewCam { get; private set; }
		public float Aspect	{ get { return (float)ViewCam.pixelWidth/(float)ViewCam.pixelHeight; } }

		private CoordRect _camRectZ0 = new CoordRect();

		// Equivalent to _camRectZ0 above, but with accessor to make it readonly
		public CoordRect CameraRect { get { return _camRectZ0; } }

		// Constructor
		public RectTransformUtil( Camera camera, Rect baseRect, bool widthUsesPixels, bool heightUsesPixel )
		{
			ViewCam = camera;
			UnitRect = baseRect;
			WidthUsesPixels = widthUsesPixels;
			HeightUsesPixels = heightUsesPixel;

			float camWidth = CameraUtil.CameraWidthInUnits( camera );
			float camHeight = CameraUtil.CameraHeightInUnits( camera );

			// Unit coordinates are taken about the centre: x = 0.5 maps to the camera centre. For
			// example, x = 0 on a width of 10 units gives a left edge of -5.
			float modLLx = (UnitRect.x - 0.5f) * camWidth;
			float modLLy = (UnitRect.y - 0.5f) * camHeight;
			// Pixel sizes are turned into fractions of the screen; e.g. 540 px on a 1080 px-wide
			// camera gives 0.5.
			float modWidth = widthUsesPixels ? (UnitRect.width / ViewCam.pixelWidth) : UnitRect.width;
			float modHeight = heightUsesPixel ? (UnitRect.height / ViewCam.pixelHeight) : UnitRect.height;
			float modURx = modLLx + modWidth * camWidth;
			float modURy = modLLy + modHeight * camHeight;

			_camRectZ0.LowerLeft = new Vector3( modLLx, modLLy, 0 );
			_camRectZ0.UpperRight = new Vector3( modURx, modURy, 0 );
		}

		// Calculates the rect of the viewable area at a given depth Z
		//  Use skinny triangle alternate edge rule to calc bounds at arbitrary Z
		public CoordRect CalcCameraRectAtZ( float z )
		{
			float dZ = ViewCam.transform.position.z;
			// Scales the z = 0 rect by similar triangles toward the camera. For a camera at z =
			// -10 and a depth of z = 10, the ratio is (-10 - 10) / -10 = 2.
			float ratio = (dZ-z) / dZ;
			CoordRect pane = new CoordRect();	
			pane.LowerLeft.x = _camRectZ0.LowerLeft.x * ratio;
			pane.LowerLeft.y = _camRectZ0.LowerLeft.y * ratio;
			pane.LowerLeft.z = z;
			pane.UpperRight.x = _camRectZ0.UpperRight.x * ratio;
			pane.UpperRight.y = _camRectZ0.UpperRight.y * ratio;
			pane.UpperRight.z = z;
			return pane;
		}

		// Applies the modified transform to a canvas.  Required because transform resize setting 
		//  of an RTransform will deform (not rescale) it.
		public void ApplyToCanvas( Canvas canvas, float z )
		{
			CoordRect pane = CalcCameraRectAtZ(z);

			RectTransform rtransform = canvas.GetComponent<RectTransform>();
			// Size is set from the pane and position from its centre, with no change to scale.
			rtransform.sizeDelta = new Vector2( pane.Width, pane.Height );
			rtransform.position = new Vector3( pane.CenterX, pane.CenterY, z );
		}

		// *** TEST CODE ***
		void AddQuad( float x, float y, float z, float sx, float sy )
		{
			GameObject quad = GameObject.CreatePrimitive( PrimitiveType.Quad );
			quad.transform.position = new Vector3( x, y, z );
			quad.transform.localScale = new Vector3( sx, sy, 1 );			
		}
	}
}
