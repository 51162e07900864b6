/*
 * Scatters and erases props on terrain around a mouse-driven cursor in the map editor, driven by
 * named rules saved as JSON in the map folder. The constructor builds two wireframe marker
 * entities, loads the rules and hooks Update to each battle frame, where the cursor position is
 * refreshed from a terrain raycast. StartPaint builds a table of random candidate transforms
 * around the cursor, and each Paint call spawns the candidates near the cursor that existing props
 * do not already cover. StartEraser and Erase hide matching props instead. EndPaint hands back the
 * props touched since the last start.
 */
using System; // Math
using System.IO; // File reading
using System.Collections.Generic; // List
using System.Linq; // Select
using BelroTo.Sdk.Internals; // Game-engine
using Newtonsoft.Json; // Json conversion

namespace BelroTo.Mod
{
	public class PropPainter
	{
		/// <summary>
		/// The cast throws InvalidCastException if the running game is not a MapEditor; the nested
		/// rule classes use it to reach the editor's painter for saving.
		/// </summary>
		private static MapEditor _mapEditor => (MapEditor)BelroTo.Game;
		
		public bool IsPainting => _painting;


		/// <summary>
		/// Index 0 holds the sphere marker and index 1 the cube; cursorIndex picks which one Update
		/// shows, and colors runs parallel to this array.
		/// </summary>
		private Entity[] cursor = new Entity[2];
		private uint[] colors = new uint[2];

		public PropPainterRule ActiveRule {
			get => _activeRule;
			set {
				_activeRule = value;
			}
		}
		public List<PropPainterRule> Rules => _rules;
		public float Scale => _scale;

		/// <summary>
		/// Assigning the value already held clears it to null, so picking the same entry twice
		/// turns add mode off; AddBlueprintToActive adds to this entry.
		/// </summary>
		public PropPainterInfo BlueprintAddMode
		{
			get => _blueprintAddMode;
			set {
				if(_blueprintAddMode == value)
				{
					_blueprintAddMode = null;
					return;
				}
				_blueprintAddMode = value;
			}
		}

		// Markers
		private float _scale = 8;
		private int cursorIndex = 0;

		// Paint
		private bool _painting = false;
		private Transform _cursorPos;
		private Transform _startPos;
		private List<Prop> _paintedProps = new List<Prop>();
		private PropPainterRule _activeRule;
		private PropPainterInfo _blueprintAddMode = null;
		/// <summary>
		/// Candidate spawns per spawn entry, rebuilt by ExpandPropTable; the third tuple item is
		/// only ever set to null there.
		/// </summary>
		private Dictionary<PropPainterInfo, List<Tuple<Blueprint, Transform, Prop>>> _newPropTable;

		private List<PropPainterRule> _rules = new List<PropPainterRule>();


		/// <summary>
		/// Load runs before the default rule is picked; First() throws if the saved file holds an
		/// empty rule list.
		/// </summary>
		public PropPainter()
		{
			cursor[0] = Assets.Get<Blueprint>("/mod/adjustment/Sphere/Sphere").CreateEntity(BlueprintCreationMode.DesignTime, default(EntityBodyPhysicsMode), default(PhysicsObjectInteractions));
			cursor[1] = Assets.Get<Blueprint>("/mod/adjustment/Cube/Cube").CreateEntity(BlueprintCreationMode.DesignTime, default(EntityBodyPhysicsMode), default(PhysicsObjectInteractions));
			colors[0] = UInt32.MaxValue;
			colors[1] = UInt32.MaxValue;

			for (int i = 0; i < cursor.Length; i++)
			{
				var c = cursor[i];
				c.Scene = World.Scene;
				Helper.SetColor(c, colors[i]);
				Helper.SetMaterial(c, Assets.Get<Material>("/mod/x-misc/wireframe"));
				c.EndUpdate();
			}

			// Load rules
			Load();
			
			// And set the default rule
			_activeRule = _rules.First();

			BattleEvent.BattleFrameStarted(Update, true);
		}

