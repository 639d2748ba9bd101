/*
 * Holds a grid coordinate value type and a demo app that plays any of twelve board assets picked
 * from a splash screen. Start first initializes Match3Data from the `global` settings asset. It
 * then loads application data, bundles and dialogs in the game's order and labels each button text
 * with its slot asset's name. ButtonPressed parses the chosen board, hides the splash and camera,
 * builds a player through the factory and listens for its game-over event. OnGameOver undoes each
 * of those steps.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// Row grows downward and Col grows rightward: Up lowers Row, and Right raises Col.
	/// </summary>
	public struct CellCoord
	{
		public int Row;
		public int Col;

		public static CellCoord Create(int row, int col)
		{
			return new CellCoord{ Row = row, Col = col };
		}

		public static bool operator ==(CellCoord x, CellCoord y)
		{
			return (x.Row == y.Row) && (x.Col == y.Col);
		}

		public static bool operator !=(CellCoord x, CellCoord y)
		{
			return !(x == y);
		}

		public override bool Equals(System.Object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (obj.GetType() == typeof(CellCoord))
			{
				return (this == (CellCoord)obj);
			}

			return false;
		}

		public override int GetHashCode()
		{
			// For int fields GetHashCode is the value itself, so (2,3) hashes to 2*256+3 = 515;
			// (0,256) and (1,0) share 256, but Equals still tells them apart.
			return (Row.GetHashCode() << 8) + Col.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("Coord2D [{0},{1}]", Row, Col);
		}

		/// <summary>
		/// Rows are compared before columns, so a diagonal cell reports its vertical side: from
		/// (2,2), (1,3) gives Up. An equal coordinate also gives Up.
		/// </summary>
		public Match3.Direction GetDirection(CellCoord second)
		{
			if (second.Row < Row)
			{
				return Match3.Direction.Up;
			}
			else if (second.Row > Row)
			{
				return Match3.Direction.Down;
			}
			else if (second.Col < Col)
			{
				return Match3.Direction.Left;
			}
			else if (second.Col > Col)
			{
				return Match3.Direction.Right;
			}
			return Match3.Direction.Up;
		}

		/// <summary>
		/// Steps exactly one cell; a direction outside the four cases returns this same cell.
		/// </summary>
		public CellCoord CoordInDirection(Match3.Direction dir)
		{
			switch (dir)
			{
				case Match3.Direction.Up:
					return Create(Row - 1, Col);
				case Match3.Direction.Down:
					return Create(Row + 1, Col);
				case Match3.Direction.Left:
					return Create(Row, Col - 1);
				case Match3.Direction.Right:
					return Create(Row, Col + 1);
				default:
					return Create(Row, Col);
			}
		}

		/// <summary>
		/// Rotations map to steps in the order down, right, up, left: None gives (Row+1, Col) and
		/// Rot270 gives (Row, Col-1). Any other value returns this cell.
		/// </summary>
		public CellCoord CoordInDirection(Match3.Rotation rot)
		{
			switch (rot)
			{
			    case Match3.Rotation.None:
					return Create(Row + 1, Col);
			    case Match3.Rotation.Rot90:
					return Create(Row, Col + 1);
			    case Match3.Rotation.Rot180:
					return Create(Row - 1, Col);
			    case Match3.Rotation.Rot270:
					return Create(Row, Col - 1);
				default:
					return Create(Row, Col);
			}
		}
	}

	public class MatchThreeDemo : QuavinixApp
	{
		private enum DemoState
		{
			Splash,
			Playing,
			GameOver,
		}

		public GameObject SplashRoot = null;
		public GameObject PlayerRoot = null;
		public Camera MainCamera = null;

		public TextAsset config = null;
		public TextAsset global = null;
		public TextAsset Slot0 = null;
		public TextAsset Slot1 = null;
		public TextAsset Slot2 = null;
		public TextAsset Slot3 = null;
		public TextAsset Slot4 = null;
		public TextAsset Slot5 = null;
		public TextAsset Slot6 = null;
		public TextAsset Slot7 = null;
		public TextAsset Slot8 = null;
		public TextAsset Slot9 = null;
		public TextAsset Slot10 = null;
		public TextAsset Slot11 = null;

		public Text Text0 = null;
		public Text Text1 = null;
		public Text Text2 = null;
		public Text Text3 = null;
		public Text Text4 = null;
		public Text Text5 = null;
		public Text Text6 = null;
		public Text Text7 = null;
		public Text Text8 = null;
		public Text Text9 = null;
		public Text Text10 = null;
		public Text Text11 = null;

		private void Start()
		{
			// The parsed model is kept so its own dialog models are the ones preloaded further
			// down.
			Match3GlobalModel settingsModel = Newtonsoft.Json.JsonConvert.DeserializeObject<Match3GlobalModel>(global.text);
			Match3Data.Initialize(settingsModel);
			// Players come from the match-three factory, as in the game. A level needs the game's
			// data, manifests, bundles and dialogs, which a utility app leaves unloaded: they are
			// loaded as the full game loads them.
			gameFactory = new Match3GamePlayerFactory();
			LoadFullApplication();
			GlobalGameDataManager.LoadCommonGlobalData();
			GlobalGameDataManager.LoadMatch3GlobalData();
			AssetManager.LoadBundle("match3");
			UIDialogManager.Initialize();
			UIDialogManager.LoadBundlePreLoad(settingsModel.GetDialogModels());
			WeekendPromoManager.Initialize();

			// All twelve slot assets and all twelve text fields must be assigned, because each one
			// is read here.
			Text0.text = Slot0.name;
			Text1.text = Slot1.name;
			Text2.text = Slot2.name;
			Text3.text = Slot3.name;
			Text4.text = Slot4.name;
			Text5.text = Slot5.name;
			Text6.text = Slot6.name;
			Text7.text = Slot7.name;
			Text8.text = Slot8.name;
			Text9.text = Slot9.name;
			Text10.text = Slot10.name;
			Text11.text = Slot11.name;
		}

		/// <summary>
		/// Does nothing unless Status is Running. The slot number selects one of the twelve assets
		/// Slot0 to Slot11.
		/// </summary>
		public void ButtonPressed(int slot)
		{
			if (Status != AppStatus.Running)
			{
				return;
			}

			string boardText = null;
			switch (slot)
			{
				case 0:
					boardText = Slot0.text;
					break;
				case 1:
					boardText = Slot1.text;
					break;
				case 2:
					boardText = Slot2.text;
					break;
				case 3:
					boardText = Slot3.text;
					break;
				case 4:
					boardText = Slot4.text;
					break;
				case 5:
					boardText = Slot5.text;
					break;
				case 6:
					boardText = Slot6.text;
					break;
				case 7:
					boardText = Slot7.text;
					break;
				case 8:
					boardText = Slot8.text;
					break;
				case 9:
					boardText = Slot9.text;
					break;
				case 10:
					boardText = Slot10.text;
					break;
				case 11:
					boardText = Slot11.text;
					break;
			}

			// The chosen board is played in place of the splash until the game is over.
			BoardModel board = Newtonsoft.Json.JsonConvert.DeserializeObject<BoardModel>(boardText);
			SplashRoot.SetActive(false);
			// The demo camera stays off while the board plays; OnGameOver turns it back on.
			MainCamera.enabled = false;
			gameFactory.CreatePlayer(board, Match3Constants.Difficulty.Normal);
			// Subscribed only after CreatePlayer, because GamePlayerInstance is the new player.
			gameFactory.GamePlayerInstance.GameOverEvent += OnGameOver;
			gameFactory.GamePlayerInstance.StartGame(false, 0, null, false);
		}

		private void OnGameOver(Match3Constants.GameResults results)
		{
			// The handler is removed before DestroyPlayer, so the destroyed player keeps no
			// reference back to this demo.
			QuavinixApp.Instance.gameFactory.GamePlayerInstance.GameOverEvent -= OnGameOver;

			QuavinixApp.Instance.gameFactory.GamePlayerInstance.DestroyPlayer();
			SplashRoot.SetActive(true);
			MainCamera.enabled = true;
		}
	}
}
