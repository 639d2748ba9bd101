/*
 * Builds the level's views by loading a prefab by name from a single asset bundle, instantiating
 * it under a parent, fetching the view component and handing it the board view and its element.
 * Create attaches the factory to the Match3View, fixes the bundle name, and makes sure the effect
 * pools exist before any effect is requested. Element views go through CreateElementView and are
 * initialized before PlaceAt moves them into their cell. Cell views are the reverse: they are
 * placed first and initialized after. Gem views are parented to the factory itself, while every
 * other view goes under a parent the caller supplies.
 */
using System;
using UnityEngine;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Builds the level's views from the zone bundle's prefabs, named by the elements' Asset
    /// (cells, gems, blockers, digs, relics, widgets) or by the board (ground and carpet), and
    /// hands out the pooled effects. The effect pools live for the whole app under one kept
    /// anchor; they are made again only when that anchor is gone.
    /// </summary>
    public class AssetFactory : MonoBehaviour
    {
        public const string RAINBOW_BEAM = "RainbowBeam";
        public const string FINALE_COIN = "FinaleCoin";

        private static GameObject _poolAnchor;

        public Match3View Parent { get; private set; }
        public string BundleName { get; private set; }

        public static AssetFactory Create(Match3View parent)
        {
            AssetFactory factory = ObjectUtil.CreateObjectWithComponent<AssetFactory>("AssetFactory", parent.transform);
            factory.Parent = parent;
            // The zone bundle is read only once, here. Every later load uses it, so a zone change
            // after Create has no effect on this factory.
            factory.BundleName = Match3Player.Instance.ZoneBundleName;

            // True on the first Create, and again after the anchor object has been destroyed,
            // because Unity's null check treats a destroyed object as null.
            if (_poolAnchor == null)
            {
                EffectFactoryPool.DisposeAll();
                _poolAnchor = ObjectUtil.CreateEmptyObject("EffectPools", (Transform)null);
                // Keeps the anchor, and the pools under it, across scene loads, so later levels
                // reuse them.
                DontDestroyOnLoad(_poolAnchor);
            }
            // These calls run on every Create, whether or not the anchor was just made.
            // RequestEffect later looks up the pools by effect type.
            EffectPool<BombBlastEffect>.Create(_poolAnchor);
            EffectPool<DigEffect>.Create(_poolAnchor);
            EffectPool<BezierEffect>.Create(_poolAnchor);
            EffectPool<BeamEffect>.Create(_poolAnchor);
            EffectPool<BlockerFatigueEffect>.Create(_poolAnchor);
            EffectPool<CarpetSpawnEffect>.Create(_poolAnchor);
            EffectPool<ExplodeStandardBombEffect>.Create(_poolAnchor);
            EffectPool<ExplodeRainbowBombEffect>.Create(_poolAnchor);
            EffectPool<FinaleCoinEffect>.Create(_poolAnchor);
            EffectPool<FinaleTransformEffect>.Create(_poolAnchor);
            EffectPool<RemoveGemEffect>.Create(_poolAnchor);
            EffectPool<SpawnGemEffect>.Create(_poolAnchor);
            EffectPool<RainbowSequenceEffect>.Create(_poolAnchor);
            return factory;
        }

        /// <summary>
        /// Only Parent is dropped. CreateGoalSprite(GoalModel) reads Parent.State, so it cannot be
        /// used after this.
        /// </summary>
        public void Dispose()
        {
            Parent = null;
        }

        public GemView RequestGemView(BoardView board, GemElement gem)
        {
            // The parent is the factory's own transform, not one the caller supplies.
            return CreateElementView<GemView>(board, gem, gem.Data.Model.Asset, transform);
        }

        public void ReturnGemView(GemView view)
        {
            // Gem views are not kept for reuse. Each one is disposed and then its object is
            // destroyed.
            view.Dispose();
            Destroy(view.gameObject);
        }

        public BaseEffect RequestEffect(Type type, EffectsView view, ActionElement element)
        {
            return EffectFactoryPool.PoolsByType[type].Request(view, element);
        }

        public BaseCellView CreateCellView(BoardView board, CellElement cell, Transform parent)
        {
            // The cell view is placed before FactoryInitialize, so its setup already sees its
            // board position.
            BaseCellView view = Instantiate(LoadPrefab(cell.Data.Model.Asset), parent).GetComponent<BaseCellView>();
            PlaceAt(view.transform, cell.Row, cell.Col);
            view.FactoryInitialize(board, cell);
            return view;
        }

        public BlockerView CreateBlockerView(BoardView board, BlockerElement blocker, Transform parent)
        {
            return CreateElementView<BlockerView>(board, blocker, blocker.Data.Model.Asset, parent);
        }

        public CarpetView CreateCarpetView(BoardView board, CarpetElement carpet, Transform parent)
        {
            // Every carpet uses the board model's single carpet prefab name.
            CarpetView view = CreateElementView<CarpetView>(board, carpet, board.Board.CarpetName, parent);
            PlaceAt(view.transform, carpet.Row, carpet.Col);
            return view;
        }

        public DigElementView CreateDigElementView(BoardView board, DigElement dig, Transform parent)
        {
            // Every dig uses the default dig's asset, whatever the dig element holds.
            DigElementView view = CreateElementView<DigElementView>(board, dig, Match3Data.Digs[Match3Data.DefaultDigName].Model.Asset, parent);
            PlaceAt(view.transform, dig.Row, dig.Col);
            return view;
        }

        public RelicElementView CreateRelic(BoardView board, RelicElement relic, Transform parent)
        {
            RelicElementView view = CreateElementView<RelicElementView>(board, relic, relic.Data.Model.Asset, parent);
            PlaceAt(view.transform, relic.Row, relic.Col);
            return view;
        }

        public WidgetView CreateWidget(BoardView board, WidgetElement widget, Transform parent)
        {
            return CreateElementView<WidgetView>(board, widget, widget.Widget.Model.Asset, parent);
        }

        public Sprite CreateCellSprite(string name)
        {
            return AssetManager.LoadAsset<Sprite>(BundleName, name);
        }

        public Sprite CreateGoalSprite(string name)
        {
            // Uses the same bundle lookup as CreateCellSprite. The two differ only in name.
            return AssetManager.LoadAsset<Sprite>(BundleName, name);
        }

        public Sprite CreateGoalSprite(GoalModel goal)
        {
            // The icon name depends on the current level's model, read through Parent.
            return CreateGoalSprite(goal.GetIconName(Parent.State.Model));
        }

        public BeamView CreateRainbowBeam(Transform parent)
        {
            return Instantiate(LoadPrefab(RAINBOW_BEAM), parent).GetComponent<BeamView>();
        }

        public GameObject CreateFinaleCoin(Transform parent)
        {
            GameObject coin = Instantiate(LoadPrefab(FINALE_COIN), parent);
            // Centers the coin on its parent.
            coin.transform.localPosition = Vector3.zero;
            return coin;
        }

        private T CreateElementView<T>(BoardView board, BoardElement element, string asset, Transform parent) where T : BaseElementView
        {
            T view = Instantiate(LoadPrefab(asset), parent).GetComponent<T>();
            view.FactoryInitialize(board, element);
            return view;
        }

        private GameObject LoadPrefab(string asset)
        {
            return AssetManager.LoadAsset<GameObject>(BundleName, asset);
        }

        /// <summary>
        /// Cells are one local unit apart with row 0 at the top, as the gem layer's anchors are.
        /// </summary>
        private static void PlaceAt(Transform view, int row, int col)
        {
            // Example: row 2, col 3 is placed at (3, -2, 0).
            view.localPosition = new Vector3(col, -row, 0f);
        }
    }
}