		private void LoadDefaultRules()
		{
			var drawRule = new PropPainterRule("pineForest") { 
				Radius = 8
			};
			var drawRule2 = new PropPainterRule("spruceForest") { 
				Radius = 8
			};

			drawRule.PropsToSpawn = new List<PropPainterInfo>{
				new PropPainterInfo {
					BlueprintGuids = new List<Guid>{Assets.Get<Blueprint>("/mod/nature/bushes/pine/pine_bush_1").Guid},
					PropsPerSqKm = 0.4f,
					AlignToNormal = true,
					MaxRotation = new Vector3(5,5,180),
					MinRotation = Vector3.Zero,
					Radius = 100
				},
				new PropPainterInfo {
					BlueprintGuids = new List<Guid>{
						Assets.Get<Blueprint>("/mod/nature/trees/pine/pine_1").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/pine/pine_2").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/pine/pine_3").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/pine/pine_4").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/pine/pine_8").Guid
					},
					PropsPerSqKm = 0.1f,
					AlignToNormal = true,
					MaxRotation = new Vector3(10,10,180),
					MinRotation = Vector3.Zero,
					Radius = 50,
					MinDistance =  1
				}
			};

			drawRule2.PropsToSpawn = new List<PropPainterInfo>{
				new PropPainterInfo {
					BlueprintGuids = new List<Guid>{Assets.Get<Blueprint>("/mod/nature/bushes/pine/pine_bush_1").Guid},
					PropsPerSqKm = 0.1f,
					AlignToNormal = true,
					MaxRotation = new Vector3(5,5,180),
					MinRotation = Vector3.Zero,
					Radius = 100
				},
				new PropPainterInfo {
					BlueprintGuids = new List<Guid>{
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_1").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_2").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_3").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_4").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_5").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_6").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_7").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_8").Guid,
						Assets.Get<Blueprint>("/mod/nature/trees/spruce/trees_spruce_9").Guid
					},
					PropsPerSqKm = 0.05f,
					AlignToNormal = false,
					MaxRotation = new Vector3(10,10,180),
					MinRotation = Vector3.Zero,
					Radius = 50,
					MinDistance =  1
				}
			};
			

			// Spruce goes in first, so it becomes the active rule when no saved file exists.
			_rules.Add(drawRule2);
			_rules.Add(drawRule);
			

		}

		/// <summary>
		/// Both markers are hidden every frame and one is shown again only when the prop painting
		/// tool is active and the mouse ray hits terrain; otherwise _cursorPos keeps the last hit.
		/// </summary>
		private void Update(float time)
		{
			// And hide everything
			foreach (var item in cursor)
			{
				Helper.SetVisible(item, false);
			}

			RaycastHit hit = new RaycastHit();
			// The && short-circuits, so the raycast (camera along the mouse direction, 10000 units
			// long) runs only while the painting tool is active.
			var pos = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting && World.Scene.Raycast(Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward * 10000,0, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain, PhysicsQueryFlags.None, 0, PhysicsFilterType.IncludeAll), ref hit);
			if(_mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting && pos) {
				_cursorPos = new Transform(hit.Position);
				foreach (var item in cursor)
				{
					item.Position = _cursorPos;
				}
				Helper.SetVisible(cursor[cursorIndex], _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting);
				ScaleArrows();
			}
		}

		private void ScaleArrows()
		{
			for (int i = 0; i < (cursor.Length); i++)
			{
				var c = cursor[i];
				// The model scale is twice the brush radius, e.g. the default _scale of 8 gives
				// 16.
				c.SetModelInstanceTransform(0, Transform.Identity.Scale(_scale * 2));
				cursor[i].EndUpdate();
			}
		}

		public void Save()
		{
			// Overwrites the file with every rule; Blueprints is skipped by JsonIgnore, so only
			// the guids are stored.
			File.WriteAllText(BelroTo.GetMapPath("PropPainter.json"), JsonConvert.SerializeObject(_rules, Formatting.Indented));
		}
		public void Load()
		{
			var path = BelroTo.GetMapPath("PropPainter.json");
			if (!File.Exists(path)) {
				LoadDefaultRules();
				return;
			}
			_rules = JsonConvert.DeserializeObject<List<PropPainterRule>>(File.ReadAllText(path));
		}

		/// <summary>
		/// Once the cursor is more than _scale from where the table was built, the table is
		/// regenerated around the cursor with radius 2 * _scale, and this call spawns nothing.
		/// </summary>
		public void Paint()
		{
			// Spacing is at least the size of one marker! Speeds up performance a lot
			if ((_cursorPos.Translation - _startPos.Translation).Length() > _scale)
			{
				ExpandPropTable(_cursorPos, _scale * 2);
				return;
			}

			foreach (var info in _activeRule.PropsToSpawn)
			{
				if (info.BlueprintGuids.Count <= 0)
					continue;

				var bp = info.Blueprints;
				// The table must have been built for the current active rule, or this indexer
				// throws for an entry it lacks.
				var propTable = _newPropTable[info];
				// The entry radius is a percentage of _scale, e.g. scale 8 with Radius 50 gives 4.
				var radius = _scale * (info.Radius / 100f);
				var existingProps = World.Props.Where(x => (x.Position.Translation - _cursorPos.Translation).Length() < radius + info.MinDistance && bp.Contains(x.Blueprint)).ToList();
				var newPropsWithinRadius = existingProps.Where(x => (x.Position.Translation - _cursorPos.Translation).Length() < radius && bp.Contains(x.Blueprint)).ToList();
				var candidatesForSpawning = propTable.Where(x => (x.Item2.Translation - _cursorPos.Translation).Length() < radius).ToList();

				// Remove the nearest new one for each existing prop within the radius
				foreach (var ep in newPropsWithinRadius)
				{
					var x = candidatesForSpawning.OrderBy(c => (c.Item2.Translation - ep.Position.Translation).Length()).FirstOrDefault();
					if (x != null)
						candidatesForSpawning.Remove(x);
				}
				// Remove new ones that have existing, nearby siblings
				foreach (var ep in existingProps)
				{
					// Candidates closer than MinDistance to any matching prop are dropped;
					// existingProps reaches MinDistance past the radius so props just outside
					// still count.
					candidatesForSpawning.RemoveAll(x => (x.Item2.Translation - ep.Position.Translation).Length() < info.MinDistance);
				}

				foreach (var x in candidatesForSpawning)
				{
					_paintedProps.Add(SuperKludge.SpawnProp(x.Item2, x.Item1));
				}
			}
		}

		/// <summary>
		/// _cursorPos must already be set by Update; the painted list starts fresh for this stroke.
		/// </summary>
		public void StartPaint()
		{
			_painting = true;
			_paintedProps = new List<Prop>();
			ExpandPropTable(_cursorPos, _scale * 2);
			EraseMode = false;
		}
		
		private void ExpandPropTable(Transform startPos, float radius)
		{
			_startPos = startPos;
			
			_newPropTable = new Dictionary<PropPainterInfo, List<Tuple<Blueprint, Transform, Prop>>>();
			var rule = _activeRule;
			foreach (var info in rule.PropsToSpawn)
			{
				_newPropTable[info] = new List<Tuple<Blueprint, Transform, Prop>>();

				if (info.BlueprintGuids.Count <= 0 || !info.Enabled)
					continue;

				var propTable = _newPropTable[info];
				var bp = info.Blueprints;
				
				// Despite its name this is the disc area divided by 10000. For radius 16 it is
				// π·256/10000 ≈ 0.0804, and with PropsPerSqKm 100 and Strength 1 the count is
				// about 8.04.
				var radiusInKm = (float)(Math.PI * Math.Pow(radius, 2) / 10000f);
				var count = radiusInKm * info.PropsPerSqKm * rule.Strength;

				// To prevent rounding issues, we generate some of the last props with a probability
				int intCount = (int)Math.Floor(count);
				// The fractional part becomes one more prop with that probability, so 8.04 gives 8
				// props and sometimes 9.
				if (MathHelper.GetRandomNumber(0, 1) < count - intCount)
				{
					intCount++;
				}
				var foundTransforms = new List<Transform>();

				// Only try to generate stuff where no prop exists
				for (int _ = 0; _ < intCount; _++)
				{
					// Each prop gets up to 100 tries; if all of them fall within MinDistance of
					// earlier candidates the prop is skipped, so the table can hold fewer than
					// intCount.
					for (int i = 0; i < 100; i++)
					{
						var pos = GeomHelper.GetRandomPositionInRadius(_startPos.Translation, radius);
						// The sample is raised radius above the start height and cast 2 * radius
						// down; without a terrain hit the raised point itself is kept.
						pos.Z = _startPos.Translation.Z + radius;
						RaycastHit hit = new RaycastHit();
						if (World.Scene.Raycast(pos, Vector3.Down * radius * 2, 0, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain, PhysicsQueryFlags.None, 0, PhysicsFilterType.IncludeAll), ref hit))
						{
							pos = hit.Position;
						}

						// Spacing here is checked only against candidates of the same entry;
						// existing world props are handled in Paint.
						if (!foundTransforms.Any(x => (x.Translation - pos).Length() < info.MinDistance))
						{
							Transform tr = new Transform(pos);
							if (info.AlignToNormal)
							{
								tr = tr.GetTransformGroundAlignment(.1f, .1f, false);
							}

							tr = tr.TranslateUp(MathHelper.GetRandomNumber(info.ZOffset.X, info.ZOffset.Y));
							// When a minimum component is 0 the range becomes symmetric, e.g.
							// MaxRotation Z 180 gives -180..180. Tilt, roll and spin follow the
							// ground alignment and the random ZOffset lift.
							tr = tr.RotateRight(Mathf.Radians(MathHelper.GetRandomNumber(info.MinRotation.X == 0 ? -info.MaxRotation.X : info.MinRotation.X, info.MaxRotation.X)));
							tr = tr.RotateForward(Mathf.Radians(MathHelper.GetRandomNumber(info.MinRotation.Y == 0 ? -info.MaxRotation.Y : info.MinRotation.Y, info.MaxRotation.Y)));
							tr = tr.RotateUp(Mathf.Radians(MathHelper.GetRandomNumber(info.MinRotation.Z == 0 ? -info.MaxRotation.Z : info.MinRotation.Z, info.MaxRotation.Z)));
							
							// The unrotated point is stored, so the spacing checks use plain
							// positions.
							foundTransforms.Add(new Transform(pos));
							propTable.Add(new Tuple<Blueprint, Transform, Prop>(Helper.GetRandom<Blueprint>(bp), tr, null));
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// StartPaint and StartEraser replace the list, so the returned reference stays untouched
		/// by later strokes.
		/// </summary>
		public List<Prop> EndPaint()
		{
			_painting = false;
			return _paintedProps;
		}

		/// <summary>
		/// Parses with invariant culture, e.g. "2.5". Text that fails to parse leaves the scale as
		/// it is, while a null string converts to 0.
		/// </summary>
		public void SetScale(string value)
		{
			double val = _scale;
			try
			{
				val = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				return;
			}
			this._scale = (float)val;

		}

		/// <summary>
		/// The new empty rule becomes active and is saved at once.
		/// </summary>
		public void CreateNewRule()
		{
			var emptyRule = new PropPainterRule("empty");
			this._rules.Add(emptyRule);
			this.ActiveRule = emptyRule;
			this.Save();

		}

		/// <summary>
		/// At least one rule is always kept so that ActiveRule can fall back to the first remaining
		/// rule when the active one is deleted.
		/// </summary>
		public void DeleteRule(PropPainterRule propPainterRule)
		{
			if(this._rules.Count <= 1)
				return;

			this._rules.Remove(propPainterRule);
			if(this.ActiveRule == propPainterRule)
				this.ActiveRule = this._rules.First();
			this.Save();
		}

		public class PropPainterRule
		{
			public string Name;
			public List<PropPainterInfo> PropsToSpawn { get; set; }
			/// <summary>
			/// Strength scales the candidate count in ExpandPropTable.
			/// </summary>
			public float Strength = 1;
			public float Radius = 1;

			public PropPainterRule(string name)
			{
				Name = name;
				PropsToSpawn = new List<PropPainterInfo>();
			}

			public void DeletePropsToSpawnInfo(PropPainterInfo info)
			{
				this.PropsToSpawn.Remove(info);
				PropPainter._mapEditor.PropPainter.Save();
			}

			/// <summary>
			/// Adds to the rule passed in, not necessarily this one, then saves through the
			/// editor's painter.
			/// </summary>
			internal void AddEmptyPropType(PropPainterRule rule)
			{
				rule.PropsToSpawn.Add(new PropPainterInfo{});
				PropPainter._mapEditor.PropPainter.Save();
			}
		}

		
		public class PropPainterInfo
		{
			public List<Guid> BlueprintGuids = new List<Guid>{};
			/// <summary>
			/// Resolves every guid through Assets on each access and builds a new list.
			/// </summary>
			[JsonIgnore]
			public List<Blueprint> Blueprints => BlueprintGuids.Select(x => Assets.Get<Blueprint>(x)).ToList();
			public float PropsPerSqKm = 100;
			public float MinDistance = 0;
			public bool AlignToNormal = true;
			/// <summary>
			/// Percent of the painter's _scale.
			/// </summary>
			public float Radius = 100; // In percent
			public Vector3 MinRotation = Vector3.Zero;
			public Vector3 MaxRotation = new Vector3(0, 0, 180);
			public bool Enabled = true;
			public Vector2 ZOffset = new Vector2(0,0);

			public void BlueprintRemove(Blueprint bp)
			{
				this.BlueprintGuids.Remove(bp.Guid);
				PropPainter._mapEditor.PropPainter.Save();
			}
			
		}

		

		#region Eraser
		public bool EraseMode { get; set; } = false;

		public void StartEraser()
		{
			_painting = true;
			_paintedProps = new List<Prop>();
			EraseMode = true;
		}

		/// <summary>
		/// Uses _scale itself, not the percentage radius, plus MinDistance. Props are hidden rather
		/// than removed, and already hidden ones are skipped so each one is recorded once.
		/// </summary>
		public void Erase()
		{
			foreach (var info in this._activeRule.PropsToSpawn)
			{
				if (info.BlueprintGuids.Count <= 0)
					continue;

				var bp = info.Blueprints;
				var radius = this._scale;

				foreach (var x in World.Props.Where(x => ((x.Position.Translation - _cursorPos.Translation).Length() < (radius + info.MinDistance)) && bp.Contains(x.Blueprint)).ToList())
				{
					if(Helper.IsVisible(x.Entity))
					{
						DebugMessage.Add("erasing " + x.Blueprint.Path);
						Helper.SetVisible(x.Entity, false);
						_paintedProps.Add(x);
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// A null path or unknown asset returns without saving; otherwise the guid goes to the
		/// BlueprintAddMode entry, if any, and duplicates are not checked.
		/// </summary>
		public void AddBlueprintToActive(string path)
		{
			if(path == null) return;
			var bp = Assets.TryGet<Blueprint>(path);
			if(bp == null) return;
			_mapEditor.PropPainter.BlueprintAddMode?.BlueprintGuids.Add(bp.Guid);
			this.Save();
		}
	}
}
