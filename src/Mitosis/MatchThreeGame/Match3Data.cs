/*
 * Builds static lookup tables for match-three content from a global model, wrapping each record in
 * a data class with derived fields. Initialize must run before anything reads Match3Data. It
 * stores the model, fills name-keyed tables and a first-gem-per-color table, groups rules by
 * pattern and creates the evaluator. Gems are loaded before rules because RuleData looks up its
 * spawned gems in Gems while it is being constructed. GemData precomputes flags from color, effect
 * and properties, and RelicData turns a size value into width and height.
 */
using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
    public class GemData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public GemData(GemModel model)
        {
            Model = model;
            // Property names from the model are parsed into one flags value, which HasProperty
            // then tests.
            Properties = (Match3.GemProperties)Match3.GemPropertiesConverter.FromStringList(model.Properties);

            // Handle some convenience cases to make the code more readable
            IsBasicColor = ((int)Model.Color & Match3.BasicColors) != 0;
            IsDropper = (Model.Color == Match3Constants.Color.Dropper);
            IsBomb = Match3.IsAnyBombEffect(Model.Effect);
            IsRainbowBomb = (Model.Effect == Match3Constants.GemEffect.RainbowBomb);
            // Rainbow bombs are excluded explicitly, whatever IsNormalBombEffect returns for them.
            IsBasicBomb = (IsRainbowBomb == false && Match3.IsNormalBombEffect(Model.Effect));
            IsMergedBomb = (Match3.IsMergeBombEffect(Model.Effect));
            IsCompatibleWithRainbow = HasProperty(Match3.GemProperties.RainbowPairable);
            IsDud = HasProperty(Match3.GemProperties.Dud);
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public GemModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public Match3Constants.GemEffect Effect { get { return Model.Effect; } }
        public Match3Constants.Color Color { get { return Model.Color; } }
        public int Points { get { return Model.Points; } }
        public Match3.GemProperties Properties { get; private set; }
        public bool IsBasicColor { get; private set; }
        public bool IsDropper { get; private set; }
        public bool IsBomb { get; private set; }
        public bool IsBasicBomb { get; private set; }
        public bool IsRainbowBomb { get; private set; }
        public bool IsMergedBomb { get; private set; }
        public bool IsCompatibleWithRainbow { get; private set; }
        public bool IsDud { get; private set; }

        /// <SUMMARY>
        /// Public methods
        /// </SUMMARY>
        public bool HasColor(Match3Constants.Color target) { return (Color & target) != 0; }
        public bool HasProperty(Match3.GemProperties target) { return (Properties & target) != 0; }
    }

    public static class Match3Data
    {
        public static Match3GlobalModel Global { get; private set; }

        public static Dictionary<string, CellData> Cells { get; private set; }
        public static Dictionary<string, GemData> Gems { get; private set; }
        public static Dictionary<string, BlockerData> Blockers { get; private set; }
        public static Dictionary<string, DigData> Digs { get; private set; }
        public static Dictionary<string, RelicData> Relics { get; private set; }
        public static Dictionary<string, WidgetData> Widgets { get; private set; }
        public static Dictionary<Match3Constants.Color, GemData> GemByColor { get; private set; }
        public static IMatch3Evaluator Evaluator { get; private set; }
        public static Dictionary<Match3.RulePattern, List<RuleData>> Rules { get; private set; }

        /// <summary>
        /// These are default content names, stored as mutable static fields.
        /// </summary>
        public static string DefaultContainerCellName = "Container";
        public static string DefaultSolidCellName = "Solid";
        public static string DefaultEmitterCellName = "Emitter";
        public static string DefaultSpecialEmitterCellName = "SpecialEmitter";
        public static string DefaultConsumerCellName = "Consumer";
        public static string DefaultImportCellName = "Import";
        public static string DefaultExportCellName = "Export";
        public static string DefaultDigName = "Dig";
        public static string DefaultGemName = "Red";

        public static void Initialize(Match3GlobalModel global)
        {
            Global = global;

            // Dictionary.Add throws on duplicate names, so each Name must be unique within its
            // list, and the same holds for every table below.
            Cells = new Dictionary<string, CellData>(Global.Cells.Count);
            for (int i = 0; i < Global.Cells.Count; i++)
                Cells.Add(Global.Cells[i].Name, new CellData(Global.Cells[i]));

            Gems = new Dictionary<string, GemData>(Global.Gems.Count);
            GemByColor = new Dictionary<Match3Constants.Color, GemData>();
            for (int i = 0; i < Global.Gems.Count; i++)
            {
                Gems.Add(Global.Gems[i].Name, new GemData(Global.Gems[i]));
                // The first gem of each color in list order wins. The stored GemData is a separate
                // instance from the one in Gems.
                if (!GemByColor.ContainsKey(Global.Gems[i].Color))
                    GemByColor.Add(Global.Gems[i].Color, new GemData(Global.Gems[i]));
            }

            Blockers = new Dictionary<string, BlockerData>(Global.Blockers.Count);
            for (int i = 0; i < Global.Blockers.Count; i++)
                Blockers.Add(Global.Blockers[i].Name, new BlockerData(Global.Blockers[i]));

            Digs = new Dictionary<string, DigData>(Global.Digs.Count);
            for (int i = 0; i < Global.Digs.Count; i++)
                Digs.Add(Global.Digs[i].Name, new DigData(Global.Digs[i]));

            Relics = new Dictionary<string, RelicData>(Global.Relics.Count);
            for (int i = 0; i < Global.Relics.Count; i++)
                Relics.Add(Global.Relics[i].Name, new RelicData(Global.Relics[i]));

            Widgets = new Dictionary<string, WidgetData>(Global.Widgets.Count);
            for (int i = 0; i < Global.Widgets.Count; i++)
                Widgets.Add(Global.Widgets[i].Name, new WidgetData(Global.Widgets[i]));

            Rules = new Dictionary<Match3.RulePattern, List<RuleData>>();
            // Every defined pattern gets a list, even an empty one, so Rules[pattern] never throws
            // for a defined value. A rule whose pattern is not defined would throw
            // KeyNotFoundException on the next line.
            foreach (Match3.RulePattern pattern in System.Enum.GetValues(typeof(Match3.RulePattern)))
                Rules.Add(pattern, new List<RuleData>());
            for (int i = 0; i < Global.Rules.Count; i++)
                Rules[Global.Rules[i].Pattern].Add(new RuleData(Global.Rules[i]));

            Evaluator = new Match3Evaluator();
        }

        /// <summary>
        /// The static tables are left in place and are only replaced by the next Initialize.
        /// </summary>
        public static void Uninitialize()
        {
        }

        public static GemData FindFirstGemOfColor(Match3Constants.Color color)
        {
            // This does an exact color match, unlike HasColor. Dictionary enumeration order is
            // unspecified, so with several gems of one color the one returned is not fixed by this
            // code. It returns null if no gem matches.
            foreach (GemData gem in Gems.Values)
                if (gem.Color == color)
                    return gem;

            return null;
        }

        public static float CalcCollectionArcZ(float dist)
        {
            // The arc scales with distance and is clamped. For example, with PerUnitCollectArcZ
            // 0.5, min 1 and max 4, a distance of 2 gives 1, and a distance of 10 gives 5, clamped
            // to 4. If min exceeds max, max wins.
            float arcZ = dist * Global.PerUnitCollectArcZ;
            arcZ = System.Math.Max(arcZ, Global.MinCollectArcZ);
            arcZ = System.Math.Min(arcZ, Global.MaxCollectArcZ);
            return arcZ;
        }

    }

    public class RelicData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public RelicData(RelicModel model)
        {
            Model = model;

            // Size reads Model, so Model must be set first. Sizes not listed leave Width and
            // Height at 0. Each case name gives width then height, so _2x3 means 2 wide by 3 high.
            switch (Size)
            {
                case RelicModel.RelicSize._1x1:
                    Width = 1;
                    Height = 1;
                    break;
                case RelicModel.RelicSize._1x2:
                    Width = 1;
                    Height = 2;
                    break;
                case RelicModel.RelicSize._2x3:
                    Width = 2;
                    Height = 3;
                    break;
                case RelicModel.RelicSize._2x4:
                    Width = 2;
                    Height = 4;
                    break;
                case RelicModel.RelicSize._3x4:
                    Width = 3;
                    Height = 4;
                    break;
                case RelicModel.RelicSize._3x6:
                    Width = 3;
                    Height = 6;
                    break;
                case RelicModel.RelicSize._4x8:
                    Width = 4;
                    Height = 8;
                    break;
            }
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public RelicModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public RelicModel.RelicSize Size { get { return Model.Size; } }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class RuleData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public RuleData(RuleModel model)
        {
            Model = model;
            // Color names are parsed into one flags value.
            Color = (Match3Constants.Color)Match3.ColorConverter.FromStringList(model.Color);

            // Preemptively establish the Gem that results from this rule
            if (Model.IsSpawner)
            {
                Spawn = Match3Data.Gems[model.SpawnName];
                if (model.Effect == Match3.RuleEffect.SpawnLinearBomb)
                    AltSpawn = Match3Data.Gems[model.SpawnName2];
                else
                    AltSpawn = null;
            }
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public RuleModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public Match3Constants.Color Color { get; private set; }
        public Match3.RulePattern Pattern { get { return Model.Pattern; } }
        public Match3.RuleEffect Effect { get { return Model.Effect; } }
        public int PointMultiplier { get { return Model.PointMultiplier; } }
        public GemData Spawn { get; private set; }
        public GemData AltSpawn { get; private set; }
    }

    /// <summary>
    /// A name-only wrapper that keeps widgets uniform with the other data classes.
    /// </summary>
    public class WidgetData
    {
        /// <SUMMARY>
        /// Constructors
        /// </SUMMARY>
        public WidgetData(WidgetModel model)
        {
            Model = model;
        }

        /// <SUMMARY>
        /// Public properties
        /// </SUMMARY>
        public WidgetModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
    }
}
