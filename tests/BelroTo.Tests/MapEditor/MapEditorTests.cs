// The map editor as the client starts it: `gm mapeditor`, then `host MAP` loads a small map (written
// with the editor's own MapFile) and starts it. Each test switches a tool with the panel's button,
// acts through the engine's input (mouse held outside the panel) and reads what changed on the map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BelroTo.Mod;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using Xunit;
using Editor = BelroTo.Mod.MapEditor;
using ModBelroTo = BelroTo.Mod.BelroTo;

namespace BelroTo.Tests.MapEditing
{
	[Collection("Engine")]
	public class MapEditorTests : IDisposable
	{
		const string Map = "editortest";
		[DllImport("enginestandin")] static extern void enginestandin_input(int npressed, int[] pressed, int nraised, int[] raised, float x, float y);

		readonly EngineFixture _engine;
		readonly string _cwd = Environment.CurrentDirectory;
		readonly Gamemode _previous = ModBelroTo.Game;
		readonly MyConfig _config = ManualConfig.MyConfig;
		readonly Editor _editor;

		static string Run => Path.Combine(Path.GetTempPath(), "BelroTo.Tests.MapEditor");
		static string Maps => Path.Combine(Run, "Mods", "BelroTo", "Maps");

		public MapEditorTests(EngineFixture engine)
		{
			_engine = engine;
			if (Directory.Exists(Run)) Directory.Delete(Run, true);
			Copy(Path.Combine(EngineFixture.Repository(), "BelroTo.Mod", "Data"), Path.Combine(Run, "Mods", "BelroTo", "Data"));
			Directory.CreateDirectory(Path.Combine(Maps, Map));
			WriteMap(Path.Combine(Maps, Map + ".fxmap"));
			Environment.CurrentDirectory = Run;
			Engine.ConsoleCommand += ConsoleCommand.Engine_ConsoleCommand;
			try
			{
				// The client's start: config, then the sound device and list (a mode starts its
				// ambience), made once per process unless an earlier test made them as a server does.
				EngineFixture.Configure();
				ManualConfig.LoadConfig();
				Start.ClientModesTests.ClientSound();
				// No battle handlers of an earlier game: the editor's start is the only one.
				BattleEvent.CleanBattleEnd();
				_engine.Console("gm mapeditor");
				_engine.Console("host " + Map);
				_engine.Frame();
				_engine.Frame();
				_editor = (Editor)ModBelroTo.Game;
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			Input(new int[0], new int[0]);
			Engine.ConsoleCommand -= ConsoleCommand.Engine_ConsoleCommand;
			// The mode before, or (the sound system's frames need a mode) the plain development mode.
			// No battle start of it is left waiting.
			Gamemode.SwitchGamemode(_previous?.GetType() ?? typeof(Development), true);
			BattleEvent.CleanBattleEnd();
			Sdk.Internals.Network.Network.Stop();
			World.Clear();
			ManualConfig.MyConfig = _config;
			Environment.CurrentDirectory = _cwd;
		}

		[Fact]
		public void GamemodeLineStartsTheEditorOnTheHostedMap()
		{
			Assert.Equal("MapEditor", Gamemode.GetGamemode());
			Assert.NotNull(_editor.MainPanel);
			Assert.Equal(Editor.MapEditingTools.Main, _editor.ActiveMapTool);
			Assert.Equal(new[] { "/mod/x-misc/spawn_point" }, World.Props.Select(p => p.Blueprint.Path));
		}

		[Fact]
		public void PropPainterErasesTheRulesPropsUnderTheBrush()
		{
			Click("PropPaint");
			Assert.Equal(Editor.MapEditingTools.PropPainting, _editor.ActiveMapTool);
			var bush = _editor.PropPainter.ActiveRule.PropsToSpawn[0].Blueprints[0];
			SuperKludge.SpawnProp(new Transform(new Vector3(1, 2, 0)), bush);
			SuperKludge.SpawnProp(new Transform(new Vector3(30, 30, 0)), bush);
			_editor.PropsFramer.Update();

			// Shift and a held left button outside the panel: the eraser under the brush (at the
			// cursor, radius 8); the stroke ends when the button is let go.
			Hold(KeyCode.MouseLeft, 3, KeyCode.LeftShift);
			Release(KeyCode.MouseLeft);

			Assert.Equal(new[] { new Vector3(5, 5, 0), new Vector3(30, 30, 0) }, World.Props.Select(p => p.Position.Translation));
		}

		[Fact]
		public void TerrainPainterRaisesTheTerrainUnderTheMouse()
		{
			Click("Terrain");
			Assert.Equal(Editor.MapEditingTools.TerrainPainter, _editor.ActiveMapTool);
			// The editor's camera looks at (10, 10) on the ground (height point 42, 42), where the
			// mouse in the middle of the screen points.
			_editor.LogicCamera.SetCameraPos(Transform.CreateLookAt(new Vector3(10, -20, 30), new Vector3(10, 10, 0)));
			var tile = World.Scene.Terrain.GetTile(new Vector2Int(0, 0));

			Hold(KeyCode.MouseLeft, 4);
			Release(KeyCode.MouseLeft);

			Assert.True(tile.GetHeight(new Vector2Int(42, 42)) > 0);
			Assert.Equal(0f, tile.GetHeight(new Vector2Int(32, 32)));
		}

		[Fact]
		public void TerrainPainterRaisesTheTileTheStrokeMovesOnto()
		{
			Click("Terrain");
			// two tiles side by side; the stroke starts at (0, 10) on the left one (height point 32, 42)
			// and goes on at (74, 10) on the right one (height point 42, 42)
			World.Scene.CreateTerrain(new Vector2Int(2, 1), 64, new Vector2(-32, -32));
			var left = new TerrainTile(World.Scene.Terrain, new Vector2Int(0, 0), 65, null, new PhysicsMaterial[0]);
			var right = new TerrainTile(World.Scene.Terrain, new Vector2Int(1, 0), 65, null, new PhysicsMaterial[0]);
			_editor.LogicCamera.SetCameraPos(Transform.CreateLookAt(new Vector3(0, -20, 30), new Vector3(0, 10, 0)));
			Hold(KeyCode.MouseLeft, 1);
			_editor.LogicCamera.SetCameraPos(Transform.CreateLookAt(new Vector3(74, -20, 30), new Vector3(74, 10, 0)));
			Hold(KeyCode.MouseLeft, 4);
			Release(KeyCode.MouseLeft);

			Assert.True(right.GetHeight(new Vector2Int(42, 42)) > 0);
			Assert.Equal(0f, left.GetHeight(new Vector2Int(42, 42)));
		}

		[Fact]
		public void PathToolAddsATrailPointAndItsPanelStoresTheValuesSet()
		{
			Click("Path");
			Assert.Equal(Editor.MapEditingTools.PathTool, _editor.ActiveMapTool);
			DoubleClick("<Add new>");
			var trail = _editor.TrailTool.Trails.Single();
			// A click on the map (not on the panel) rebuilds the panel, which then lists the new trail.
			Hold(KeyCode.MouseLeft, 1);
			Release(KeyCode.MouseLeft);
			Click(trail.ToString());
			Assert.Same(trail, _editor.TrailTool.ActiveTrail);
			Click(trail.ValidPoints.Keys.First());
			DoubleClick("after");
			Assert.Single(trail.Points);

			Slide("Split into size (m)", 25);
			Assert.Equal(25f, trail.TrailSegmentDistance);
		}

		[Fact]
		public void AddMetadataAfterTheFirstEntryWasRemovedAddsAFreeKey()
		{
			Click("Path");
			DoubleClick("<Add new>");
			var trail = _editor.TrailTool.Trails.Single();
			Hold(KeyCode.MouseLeft, 1);
			Release(KeyCode.MouseLeft);
			Click(trail.ToString());
			DoubleClick("Add metadata");
			DoubleClick("Add metadata");
			trail.Metadata.Remove("metadata_0");

			DoubleClick("Add metadata");

			Assert.Equal(new[] { "metadata_1", "metadata_2" }, trail.Metadata.Keys.OrderBy(k => k));
		}

		[Fact]
		public void GrassPainterShowsTheGrassTheTerrainPainterHid()
		{
			var layer = Grass.GetGrassTiles().Single().GrassLayers.Single();
			Click("Terrain");
			Assert.True(layer.Hidden);

			Click("Grass");
			Assert.Equal(Editor.MapEditingTools.GrassPainter, _editor.ActiveMapTool);
			Assert.False(layer.Hidden);
		}

		[Fact]
		public void OpeningTheGrassLayerListWhileTheColormapShowsClearsTheLayerWithoutAnError()
		{
			var painter = GrassOnTheTile();
			Click("grass");
			Controls().OfType<GuiHBoxLayout>().First(row => row.Children.OfType<GuiLabel>().Any(l => l.Text == "Show Colormap"))
				.Children.OfType<GuiButton>().Single().LeftMouseButtonAction();
			Assert.True(painter.ColorShower);

			// The list's header opens the list, which clears the selection.
			Controls().OfType<GuiButton>().First(b => b.Text.StartsWith("Painters")).LeftMouseButtonAction();

			Assert.Null(painter.ActiveRule);
			Assert.Contains(Controls().OfType<GuiButton>(), b => b.Text == "grass" && b.SelectedFunc != null);
		}

		[Fact]
		public void AGrassLayerLoweredToTheLeastResolutionCanBeRaisedAgain()
		{
			var painter = GrassOnTheTile();
			Click("grass");
			// The resolution's - and + (a double click each), from 64 down past 1, then up once.
			for (int i = 0; i < 7; i++)
				Controls().OfType<GuiButton>().First(b => b.Text == "-" && b.DoubleLeftMouseButtonAction != null).DoubleLeftMouseButtonAction();
			Assert.Equal(1, painter.ActiveRule.Resolution);
			Controls().OfType<GuiButton>().First(b => b.Text == "+" && b.DoubleLeftMouseButtonAction != null).DoubleLeftMouseButtonAction();

			Assert.Equal(2, painter.ActiveRule.Resolution);
		}

		[Fact]
		public void MovieToolPlaysAndStopsTheChosenMovie()
		{
			Click("Movie");
			Assert.Equal(Editor.MapEditingTools.MovieTool, _editor.ActiveMapTool);
			// A movie with one path of two points, as a movie file of the map holds it.
			var movie = _editor.MovieTool.DataList.Single();
			var walk = new MovieTrail("walk");
			walk.Add(new MoviePointBiArc(new Vector2(0, 0)));
			walk.Add(new MoviePointBiArc(new Vector2(20, 0)));
			movie.Paths.Add(walk);
			Click(movie.ToString());
			Assert.Same(movie, _editor.MovieTool.ActiveData);

			Click("Play");
			for (int i = 0; i < 30; i++) _engine.Frame(0.1f);
			Assert.InRange(_editor.MovieTool.Time, 2.9f, 3.1f);

			Click("Stop");
			_engine.Frame(0.1f);
			Assert.InRange(_editor.MovieTool.Time, 2.9f, 3.1f);
		}

		[Fact]
		public void MovieToolPlaysAMovieWhoseFirstPathIsAnEmptyImportTrail()
		{
			Click("Movie");
			var movie = _editor.MovieTool.DataList.Single();
			movie.Paths.Insert(0, new MovieTrail("00import"));
			Click(movie.ToString());

			Click("Play");
			Assert.True(_editor.MovieTool.Play);
		}

		[Fact]
		public void AssetBrowserDragsABlueprintOntoTheMap()
		{
			Click("+ mod");
			Click("+ x-misc");
			// The pointer over the blueprint's entry, a click: the editor drags the blueprint and
			// drops it where the button is let go (outside the panel).
			Button("spawn_point").MouseEnter();
			Hold(KeyCode.MouseLeft, 2);
			Release(KeyCode.MouseLeft);

			var dropped = World.Props.Last();
			Assert.Equal(2, World.Props.Count());
			Assert.Equal("/mod/x-misc/spawn_point", dropped.Blueprint.Path);
			Assert.Equal(new[] { dropped }, _editor.Selected);
		}

		[Fact]
		public void TransformDeleteRemovesTheSelectedPropAndUndoBringsItBack()
		{
			var find = Controls().OfType<GuiTextBox>().First(b => b.Parent is GuiManualPlacingLayout && b.Value == "");
			Type(find, "spawn_point");
			Click("Sel");
			Assert.Equal("/mod/x-misc/spawn_point", _editor.Selected.Single().Blueprint.Path);
			Click("Translation [W]");

			Press(KeyCode.Delete);
			Assert.Empty(World.Props);

			Press(KeyCode.Z, KeyCode.ControlLeft);
			Assert.Equal(new Vector3(5, 5, 0), World.Props.Single().Position.Translation);
		}

		[Fact]
		public void DeleteInScaleModeResetsTheSelectedPropsScaleAndUndoRestoresIt()
		{
			var prop = SuperKludge.SpawnProp(new Transform(Quaternion.Identity, new Vector3(3, 4, 0), new Vector3(2)), Assets.Get<Blueprint>("/mod/x-misc/spawn_point"));
			_editor.ActionSelectProp(prop);
			Click("Scale [R2]");

			Press(KeyCode.Delete);
			Assert.Equal(new Vector3(1), prop.Position.Scaling);

			Press(KeyCode.Z, KeyCode.ControlLeft);
			Assert.Equal(new Vector3(2), prop.Position.Scaling);
		}

		[Fact]
		public void SavingANewMetadataRowWithAKeyThePropHoldsSetsItsValue()
		{
			var find = Controls().OfType<GuiTextBox>().First(b => b.Parent is GuiManualPlacingLayout && b.Value == "");
			Type(find, "spawn_point");
			Click("Sel");
			var prop = _editor.Selected.Single();
			Click("Metadata");
			NewMetadataRow("team", "1");

			NewMetadataRow("team", "2");

			Assert.Equal("2", ((PropMetaData)prop.UserData).Metadata["team"]);
		}

		// "Add metadata", the key and value typed into the new row, then its V.
		void NewMetadataRow(string key, string value)
		{
			DoubleClick("Add metadata");
			_engine.Frame();
			var row = Controls().OfType<GuiHBoxLayout>().Last(r => r.Children.OfType<GuiButton>().Any(b => b.Text == "V") && r.Children.OfType<GuiTextBox>().All(t => t.Value == ""));
			var boxes = row.Children.OfType<GuiTextBox>().ToArray();
			Type(boxes[0], key);
			Type(boxes[1], value);
			row.Children.OfType<GuiButton>().Single(b => b.Text == "V").DoubleLeftMouseButtonAction();
		}

		static void Type(GuiTextBox box, string text) =>
			((TextWidget)typeof(GuiTextBox).GetField("Widget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)).Text = text;

		[Fact]
		public void SavemapWritesAMapFileThatLoadsBack()
		{
			_editor.TrailTool.CreateNewTrail(true);
			_engine.Console("savemap t1");

			var saved = new MapFile();
			saved.Load(Path.Combine(Maps, Map, "map_t1.fxmapdata"));
			// A second load replaces what the first read.
			saved.Load(Path.Combine(Maps, Map, "map_t1.fxmapdata"));
			Assert.Equal("t1", saved.Name);
			Assert.Equal(World.Props.Single().Blueprint.Guid, saved.Props.Single().Blueprint);
			Assert.Single(saved.Trails);
			Assert.Equal(new Vector2Int(1, 1), saved.Terrain.TileCount);
		}

		[Fact]
		public void ExportmapWritesTheMapWithTheEditedPropsAndTheMapLoaderReadsIt()
		{
			SuperKludge.SpawnProp(new Transform(new Vector3(3, 4, 0)), Assets.Get<Blueprint>("/mod/x-misc/spawn_point"));
			_engine.Console("exportmap");

			MapLoader.LoadMap(Map);
			Assert.Equal(2, World.Props.Count());
			Assert.Contains(World.Props, p => p.Position.Translation == new Vector3(3, 4, 0));
		}

		[Fact]
		public void BuildnavmeshOnAMapWithoutABoundaryBuildsNothing()
		{
			_engine.Console("buildnavmesh");
			Assert.False(NavHelper.IsNavmeshValid());
		}

		[Fact]
		public void WipemapRemovesEveryProp()
		{
			_engine.Console("wipemap");
			Assert.Empty(World.Props);
		}

		[Fact]
		public void LoadmapBringsBackTheSavedProps()
		{
			_engine.Console("savemap t1");
			_engine.Console("wipemap");

			_engine.Console("loadmap t1");

			Assert.Equal(new[] { new Vector3(5, 5, 0) }, World.Props.Select(p => p.Position.Translation));
		}

		[Fact]
		public void LoadmapMergingGrassKeepsTheGrassPaintedSince()
		{
			_engine.Console("savemap t1");
			// Grass painted after the save, in the layer the grass painter writes.
			var painted = Grass.GetGrassTiles().Single().GrassLayers.Single().LayerInfo;
			painted.DensityData[0] = 1;

			_engine.Console("loadmap t1 grass");

			// Merged by the larger density of each cell: the saved map's bare cell keeps the grass.
			var grass = MapLoader.LoadedMapFile.Terrain.Tiles[new Vector2Int(0, 0)].VegetationLayers.Single(l => l.Name == "grass");
			Assert.Equal(1, grass.DensityData[0]);
		}

		[Fact]
		public void LoadmapMergingGrassOfAResolutionOneOverAPowerOfTwoKeepsAllItsCells()
		{
			// A saved map whose grass layer is 65 cells a side, every cell grown; the load trims it to 64.
			var map = new MapFile { Name = "t1", Min = new Vector3(-32, -32, 0), Max = new Vector3(32, 32, 0) };
			map.Terrain = new MapTerrain { Size = 64, TileCount = new Vector2Int(1, 1), Offset = new Vector2(-32, -32) };
			var tile = new MapTerrainTile(1) { Coords = new Vector2Int(0, 0) };
			var layer = new MapVegetationLayer { Name = "grass", Resolution = 65 };
			layer.DensityData = Enumerable.Repeat(1f, 65 * 65).ToArray();
			layer.ColorData = new uint[65 * 65];
			tile.VegetationLayers.Add(layer);
			map.Terrain.Tiles.Add(tile.Coords, tile);
			map.Save(Path.Combine(Maps, Map, "map_t1.fxmapdata"));

			_engine.Console("loadmap t1 grass");

			var grass = MapLoader.LoadedMapFile.Terrain.Tiles[new Vector2Int(0, 0)].VegetationLayers.Single(l => l.Name == "grass");
			Assert.All(grass.DensityData, d => Assert.Equal(1, d));
		}

		[Fact]
		public void ExportmapAfterWipemapWritesNoBytesOfTheLongerMap()
		{
			string file = Path.Combine(Maps, Map + ".fxmap");
			_engine.Console("exportmap");
			long before = new FileInfo(file).Length;
			_engine.Console("wipemap");
			_engine.Console("exportmap");

			Assert.True(new FileInfo(file).Length < before);
		}

		// ---- input and the panel, as the user works them ----

		static void Input(int[] pressed, int[] raised) =>
			enginestandin_input(pressed.Length, pressed, raised.Length, raised, 960, 540);

		void Hold(KeyCode key, int frames, params KeyCode[] with)
		{
			for (int i = 0; i < frames; i++)
			{
				Input(with.Select(k => (int)k).Concat(new[] { (int)key }).ToArray(), new int[0]);
				_engine.Frame();
			}
		}

		void Press(KeyCode key, params KeyCode[] with)
		{
			Hold(key, 1, with);
			Release(key);
		}

		void Release(KeyCode key)
		{
			Input(new int[0], new[] { (int)key });
			_engine.Frame();
			Input(new int[0], new int[0]);
		}

		IEnumerable<object> Controls() => Walk(_editor.MainPanel);

		static IEnumerable<object> Walk(object node)
		{
			if (node == null) yield break;
			yield return node;
			var children = node is AbstractGuiPanel panel ? new object[] { panel.Layout } : node is GuiAbstractLayout layout ? layout.Children.Cast<object>() : new object[0];
			foreach (var child in children)
				foreach (var n in Walk(child)) yield return n;
		}

		// A list entry over the list's header (which shows the selected entry's name too).
		GuiButton Button(string text) => Controls().OfType<GuiButton>().Where(b => b.Text == text).OrderBy(b => b.SelectedFunc == null).First();

		void Click(string text) => Button(text).LeftMouseButtonAction();

		void DoubleClick(string text) => Button(text).DoubleLeftMouseButtonAction();

		// Drags the slider under a labelled number field to a value.
		void Slide(string label, float value)
		{
			_engine.Frame();
			var field = Controls().OfType<GuiAbstractLayout>().First(l => l.Children.OfType<GuiAbstractLayout>().Any(row => row.Children.OfType<GuiLabel>().Any(c => c.Text == label)));
			field.Children.OfType<GuiProgressBar>().Single().OnMouseDown(value);
		}

		// The grass painter, its tile picked by a click on the terrain (the camera looks at (10, 10)).
		GrassPainter GrassOnTheTile()
		{
			Click("Grass");
			_editor.LogicCamera.SetCameraPos(Transform.CreateLookAt(new Vector3(10, -20, 30), new Vector3(10, 10, 0)));
			Press(KeyCode.MouseLeft);
			Assert.True(_editor.GrassPainter.IsTileActive);
			return _editor.GrassPainter;
		}

		// ---- the map ----

		static void WriteMap(string path)
		{
			var map = new MapFile { Name = Map, Min = new Vector3(-32, -32, 0), Max = new Vector3(32, 32, 0) };
			map.Terrain = new MapTerrain { Size = 64, TileCount = new Vector2Int(1, 1), Offset = new Vector2(-32, -32) };
			var tile = new MapTerrainTile(65) { Coords = new Vector2Int(0, 0), Material = Assets.Get<Material>("/mod/maps/ttr/ttr").Guid };
			var grass = new MapVegetationLayer { Name = "grass", Resolution = 64 };
			grass.DensityData = new float[64 * 64];
			grass.ColorData = new uint[64 * 64];
			tile.VegetationLayers.Add(grass);
			map.Terrain.Tiles.Add(tile.Coords, tile);
			map.Props.Add(new MapProp { Blueprint = Assets.Get<Blueprint>("/mod/x-misc/spawn_point").Guid, Transform = new Transform(new Vector3(5, 5, 0)) });
			map.Save(path);
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}

	// A launcher run (in the engine's collection: not beside its tests, whose waits are timed).
	[Collection("Engine")]
	public class MapEditorClickTests
	{
		[Fact]
		public void ClickOnTheTerrainButtonSwitchesToTheTerrainPainter()
		{
			// The editor on the main menu's map: a click on the Terrain button (the panel's right menu,
			// x 1440-1555, y 0-32), which lies over the main menu's window, then one on the map.
			var (_, output) = StartTests.Launch(Path.Combine(Path.GetTempPath(), "BelroTo.Tests.MapEditor.Launch"),
				"!wait 5", "gm mapeditor", "host MainMenu_2017", "!wait 30", "!click 1497 16", "!wait 5", "!click 960 600", "!wait 5", "exit");

			Assert.Contains("[Message] start terrain paint", output);
		}
	}
}
