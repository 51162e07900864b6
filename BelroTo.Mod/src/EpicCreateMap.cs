/*
 * Generates the biome prop layout for a map. With the name "offline" it makes a server controller,
 * initializes the grids and spawns props locally. Otherwise it loads the server controller and
 * checks that every biome bitmap exists. Only when the filename is blank does it then reset the
 * controller, spawn props as grid transactions and close it. CreateBiomes reads each bitmap, maps
 * pixels to world positions within ±700, rolls a pixel-seeded chance, jitters and turns each prop,
 * and commits transactions in batches.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BelroTo.Mod
{
	public class EpicCreateMap
	{
		private string filename;
		private EpicServerController _epicController;
		private Vector2 _offset;

		/// <summary>
		/// Set once offline mode is chosen and not cleared in this class. It is shared across
		/// instances.
		/// </summary>
		public static bool Offline = false;

		public EpicCreateMap(string filename)
		{
			this.filename = filename;

			Game.Message(filename);
			if(filename == "offline")
			{
				Offline = true;
				Game.Message(Offline);
				_epicController = new EpicServerController(true);
				GridHelper.Initialize(false);
				CreateBiomes();
				return;
			}

			LoadInitial();

			// A non-blank filename stops after loading and checking, without generating any props.
			if (!String.IsNullOrWhiteSpace(filename))
				return;

			_epicController.Reset();
			CreateBiomes();
			_epicController.Close();
		}

		public void PreviewMap()
		{
			new EpicClientController().InitialLoad();
			// Only grids with an Id below 8 start client updates, and null entries are skipped.
			foreach (var grid in GridHelper.PropGrids)
			{
				if(grid == null || grid.Id >= 8)
					continue;
				grid.StartClientUpdate();

			}
		}

		private void LoadInitial()
		{
			// The terrain offset is captured first, because every pixel position is shifted by it.
			_offset = World.Scene.Terrain.Offset;

			_epicController = new EpicServerController(true);
			_epicController.InitialLoad(true);

			foreach (var biome in EpicTypesClasses.GetBiomes)
			{
				var filePath = BelroTo.GetMapPath($"{SuperKludge.MapName}/Data/Grid/biome_maps/{biome.Name}.bmp");
				// A missing bitmap throws an exception before any prop is made.
				if (!File.Exists(filePath))
				{
					throw new Exception($"biome file {filePath} not found");
				}
			}
		}



		/// <summary>
		/// Number of props queued since the last commit.
		/// </summary>
		int _unsentProps = 0;

		void CreateBiomes()
		{
			Engine.Log(LogType.Debug, "===starting creating biomes");

			var oldGame = BelroTo.Game;
			// A Development game wipes the map first, so generation starts from an empty map.
			if(oldGame is Development)
				((Development)oldGame).WipeMap();

			var numTiles = World.Scene.Terrain.NumTiles;
			// scale is the terrain width in world units, tile size times the tile count along X,
			// and it is used for both axes.
			var scale = World.Scene.Terrain.TileSize * numTiles.X;

			List<AlgorithmClusterBundle.Xy> treepoints = new List<AlgorithmClusterBundle.Xy>();
			foreach (var biome in EpicTypesClasses.GetBiomes)
			{
				Engine.Log(LogType.Debug, $"==BIOME: {biome.Name}");

				var imageHelper = new ImageHelper(BelroTo.GetMapPath($"{SuperKludge.MapName}/Data/Grid/biome_maps/{biome.Name}.bmp"));

				// One pixel's width in world units. The jitter below stays within plus or minus
				// one pixel.
				var quantumX = scale * (1f / imageHelper.Width);
				var quantumY = scale * (1f / imageHelper.Height);

				int propsCreated = 0;
				var totalRandomness = 0f;
				for (int _x = 0; _x < imageHelper.Width; _x++)
				{
					var x = scale * (_x / (float) imageHelper.Width) + this._offset.X;
					for (int _y = 0; _y < imageHelper.Height; _y++)
					{
						var legalDistance = 700f;

						// Rows are flipped so the bitmap's top row maps to the largest Y. Example:
						// with Height and Width 1024 and scale 2048, row 0 gives 1023/1024 * 2048
						// = 2046 plus the offset.
						var y = scale*((imageHelper.Height - 1 - _y)/(float) imageHelper.Width) + this._offset.Y;

						// Only pixels that map to within ±700 of the origin on both axes are used.
						if (legalDistance > 0 && (x < -legalDistance || x > legalDistance || y < -legalDistance || y > legalDistance))
							continue;

						// The height starts at the camera's Z before grounding, and a Z of
						// float.MinValue marks that no ground was found.
						var possibleLocation = new Transform(new Vector3(x, y, Camera.ViewerPosition.Translation.Z));

						possibleLocation = TransformHelper.GetAlignedToGround(possibleLocation);

						if (possibleLocation.Translation.Z.Equals(float.MinValue))
							continue;

						var biomeStrength = imageHelper.GetPixelValue(_x, _y);
						totalRandomness += biomeStrength;
						
						// Example: a pixel value of 175 with a biome strength of 50 gives 0.5 *
						// 0.5 = 0.25 chance.
						var likelihood = (biomeStrength/350f)*(biome.Strength/100f);

						// Seeding from the pixel coordinates and value makes the roll, jitter and
						// rotations repeat for the same bitmap on each run.
						Random rand = new Random(_x*100000 + _y*10000 + biomeStrength);
						var number = rand.NextDouble();

						if (number >= likelihood)
							continue;
						var quanty = new Vector3((float)rand.NextDouble() * quantumX * 2 - quantumX,
							(float)rand.NextDouble() * quantumY * 2 - quantumY, 0);

						possibleLocation = TransformHelper.GetAlignedToGround(possibleLocation.Translate(quanty));
						Game.Message(possibleLocation);
						if (possibleLocation.Translation.Z.Equals(float.MinValue))
							continue;

						var typeName = biome.RandomPropName;

						var type = EpicTypesClasses.TypeByName<PropType>(typeName);

						// Trees and bushes get a random yaw and a slight tilt. Rocks are spun on
						// all axes, and rock clusters are sunk by up to 2 units.
						if (type.Groups.Contains(GroupType.GroupTree) || type.Groups.Contains(GroupType.GroupBush))
							possibleLocation = possibleLocation.RotateUp((float)(rand.NextDouble() * 10))
								.RotateRight((float)(rand.NextDouble() * 0.06))
								.RotateForward((float)(rand.NextDouble() * 0.06));

						if (type.Groups.Contains(GroupType.GroupRock))
						{
							possibleLocation = possibleLocation
								.RotateUp((float)(rand.NextDouble() * 100))
								.RotateRight((float)(rand.NextDouble() * 100))
								.RotateForward((float)(rand.NextDouble() * 100))
								.RotateRight((float)(rand.NextDouble() * 100))
								.RotateUp((float)(rand.NextDouble() * 100));

							if (typeName.Contains("cluster"))
							{
								var randomSubZ = new Vector3(0, 0, (float)rand.NextDouble() * 2);
								possibleLocation = possibleLocation.Translate((-1) * randomSubZ);
							}
						}

						// Offline mode spawns a plain prop. Otherwise the prop is added to its
						// type's grid as a transaction.
						if (filename == "offline")
							SuperKludge.SpawnProp(possibleLocation, type.RandomModel);
						else
						SpawnProp(type, type.RandomModelIndex, 50, possibleLocation);

						// Tree positions within ±13000 on both axes are collected into treepoints.
						if (type.Groups.Contains(GroupType.GroupTree))
						{
							var bounds = 13000;
							if (possibleLocation.Translation.X > -bounds && possibleLocation.Translation.X < bounds && possibleLocation.Translation.Y > -bounds &&
							    possibleLocation.Translation.Y < bounds)
								treepoints.Add(new AlgorithmClusterBundle.Xy(possibleLocation.Translation.X, possibleLocation.Translation.Y));
						}

						propsCreated++;
					}
				}

				Engine.Debug($"props created: {propsCreated}, avg {totalRandomness}");
			}
			// Commits the leftover batch that stayed below the commit threshold.
			if (this._unsentProps > 0)
				EpicControllers.Transactions.Commit(false);
		}


		/// <summary>
		/// Adds the prop to its type's grid, shows it on the client and queues a create
		/// transaction. When the counter passes 1000, that is on the 1001st queued prop, the batch
		/// is committed and the counter reset.
		/// </summary>
		private void SpawnProp(PropType type, byte modelIndex, byte quality, Transform position)
		{
			var prop = type.Grid.AddProp(type, modelIndex, position);
			prop.ShowPropClient();
			EpicControllers.Transactions.CreateProp(prop);
			if (++this._unsentProps > 1000)
			{
				EpicControllers.Transactions.Commit(false);
				this._unsentProps = 0;
			}
		}
	}
}
