/*
 * Moves an actor, a camera or the world's lighting along a trail of movie points.
 * SplitIntoMovieTransforms samples the trail's segments into Path, a list of transforms in which
 * only the sample where a point's data begins carries that MoviePointData. CreateActor rebuilds
 * the agent or plain entity and resets playback state. SetPosition, SetCamera and SetEnvironment
 * then read Path at index time*10 each frame, firing point events as samples are passed. They
 * share the cursor fields _lastIndex, _thisCamera and _nextCamera, so CalculatePath must run
 * before any of them, and CreateActor before SetPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Trail;
using BelroTo.Mod.Movie;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod
{
	/// <summary>
	/// Public fields hold the trail's settings. Underscore fields hold playback state, which
	/// CreateActor and DeleteActor rebuild or reset.
	/// </summary>
	public class MovieTrail : Trail3D
	{
		/// <summary>
		/// Is null unless the current game is a MapEditor or a MoviePlayer. Only the "slow"/"fast"
		/// custom function reads it.
		/// </summary>
		private static MovieTool _movieTool =>BelroTo.Game is MapEditor
			? (BelroTo.Game as MapEditor).MovieTool
			: (BelroTo.Game as MoviePlayer)?.MovieTool;

		/// <summary>
		/// CreateActor spawns an agent only when this list holds exactly one entry. With none, the
		/// Models go on a plain entity instead.
		/// </summary>
		public List<MovieActorCreature> Creature = new List<MovieActorCreature>
			{new MovieActorCreature("/mod/characters/newmale/guy_rigged/guy3_skeleton")};

		/// <summary>
		/// Each entry is applied through ExecuteModelChange when the actor is created.
		/// ReplaceModels removes every entry whose bone is -1.
		/// </summary>
		public List<MovieActorModel> Models = new List<MovieActorModel>
		{
			new MovieActorModel("/mod/characters/newmale/guy_rigged/dude_underpants/dude_underpants_full"),
			new MovieActorModel("/mod/characters/newmale/guy_rigged/dude_upper_body/dude_eyes"),
			new MovieActorModel("/mod/characters/newmale/guy_rigged/dude_upper_body/dude_hands"),
			new MovieActorModel("/mod/characters/newmale/guy_rigged/dude_upper_body/dude_head"),
			new MovieActorModel("/mod/characters/newmale/facial_hair/shaggy_set/shaggy_beard"),
			new MovieActorModel("/mod/characters/newmale/facial_hair/shaggy_set/shaggy_mustache"),
			new MovieActorModel("/mod/equipment/clothes/dude_hosen/hosen_linen"){AnyInFolder = true},
			new MovieActorModel("/mod/equipment/clothes/dude_shirt/dude_shirt_full/dude_shirt_full (1)"){AnyInFolder = true}
		};

		/// <summary>
		/// SetAttachedPos applies a bone offset for values other than -1 and -3. For the entity, -1
		/// applies origin and rotation, and -2 applies the origin only. In SetCamera, -3 hands the
		/// attached actor to the local player.
		/// </summary>
		public int AttachmentBone = -1;
		/// <summary>
		/// Multiplies every point Speed, both when sampling the path and when easing between camera
		/// keys.
		/// </summary>
		public float TrailSpeedMulti = 1;

		/// <summary>
		/// Built by CalculatePath. Item2 is non-null only on the sample where a point's data
		/// starts. The samples between points and the extra samples added by waits carry null.
		/// </summary>
		public List<Tuple<Transform, MoviePointData>> Path;
		internal Agent _actor;
		public Entity _actorEntity;
		/// <summary>
		/// Counts models added by ExecuteModelChange. For an agent, each count value is a key into
		/// _attachmentCountReference.
		/// </summary>
		int _attachmentCount;
		/// <summary>
		/// Kept only for camera paths; SplitIntoMovieTransforms writes it.
		/// </summary>
		List<TrailSegment> _segments;
		/// <summary>
		/// Construction orders still running. SetPosition advances them by frameTime and moves each
		/// finished one's entity to _finishedConstructions.
		/// </summary>
		List<ConstructionOrderInstance> _constructions;
		List<Entity> _finishedConstructions;
		/// <summary>
		/// Roll angle of the AlignSideways lean, eased toward _targetRotation each frame.
		/// </summary>
		float _currentRotation;
		/// <summary>
		/// Set for "wagon" trails. SetPosition then spins model instances 1 and 2 by the distance
		/// moved.
		/// </summary>
		bool _wheels;
		/// <summary>
		/// Percentage applied to construction durations; 0 leaves them unchanged.
		/// </summary>
		float _fastConstruction;
		/// <summary>
		/// Path index of the key sample at or before the current camera sample. _nextCamera is the
		/// key after it.
		/// </summary>
		int _thisCamera;
		int _nextCamera;
		int _beforeThisCamera;
		int _afterNextCamera;
		/// <summary>
		/// Last Path sample whose events have run; -1 means none yet.
		/// </summary>
		int _lastIndex = -1;
		int _prevIndex = -1;
		/// <summary>
		/// Glow copies of the agent's attachments. Emptying the list makes the next Glow(true)
		/// create the copies again.
		/// </summary>
		List<Model> _attachmentCustomModels = new List<Model>();
		/// <summary>
		/// Single.MinValue marks the lean as not yet initialised; the first AlignSideways frame
		/// sets it to 0.
		/// </summary>
		float _targetRotation = Single.MinValue;

		public MovieTrail(string name) : base(name)
		{
		}

		public MovieTrail() : base("UNNAMED")
		{
		}

		public override void Finalise()
		{
			base.Finalise();
		}

		/// <summary>
		/// Maps the names used for point types to their classes. Each access builds a new
		/// dictionary.
		/// </summary>
		public override Dictionary<string, Type> ValidPoints =>
			new Dictionary<string, Type>() {{"Point", typeof(MoviePoint)}, {"BiArc", typeof(MoviePointBiArc)},};

		/// <summary>
		/// JsonIgnore keeps this computed value out of Newtonsoft serialisation. It falls back to
		/// identity while no entity exists.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public Transform Position => this._actorEntity?.Position ?? Transform.Identity;

		/// <summary>
		/// Combined with the first point's X and Y to seed Random2, so waits, animation offsets and
		/// model picks repeat for the same trail. GetClone adds 1 to it.
		/// </summary>
		public int Seed;
		public bool IsCameraTarget;
		public bool IsCameraPath;
		public bool IsEnvironmentSetting;
		public bool IsConstructionPath;
		public bool AlignSideways;

		/// <summary>
		/// The trail this one rides on. SetAttachedPos places the actor relative to that trail's
		/// actor or entity.
		/// </summary>
		public MovieTrail AttachToMovieTrail;
		public Vector3 AttachmentOrigin;
		public Vector3 AttachmentRotation;

		/// <summary>
		/// Maps each attachment number to the EntityModelId returned by AddAnimatedModelInstance.
		/// It is filled only while an agent exists.
		/// </summary>
		Dictionary<int, EntityModelId> _attachmentCountReference = new Dictionary<int, EntityModelId>();

		/// <summary>
		/// Removes the agent, its attached model instances and the plain entity, and resets the
		/// attachment count. CreateActor calls it first so repeated calls leave no old actor
		/// behind.
		/// </summary>
		public void DeleteActor()
		{
			if (this._actor != null)
			{
				for (int attachmentIndex = 0; attachmentIndex < this._attachmentCount; attachmentIndex++)
				{
					// Each instance is looked up by its stored id before removal, rather than by a
					// position index.
					this._actor.Entity.RemoveModelInstance(
						this._actor.Entity.FindModelInstance(_attachmentCountReference[attachmentIndex]));
				}

				this._actor.Remove(false);
				this._actor = null;
			}

			this._attachmentCount = 0;
			// A new empty list makes the next Glow(true) treat its models as a first-time add.
			_attachmentCustomModels = new List<Model>();

			if (this._actorEntity != null)
			{
				// Clearing Scene takes the entity out of the world.
				this._actorEntity.Scene = null;
				this._actorEntity = null;
			}
		}

		/// <summary>
		/// Must run again after any change to Points or the speed settings, because SetPosition,
		/// SetCamera and SetEnvironment index Path directly.
		/// </summary>
		public void CalculatePath()
		{
			Path = SplitIntoMovieTransforms();
		}

		/// <summary>
		/// A snapshot of World.Props grouped by blueprint Guid, taken when the trail is
		/// constructed. Props added later are not in it. ToggleConstructionPathOriginal searches
		/// it.
		/// </summary>
		Dictionary<Guid, List<Prop>> _propCache = World.Props.GroupBy(x=>x.Blueprint.Guid).ToDictionary(x=>x.Key, n=>new List<Prop>(n) );
		/// <summary>
		/// Static, so shared by every trail. It records each construction position already ordered,
		/// and any later order at the same position is skipped as "DUPLICATE".
		/// </summary>
		public static HashSet<Transform> existing = new HashSet<Transform>();
		/// <summary>
		/// Rebuilds the actor and resets playback. With no creature it builds a plain entity
		/// carrying the Models. With exactly one creature it spawns an agent. Camera, environment
		/// and construction paths may end up with just an empty entity. It finishes by placing the
		/// actor at sample 0.
		/// </summary>
		public void CreateActor()
		{
			DeleteActor();
			_nextCamera = 0;
			_thisCamera = 0;
			_lastIndex = -1;
			
			// Entities from finished constructions are taken out of the scene, and running orders
			// are removed, before both lists start again empty.
			_finishedConstructions?.ForEach(x => x.Scene = null);
			_constructions?.ForEach(x => x?.Remove());
			_constructions = new List<ConstructionOrderInstance>();
			_finishedConstructions = new List<Entity>(100_000);
			_targetRotation = Single.MinValue;

			// In the player or main menu these path kinds drop their Models, so the branches below
			// attach no models to them.
			if ((IsCameraPath || IsConstructionPath || IsEnvironmentSetting) && (BelroTo.Game is MoviePlayer || BelroTo.Game is MainMenuGameMode))
			{
				Game.Message("---> Movie Player is clearing Models list for Actor");
				Models = new List<MovieActorModel>();
			}

			// With more than one creature neither branch runs, and no agent is spawned.
			if (Creature.Count == 0 && Models.Count > 0)
			{
				Game.Message("---> Movie Player is adding icons");
				this._actorEntity = new Entity();
				this._actorEntity.Scene = World.Scene;
				foreach (var model in Models)
				{
					ExecuteModelChange(model);
				}

				// Only an entity whose first model lies under the icons folder gets the custom
				// rendering and tint below.
				if (Helper.CleanPath(Models.First().Model).StartsWith("/mod/icons"))
				{
					this._actorEntity.CustomRendering = true;
					this._actorEntity.Rendered += MovieTool.ShowStrategicIconPosition;


					// The tint starts as all bits set. When GetStrategicColor finds a colour for
					// Name, the suffix scales it. For example, a red channel of 100 becomes 80 for
					// "_fin", 130 for "_ravel" and 200 for "_cmp". Alpha is forced to 255, and any
					// other name resets the tint to all bits set.
					uint color =  uint.MaxValue;
					if (MovieTool.GetStrategicColor(Name, ref color))
					{
						if (Name.EndsWith("_fin"))
						{
							var c = new Color(color);
							color = new Color(255, (byte)(c.R*0.8), (byte)(c.G*0.8), (byte)(c.B*0.8)).Value;
						}
						else if (Name.EndsWith("_ravel"))
						{
							var c = new Color(color);
							color = new Color(255, (byte)(c.R*1.3), (byte)(c.G*1.3), (byte)(c.B*1.3)).Value;
						}
						else if (Name.EndsWith("_cmp"))
						{
							var c = new Color(color);
							color = new Color(255, (byte)(c.R*2), (byte)(c.G*2), (byte)(c.B*2)).Value;
						}
						else
						{
							color = uint.MaxValue;
						}
					}

					// Only part 0 of LOD 0 on model instance 0 gets the tint.
					this._actorEntity.GetModelInstanceModel(0).SetTint(0, 0, color);
				}
			}
			else if (Creature.Count == 1)
			{
				Game.Message("---> Movie Player is spawning creature agent");
				this._actor = World.SpawnAgent(Transform.Identity, Creature.First().Creature, false);
				// Movement physics is switched off; SetPosition writes Position directly each
				// frame.
				var humanAgentData = new HumanAgentData();
				humanAgentData.AssignAgent(this._actor);
				this._actor.UserData = humanAgentData;
				this._actor.MovementPhysics = false;
				foreach (var model in Models)
				{
					ExecuteModelChange(model);
				}
			}

			// A trail needs at least two points for its first point's data to be read here.
			var first = Points.Count > 1 ? MoviePointData.PointData(Points[0]) : null;
			if (first != null && first.CustomFunction == "random_wait")
			{
				// The seed uses the same formula as ExecuteModelChange and ExecuteAnimation. The
				// same Seed and first point give the same wait: a fraction from NextFloat plus
				// r.Next(10).
				Random2 r = new Random2(
					Seed * 10_000 + (int) Math.Abs(Points[0].p.X),
					Seed * 100 + (int) Math.Abs(Points[0].p.Y));
				first.WaitAtPoint = r.NextFloat();
				first.WaitAtPoint = first.WaitAtPoint + r.Next(10);
			}

			// Wheel spinning uses model instances 1 and 2, so it is enabled only when at least
			// three models exist.
			if (first != null && first.CustomFunction == "wagon" && Models.Count>=3)
			{
				_wheels = true;
			}

			if (first != null && IsConstructionPath && first.AccelerationTimespanInSeconds > 0)
			{
				_fastConstruction = first.AccelerationTimespanInSeconds;
			}

			// Camera paths return here without SetPosition, because SetCamera places their entity
			// every frame.
			if (IsCameraPath)
			{
				if (this._actorEntity== null)
				{
					this._actorEntity = new Entity();
					this._actorEntity.Scene = World.Scene;
				}

				return;
			}

			if (IsCameraTarget)
			{
				if (this._actorEntity== null)
				{
					this._actorEntity = new Entity();
					this._actorEntity.Scene = World.Scene;
				}
			}
			else if (IsEnvironmentSetting || IsConstructionPath)
			{
				if (this._actorEntity == null)
				{
					this._actorEntity = new Entity();
					this._actorEntity.Scene = World.Scene;
				}
			}


			// Reset again so that SetPosition(0) fires the events of sample 0.
			_lastIndex = -1;
			SetPosition(0);

			// Done after SetPosition so that the attachment overrides the trail's own placement.
			if (AttachToMovieTrail != null)
			{
				SetAttachedPos();
			}
		}

		/// <summary>
		/// Returns the number of Path samples, not a distance. It resamples the whole trail on
		/// every call.
		/// </summary>
		public float Length()
		{
			return SplitIntoMovieTransforms().Count;
		}

		/// <summary>
		/// Walks each segment and drops a sample every `length` units of distance. The distance
		/// left over at a segment's end carries into the next segment. Speed sets the spacing: 10
		/// samples make one unit of time, so a Speed of 5 spaces samples 0.5 apart. Heights, roll,
		/// waits and sideways moves come from the point data. A point's data marks only the first
		/// sample after that point.
		/// </summary>
		public List<Tuple<Transform, MoviePointData>> SplitIntoMovieTransforms()
		{
			// Spacing used until a point supplies its own Speed.
			var length = TrailSegmentDistance;
			var maxSidewaysRotation = Mathf.Radians(MaxSidewaysRotation);
			var carryOver = 0f;
			var transformsToReturn = new List<Tuple<Transform, MoviePointData>>();

			var first = true;
			var prevTranslation = Vector3.Zero;

			var safetyCount = 100_000;
			// trailPoints runs in step with segments: entry i starts segment i and entry i+1 ends
			// it. A null entry is a split inside a curve, and the code below then reaches one
			// entry further out.
			var segments = CalculateLineSegments(out var trailPoints);
			if (IsCameraPath)
			{
				_segments = segments;
			}

			// A trail with no segments returns an empty list, without the closing sample added at
			// the end.
			if (segments.Count == 0) 
				return transformsToReturn;

			MoviePointData lastMoviePointData = null;
			MoviePointData oldMoviePointData = null;
			var samplesSincePoint = 0;
			var pointLookDirection = 0f;
			for (var i = 0; i < segments.Count; i++)
			{
				var currentSegment = segments[i];
				// Non-null only at a real point; a segment that starts at a split keeps the
				// spacing of the previous point.
				var nextMoviePointData = MoviePointData.PointData(trailPoints[i]);
				
				var currentSegmentLength = (float) currentSegment.Length();

				if (nextMoviePointData != null)
				{
					lastMoviePointData = nextMoviePointData;
					// A non-negative Speed is a rate, clamped to 0.2..1000 and divided by 10. A
					// Speed of 5 gives 0.5 units per sample.
					if (nextMoviePointData.Speed * TrailSpeedMulti >= 0)
					{
						length = (Mathf.Clamp(nextMoviePointData.Speed * TrailSpeedMulti, 0.2f, 1_000) / 10f);
					}
					else
					{
						// A negative Speed is a duration. With Speed -2 and a 40-unit segment the
						// spacing is 40/20 = 2, so 20 samples, or 2 time units, cover the segment.
						length = currentSegmentLength / (nextMoviePointData.Speed * TrailSpeedMulti * -10);
					}

					// Camera paths average this point's rate with the next real point's rate, each
					// negative speed turned into segment length over its magnitude. Speeds 4 and 6
					// give (4+6)/20 = 0.5.
					if (IsCameraPath && trailPoints[i + 1] != null)
					{
						length = ((nextMoviePointData.Speed > 0 ? nextMoviePointData.Speed : currentSegmentLength / -nextMoviePointData.Speed) * TrailSpeedMulti +
						          (MoviePointData.PointData(trailPoints[i + 1]).Speed > 0 ? MoviePointData.PointData(trailPoints[i + 1]).Speed : currentSegmentLength / -MoviePointData.PointData(trailPoints[i + 1]).Speed) * TrailSpeedMulti) / 20f;
					}
					else if (IsCameraPath && trailPoints[i + 2] != null)
					{
						length = ((nextMoviePointData.Speed > 0 ? nextMoviePointData.Speed : currentSegmentLength / -nextMoviePointData.Speed) * TrailSpeedMulti +
						          (MoviePointData.PointData(trailPoints[i + 2]).Speed > 0 ? MoviePointData.PointData(trailPoints[i + 2]).Speed : currentSegmentLength / -MoviePointData.PointData(trailPoints[i + 2]).Speed) * TrailSpeedMulti) / 20f;
					}

					// Only the two point types in ValidPoints carry a look direction. Any other
					// type is reported and keeps the previous direction.
					if ((trailPoints[i] as MoviePoint) != null)
					{
						pointLookDirection = (trailPoints[i] as MoviePoint).lookDirection;
					}
					else if ((trailPoints[i] as MoviePointBiArc) != null)
					{
						pointLookDirection = (trailPoints[i] as MoviePointBiArc).lookDirection;
					}
					else
					{
						DebugMessage.Add("why is movietrail of type" + trailPoints[i].GetType()+"?");
					}
				}

				// Turns distance along the segment into a 0..1 fraction for fromPercentage and
				// Tangent.
				var pathMulti = 1 / currentSegmentLength;
				var originalPos = carryOver;

				float heightA, heightB, forceRotationA, forceRotationB;
				bool useHeight, isSigmoid;
				// Heights and force rotations come from the segment's two end points. When one end
				// is a split, the value at the split is blended by length. With segment lengths 3
				// and 1 and end heights 0 and 8, the split lies at 8*3/4 = 6 from both sides.
				if (trailPoints[i] != null && trailPoints[i + 1] != null)
				{
					heightA = trailPoints[i].HasHeight
						? trailPoints[i].HeightOverride
						: trailPoints[i].GetGroundTransform().Translation.Z;
					heightB = trailPoints[i + 1].HasHeight
						? trailPoints[i + 1].HeightOverride
						: trailPoints[i + 1].GetGroundTransform().Translation.Z;
					useHeight = trailPoints[i].HasHeight || trailPoints[i + 1].HasHeight;
					
					isSigmoid = trailPoints[i].HeightOverrideSigmoid;
					forceRotationA = trailPoints[i].ForceRotation;
					forceRotationB = trailPoints[i + 1].ForceRotation; 
				}
				else if (trailPoints[i] != null && trailPoints[i + 1] == null)
				{
					heightA = trailPoints[i].HasHeight
						? trailPoints[i].HeightOverride
						: trailPoints[i].GetGroundTransform().Translation.Z;
					heightB = trailPoints[i + 2].HasHeight
						? trailPoints[i + 2].HeightOverride
						: trailPoints[i + 2].GetGroundTransform().Translation.Z;
					// Height at the split is interpolated by how much of the two-segment span this
					// segment covers.
					heightB = (heightB - heightA) * (currentSegmentLength / (currentSegmentLength + segments[i + 1].Length())) + heightA;
					useHeight = trailPoints[i].HasHeight || trailPoints[i + 2].HasHeight;

					isSigmoid = trailPoints[i].HeightOverrideSigmoid;
					forceRotationA = trailPoints[i].ForceRotation;
					forceRotationB = (trailPoints[i + 2].ForceRotation - forceRotationA) *
					                 (currentSegmentLength / (currentSegmentLength + segments[i + 1].Length())) + forceRotationA;
				}
				else if (trailPoints[i] == null && trailPoints[i + 1] != null)
				{
					heightA = trailPoints[i - 1].HasHeight
						? trailPoints[i - 1].HeightOverride
						: trailPoints[i - 1].GetGroundTransform().Translation.Z;
					heightB = trailPoints[i + 1].HasHeight
						? trailPoints[i + 1].HeightOverride
						: trailPoints[i + 1].GetGroundTransform().Translation.Z;
					// Mirrors the case above from the far side, with the previous segment's share:
					// 1 - 1/4 = 0.75 gives the same 6.
					heightA = (heightB - heightA) * (1 - currentSegmentLength / (currentSegmentLength + segments[i - 1].Length())) + heightA;
					useHeight = trailPoints[i - 1].HasHeight || trailPoints[i + 1].HasHeight;

					isSigmoid = trailPoints[i - 1].HeightOverrideSigmoid;
					forceRotationA = trailPoints[i - 1].ForceRotation;
					forceRotationB = trailPoints[i + 1].ForceRotation;
					forceRotationA = (forceRotationB - forceRotationA) *
					                 (1 - currentSegmentLength / (currentSegmentLength + segments[i - 1].Length())) + forceRotationA;
				}
				else
				{
					throw new Exception("Should not be possible");
				}

				var reachedEnd = false;
				// Each pass emits one sample; originalPos starts at the distance carried over from
				// the previous segment.
				while (originalPos < currentSegmentLength)
				{
					samplesSincePoint++;
					safetyCount--;
					// The budget of 100000 samples is shared across the whole trail, not per
					// segment.
					if (safetyCount < 0)
					{
						throw new Exception("path " + Name + " is too long, maybe a problem with loops?" + originalPos);
					}

					var progress = originalPos * pathMulti;
					// A fraction outside 0..1 is pinned to the segment end. reachedEnd then stops
					// the Z correction below from moving it back.
					if (progress > 1 || progress < 0)
					{
						progress = 1;
						reachedEnd = true;
					}
					
					// The ground height is queried once, then again from 0.5 above that point with
					// the other flag, and the second result is used.
					var transform = new Vector3(currentSegment.fromPercentage(progress).XY, 0);
					transform.Z = TerrainHelper.GetGroundHeight(World.Scene, transform, true);
					transform = new Vector3(transform.XY, transform.Z + 0.5f);
					transform.Z = TerrainHelper.GetGroundHeight(World.Scene, transform, false);

					// Shortens the horizontal step so the 3D step stays near `length` on slopes.
					// With length 0.5 and a rise of 0.5, diff = 0.5 - 0.707 = -0.207. A rise of 1
					// gives -0.618, which is below -0.25, so the correction is skipped.
					if (TrailSegmentAccountForZDistance && !first && !reachedEnd)
					{
						var diff = length - Mathf.Sqrt(length * length + Mathf.Pow((transform - prevTranslation).Z, 2));

						var additionalProgress = diff * pathMulti;

						if (diff < -length / 2f)
						{
							diff = 0;
							additionalProgress = 0;
						}
						else if (!(progress + additionalProgress <= 1) ||
						         !(progress + additionalProgress >= 0))
						{
							if (additionalProgress > 0)
							{
								additionalProgress = (progress + additionalProgress -1);
							}
							else
							{
								additionalProgress = -progress;
							}
							
							// The correction is clamped so the sample stays on this segment, and
							// diff is rebuilt from the clamped fraction.
							diff = additionalProgress / pathMulti;
						}


						progress = progress + additionalProgress;
					
						transform = new Vector3(currentSegment.fromPercentage(progress).XY, 0);
						transform.Z = TerrainHelper.GetGroundHeight(World.Scene, transform, true);
						transform = new Vector3(transform.XY, transform.Z + 0.5f);
						transform.Z = TerrainHelper.GetGroundHeight(World.Scene, transform, false);
						originalPos += diff;
					}

					prevTranslation = transform;

					var result = new Transform(transform);

					// Without leading rotation, or on the very first sample, each sample faces
					// along the curve tangent. RotateNormal then tilts it to the ground, with the
					// sideways tilt clamped to MaxSidewaysRotation.
					if (!LeadingTransformRotate || first)
					{
						var tangent = currentSegment.Tangent(progress).XY;
						result = result.LookAt(new Vector3(tangent + result.Translation.XY, result.Translation.Z));
						if (RotateNormal)
						{
							var rotateRight = TransformHelper.GetGroundAngleVertical(result, length / 2);
							result = result.RotateRight(rotateRight);
							var rotateForward = TransformHelper.GetGroundAngleHorizontal(result, length / 2);
							result = result.RotateForward(Mathf.Clamp(rotateForward, -maxSidewaysRotation,
								maxSidewaysRotation));
						}
					}
					else
					{
						// With leading rotation, the previous sample is turned to look at this one
						// and written back in place. The new sample keeps no rotation until the
						// next sample turns it.
						var previousTranform = transformsToReturn.Last().Item1;
						previousTranform = previousTranform.LookAt(RotateNormal
							? transform
							: new Vector3(transform.XY, previousTranform.Translation.Z));
						if (RotateNormal)
						{
							var rotateForward = TransformHelper.GetGroundAngleHorizontal(previousTranform, length / 2);
							previousTranform = previousTranform.RotateForward(Mathf.Clamp(rotateForward,
								-maxSidewaysRotation, maxSidewaysRotation));
						}

						// Force rotation is a roll in degrees, blended linearly from the segment's
						// start value to its end value by progress.
						if (forceRotationA != 0 || forceRotationB != 0)
						{
							previousTranform = previousTranform.RotateForward(Mathf.Radians(
								forceRotationB * progress + forceRotationA *
								(1 - progress)));
						}

						transformsToReturn[transformsToReturn.Count - 1] = new Tuple<Transform, MoviePointData>(
							previousTranform,
							transformsToReturn.Last().Item2);
					}

					// In leading mode the roll was already given to the previous sample, so here
					// it is applied only in the other mode.
					if (!LeadingTransformRotate)
					{
						if (forceRotationA != 0 || forceRotationB != 0)
						{
							result = result.RotateForward(Mathf.Radians(forceRotationB * progress +
							                                            forceRotationA *
							                                            (1 - progress)));
						}
					}

					// Overridden heights replace the ground Z along the segment, optionally eased
					// by a sigmoid of steepness 3.
					if (useHeight)
					{
						var progressP = isSigmoid ? MathHelper.SigmoidPercentage(progress, 3) : progress;
						result = result.ReplaceTranslation(new Vector3(result.Translation.XY,
							(heightB - heightA) * progressP + heightA));
					}

					if (VerticalOffset != 0)
					{
						result = result.Translate(new Vector3(0, 0, VerticalOffset));
					}

					// lastMoviePointData is non-null only on the first sample after a point, so
					// this block runs once per point.
					if (lastMoviePointData != null)
					{
						// After a MoveSideways point, the samples collected since then are given
						// the rotation of this point's ground transform, keeping their positions.
						// This makes the actor strafe without turning.
						if (oldMoviePointData != null && oldMoviePointData.MoveSideways)
						{
							var newPoint = trailPoints[i].GetGroundTransform();

							for (var q = 0; q < samplesSincePoint; q++)
							{
								var oldThing = transformsToReturn[q + (transformsToReturn.Count - samplesSincePoint)];
								var newThing = newPoint.ReplaceTranslation(oldThing.Item1.Translation);
								transformsToReturn[q + (transformsToReturn.Count - samplesSincePoint)] =
									new Tuple<Transform, MoviePointData>(newThing, oldThing.Item2);
							}
						}

						// A wait inserts WaitAtPoint*10 samples at the same spot. The first 5 turn
						// toward pointLookDirection, the middle ones hold, and the last 5 turn
						// back. For example, a wait of 1.5 adds 15 samples.
						if (lastMoviePointData.WaitAtPoint > 0)
						{
							// The look-at target lies 5 units from the sample in
							// pointLookDirection; only the rotation of this transform is used.
							var lookAtTransform = result;
							lookAtTransform = lookAtTransform.LookAt(new Vector3(
								TrailPoint.CalculatePositionFromAngle(lookAtTransform.Translation.XY, pointLookDirection, 5).XY,
								lookAtTransform.Translation.Z));
							
							var originalTransformWithLookAt = result;
							// The wait starts from the previous sample's rotation, or from the
							// look-at rotation if nothing has been emitted yet.
							result = transformsToReturn.Count > 0 ? transformsToReturn.Last().Item1 : lookAtTransform;
							result = result.ReplaceTranslation(lookAtTransform.Translation);
							// This entry and the extra samples below all sit at the same spot.
							// SetPosition sees no movement two samples ahead there and plays the
							// stand animation.
							var moveCount = (int) Math.Round(lastMoviePointData.WaitAtPoint * 10f);
							transformsToReturn.Add(new Tuple<Transform, MoviePointData>(result, lastMoviePointData));
							for (int w = 0; w < moveCount; w++)
							{
								if (w <= 4)
								{
									transformsToReturn.Add(new Tuple<Transform, MoviePointData>(
										TransformHelper.MergeTransform(result, lookAtTransform,
											w / 4f), null));
								}
								else if (w >= moveCount - 5)
								{
									transformsToReturn.Add(new Tuple<Transform, MoviePointData>(
										TransformHelper.MergeTransform(lookAtTransform, originalTransformWithLookAt,
											1 - ((moveCount - w) / 4f)), null));
								}
								else
								{
									transformsToReturn.Add(new Tuple<Transform, MoviePointData>(
										lookAtTransform, null));
								}

								if (Name == "gate1")
								{
									Helper.ShowArrowAtPoint(transformsToReturn.Last().Item1);
								}
							}

							// The sample after the wait carries a copy with WaitAtPoint 0, so a
							// later pass over this data does not insert the wait again.
							// CamRotation is set from the original.
							var previousData = lastMoviePointData;
							lastMoviePointData = new MoviePointData(lastMoviePointData);
							lastMoviePointData.WaitAtPoint = 0;
							lastMoviePointData.CamRotation = previousData.CamRotation;
						}
						
						// Remembered so the next point can tell whether this one asked for
						// MoveSideways.
						oldMoviePointData = lastMoviePointData;
						samplesSincePoint = 0;
					}
					
					transformsToReturn.Add(new Tuple<Transform, MoviePointData>(result, lastMoviePointData));

					// Later samples of this segment carry no data.
					lastMoviePointData = null;

					originalPos += length;
					first = false;
				}

				// Steps back from the overshoot to the position of the last emitted sample.
				originalPos -= length;

				// When no sample was emitted on this segment, the point's data is still recorded
				// on a copy of the last sample. Trails with these two names are excluded.
				if (lastMoviePointData != null && Name != "gate1" && Name != "clone_18")
				{
					transformsToReturn.Add(
						new Tuple<Transform, MoviePointData>(transformsToReturn.Last().Item1, lastMoviePointData));
					lastMoviePointData = null;
				}

				// Leftover distance for the next segment. With a 10-unit segment and spacing 3,
				// samples fall at 0, 3, 6 and 9, so the next segment starts at 3 - (10 - 9) = 2.
				carryOver = length - (currentSegmentLength - originalPos);
				if (carryOver < 0)
				{
					throw new Exception("carryover " + carryOver + ", " + length + ", " + currentSegmentLength +
					                    ", ");
				}
			}

			// A closing sample carries the last trail point's data, so the end point's settings
			// are reachable at the end of Path.
			if (transformsToReturn.Any())
			{
				transformsToReturn.Add(new Tuple<Transform, MoviePointData>(transformsToReturn.Last().Item1,MoviePointData.PointData(trailPoints.Last())));
			}
			else
			{
				transformsToReturn.Add(new Tuple<Transform, MoviePointData>(trailPoints.Last().GetGroundTransform(),MoviePointData.PointData(trailPoints.Last())));
			}

			return transformsToReturn;
		}

		/// <summary>
		/// Moves the actor to the sample at time*10 and plays the events of every sample passed
		/// since the last call. On a looping trail the last three Path entries are excluded from the
		/// index range, so its Path must hold at least four entries or the modulo fails; any other
		/// trail runs to its end, where the last point's stand animation plays.
		/// </summary>
		public void SetPosition(float time, float frameTime = 0f)
		{
			// At time 0 the actor is first snapped to the ground under the first point, before
			// sample 0 is applied.
			if (time == 0 && Points != null && Points.Count > 0)
			{
				SetPosition(new Transform(GeomHelper.ToGround(Points[0].p.XYY)), 0);
			}

			// Nothing to move or animate without an agent or an entity.
			if (this._actor == null && this._actorEntity == null) return;
			
			// Walks backwards so RemoveAt does not skip the order that follows a removed one.
			if (IsConstructionPath)
			{
				for (var i = _constructions.Count - 1; i >= 0; i--)
				{
					var completion = _constructions[i];
					if (completion.IncreaseTime(frameTime))
					{
						_constructions.RemoveAt(i);
						_finishedConstructions.Add(completion.Entity);
					}
				}
			}

			// For example, time 2.35 gives sample 23.5. On a looping trail of 100 samples it wraps
			// every 97.
			time *= 10;
			time %= (Loop ? Path.Count - 3 : Path.Count);

			var newIndex = (int) time;
			// Going backwards restarts a looping trail. A non-looping one returns without moving
			// the actor at all.
			if (newIndex < _lastIndex)
			{
				if (Loop)
				{
					_lastIndex = -1;
				}
				else
				{
					return;
				}
			}

			// Replays every sample passed since the last call, so point events are not skipped
			// when a frame jumps several samples. Events fire only for samples after _lastIndex.
			for (var s = _lastIndex; s <= newIndex; s++)
			{
				if (s < 0)
				{
					s = 0;
				}

				// Past the last playable sample, the last point's stand animation plays.
				// _lastIndex is set 10 samples beyond, so later calls at smaller indices return
				// early.
				if (s > Path.Count - 3)
				{
					if (Points.Count > 0)
					{
						var lastPoint = MoviePointData.PointData(Points.Last());
						ExecuteAnimation(lastPoint.StandAnimation, -2);
					}

					_lastIndex = newIndex + 10;
					return;
				}

				var exec = Path[s].Item2;
				if (exec != null && _lastIndex < newIndex && s > _lastIndex)
				{
					// Zero movement two samples ahead means a wait, so the stand animation plays
					// instead of the walk animation. s is at most Count-3, so s+2 is in range.
					if ((Path[s].Item1.Translation - Path[s + 2].Item1.Translation).LengthSqr() < 0.000001f)
					{
						ExecuteAnimation(exec.StandAnimation, s);
					}
					else
					{
						ExecuteAnimation(exec.WalkAnimation, s);
					}

					// Runs in this order: custom function, model changes, then construction.
					// Trails named with "rev_" deconstruct instead of build.
					ExecuteCustomCode(exec);
					ExecuteModelChange(exec.ModelChange);

					if (IsConstructionPath)
					{
						if (!Name.StartsWith("rev_"))
						{
							ExecuteConstructionOrder(exec);
						}
						else
						{
							ExecuteDeconstructionOrder(exec);
						}
					}
				}

				_prevIndex = newIndex;
				_lastIndex = s;
			}

			// Past Count-2 the blend target wraps to sample 0.
			var currentTransform = Path[newIndex].Item1;
			var nextTransform = Path[(newIndex + 1) > (Path.Count - 2) ? 0 : (newIndex + 1)].Item1;

			// Reports a gap of more than 50 units between neighbouring samples.
			if (GeomHelper.GetDistance(currentTransform.Translation, nextTransform.Translation) > 50)
			{
				Game.Message("???");
			}

			// Blends by the fractional part of the index; sample 23.5 lies halfway between 23 and
			// 24.
			var lerpedTransform = TransformHelper.MergeTransform(currentTransform, nextTransform, time - newIndex);

			// The actor stays put away from time 0 when the first point's speed is about zero and
			// its acceleration timespan exceeds 0.1.
			var first = MoviePointData.PointData(Points[0]);
			if (time == 0 || !(first.Speed <= 0.000001f) ||
			    first.AccelerationTimespanInSeconds <= 0.1f)
			{
				SetPosition(lerpedTransform, frameTime);
			}
		}

		/// <summary>
		/// Dispatches a point's CustomFunction string to its effect. An unknown name is reported in
		/// red, and an empty name does nothing.
		/// </summary>
		private void ExecuteCustomCode(MoviePointData exec)
		{
			if (string.IsNullOrWhiteSpace(exec.CustomFunction))
				return;

			// Glow affects the trail being ridden when there is one, otherwise this trail.
			if (exec.CustomFunction == "glow")
			{
				(AttachToMovieTrail ?? this).Glow(true);
				return;
			}
			else if (exec.CustomFunction == "unglow")
			{
				(AttachToMovieTrail ?? this).Glow(false);
				return;
			}
			else if (exec.CustomFunction == "fell")
			{
				(AttachToMovieTrail ?? this).Glow(false);
				return;
			}
			else if (exec.CustomFunction == "torches_start")
			{
				DebugMessage.Add("torch start");
				MovieTool.This.ToggleTorches(true,exec.AccelerationTimespanInSeconds);
				return;
			}
			else if (exec.CustomFunction == "torches_end")
			{
				DebugMessage.Add("torch start");
				MovieTool.This.ToggleTorches(false,exec.AccelerationTimespanInSeconds);
				return;
			}

			else if (exec.CustomFunction == "torch")
			{
				// Without an agent, the torch goes at the first point whose data is this data: at
				// its override height if it has one, otherwise 7 units above the ground.
				if (this._actor != null)
				{
					this._actor.AddTorch();
				}
				else
				{
					Torches.AddTorch(Points.Where(x => MoviePointData.PointData(x) == exec).Take(1).Select(x =>
						x.HasHeight ? new Transform(new Vector3(x.p, x.HeightOverride)) : new Transform(GeomHelper.ToGround(new Vector3(x.p, x.HeightOverride)) + new Vector3(0,0, 7))).First());
				}
			}
			else if (exec.CustomFunction == "cmp")
			{
				// Restarts the timer of colour slot 0 and keeps its mesh. The next two branches do
				// the same for slots 1 and 2.
				MovieTool._strategicAttackColorStarted[0] = new Tuple<Mesh, float>(MovieTool._strategicAttackColorStarted[0].Item1, MovieTool.This.Time);
			}
			else if (exec.CustomFunction == "ravel")
			{
				MovieTool._strategicAttackColorStarted[1] = new Tuple<Mesh, float>(MovieTool._strategicAttackColorStarted[1].Item1, MovieTool.This.Time);
			}
			else if (exec.CustomFunction == "fin")
			{
				MovieTool._strategicAttackColorStarted[2] = new Tuple<Mesh, float>(MovieTool._strategicAttackColorStarted[2].Item1, MovieTool.This.Time);
			}
			else if (exec.CustomFunction == "slow" || exec.CustomFunction == "fast")
			{
				if (this._actor != null)
				{
					DebugMessage.Add("custom slow/fast for " + Name + ", ");
					// Finds the first trail that rides this one and swaps its first stand
					// animation for the slow or fast riding animation.
					var riderTrail = _movieTool?.ActiveData.Paths
						.FirstOrDefault(x => (x as MovieTrail)?.AttachToMovieTrail == this) as MovieTrail;
					if (riderTrail != null)
					{
						DebugMessage.Add("riding for " + riderTrail.Name);
						var anim = Assets.Get<AgentAction>(exec.CustomFunction == "slow"
							? "/mod/x-devbuild/characters/newmale/Animations/teaser/lolriding_slow"
							: "/mod/x-devbuild/characters/newmale/Animations/teaser/lolriding");
						MoviePointData.PointData(riderTrail.Points[0]).StandAnimation[0].ActionGuid = anim.Guid;
					}
				}
			}
			else
			{
				DebugMessage.Add("command not found: " + exec.CustomFunction, GuiColor.Red);
			}
		}

		/// <summary>
		/// Switches a glow on or off on the agent's attachments by adding tinted copies of them
		/// with the glow material. Bark meshes on trees get copies with all vertex colours set.
		/// </summary>
		public void Glow(bool activate)
		{
			DebugMessage.List(this._actor, activate);
			if (this._actor == null) return;
			var noTrees = false;
			
			// Every part of every existing glow copy is untinted first, so switching off needs
			// only this loop.
			for (int index = _attachmentCustomModels.Count - 1; index >= 0; index--)
			{
				var modelInstance = _attachmentCustomModels[index];
				for (var q = 0; q < modelInstance.LodCount; q++)
				{
					for (var w = modelInstance.GetPartCount(q) - 1; w >= 0; w--)
					{
						modelInstance.SetTint(q, w, 0);
					}
				}
			}

			// Switching off with no copies on an agent whose first model is the movie spruce still
			// builds the copies once. That path also shrinks instance 0.
			if (!activate && _attachmentCustomModels.Count == 0 &&
			    this._actor.Entity.GetModelInstanceModel(0).Path == "/mod/x-misc/movie/moviespruce")
			{
				noTrees = true;
			}

			if (activate || noTrees)
			{
				// Copies are built only when none exist yet. Later calls reuse
				// _attachmentCustomModels by the same index i.
				var firstTimeAdd = _attachmentCustomModels.Count == 0;
				for (var i = 0; i < this._attachmentCount; i++)
				{
					var source = this._actor.Entity.GetModelInstanceModel(i);
					if (source == null) source = new Model();
					Model model;
					if (firstTimeAdd)
					{
						model = source.GetCopy();
						_attachmentCustomModels.Add(model);

						var transform = Transform.Identity;
						this._actor.Entity.AddModelInstance(model,
							transform);
						if (noTrees)
						{
							// Instance 0 is scaled to 0.00001 instead of removed, which hides it.
							this._actor.Entity.SetModelInstanceTransform(0, Transform.Identity.Scale(0.00001f));
						}
					}
					else
					{
						model = _attachmentCustomModels[i];
					}

					for (var j = 0; j < source.LodCount; j++)
					{
						var count = model.GetPartCount(j);
						if (firstTimeAdd)
						{
							for (var l = count - 1; l >= 0; l--)
							{
								var mesh = source.GetMesh(j, l);
								// Tree bark meshes get a copy with every vertex colour set to all
								// bits. The first such mesh in the spruce case is also added on a
								// copy of the source model.
								if (mesh.Path.Contains("tree") && source.GetMaterial(j, l).Path.Contains("bark"))
								{
									mesh = mesh.GetCopy();
									for (int re = 0; re < mesh.Vertices.Count; re++)
									{
										var e = mesh.Vertices[re];
										e.Color = uint.MaxValue;
										mesh.Vertices[re] = e;
									}

									mesh.EndUpdate(MeshUpdateFlags.Vertices);
									if (noTrees)
									{
										var model2 = source.GetCopy();
										model2.SetMesh(j, l, mesh);
										this._actor.Entity.AddModelInstance(model2, Transform.Identity);
										noTrees = false;
									}
								}


								// Every part of a new copy gets the glow material with zero tint;
								// the tint loop below then lights it.
								model.SetMesh(j, l, mesh);
								model.SetTint(j, l, 0);
								model.SetMaterial(j, l, Assets.Get<Material>("/mod/adjustment/glow"));
							}
						}

						count = source.GetPartCount(j);
						for (var k = count - 1; k >= 0; k--)
						{
							// Parts whose mesh is a reference tree mesh keep their tint; all
							// others get the fixed glow tint, or zero when switching off.
							if (!model.GetMesh(j, k).IsReference || !model.GetMesh(j, k).Path.Contains("tree"))
							{
								model.SetTint(j, k, activate ? 0x05B3FFFFu : 0);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Shows or hides the placed props that match each construction point's blueprint and
		/// position, for one point or all. "rev_" trails always hide.
		/// </summary>
		public void ToggleConstructionPathOriginal(bool enable, TrailPoint onlyThisPoint = null)
		{
			if (IsConstructionPath)
			{
				if (Name.StartsWith("rev_"))
				{
					enable = false;
				}

				foreach (var trailPoint in Points)
				{
					if (trailPoint == onlyThisPoint || onlyThisPoint == null)
					{
						var data = MoviePointData.PointData(trailPoint);
						if (data != null)
						{
							// A prop matches when its position lies within 0.1 of the construction
							// position.
							var props = Helper.AllValues(_propCache, data.ConstructionBlueprint).Where(x=>(x.Position.Translation - data.ConstructionPosition.Translation).Length() <0.1f).ToList();
							// All() on an empty list is true, so a point with no matching prop is
							// skipped, along with its Additional entries.
							if(props.All(x=>Helper.IsVisible(x.Entity)==enable)) continue;
							
							props.ForEach(x=> Helper.SetVisible(x.Entity,enable));
							if (data.Additional != null)
							{
								// Candidates for each distinct additional blueprint are first
								// limited to 15 units from the main position. Each entry then
								// matches within 0.1 of its own position.
								var dict = data.Additional.Select(x => x.Value).Distinct().ToDictionary(x => x, n => Helper.AllValues(_propCache, n).Where(g => (g.Position.Translation - data.ConstructionPosition.Translation).LengthSqr() <15f*15f ).ToList());
								

								foreach (var x in data.Additional)
								{
									Helper.AllValues(dict, x.Value).Where(g => (g.Position.Translation - x.Key.Translation).Length() <0.1f).ToList().ForEach(z=>Helper.SetVisible(z.Entity,enable));
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the unattached models, those with bone -1, by one entry per model of the
		/// blueprint. Models bound to a bone stay.
		/// </summary>
		public void ReplaceModels(Blueprint blueprint, bool showInfo= true)
		{
			if (showInfo)
			{
				Models.Where(x => x.bone==-1).ToList().ForEach(n => DebugMessage.Add("removing " + n.Model.Path, GuiColor.Red));
			}
			Models.RemoveAll(x => x.bone==-1);
			for (var index = 0; index < blueprint.ModelCount; index++)
			{
				var model = blueprint.GetModel(index);
				Models.Add(new MovieActorModel(model.Path));
				if (showInfo)
				{
					DebugMessage.Add("adding " + model.Path);
				}
			}
		}

		/// <summary>
		/// Puts each BiArc point's control point midway to the next point. The last point has no
		/// successor and is left unchanged.
		/// </summary>
		void SetControlPoints()
		{
			for (int i = 0; i < Points.Count-1; i++)
			{
				if (Points[i] is MoviePointBiArc j)
				{
					j.c = (Points[i].p + Points[i + 1].p) / 2;
					j.ManualControlPoint = 1;
				}
			}
		}

		public void CalculateSimpleWarriorPath()
		{
			
		}
		/// <summary>
		/// Rebuilds the trail so its samples avoid trees. It adds a point every 100 samples, then
		/// repeatedly finds the first sample within 1 unit of a tree. Each time it shifts the next
		/// point sideways, or else inserts and shifts a new point, and then rescans. Errors are
		/// caught and reported instead of thrown.
		/// </summary>
		public void CalculateWarriorPath()
		{
			try
			{
				var interval = 100;
				// Only trees within 100 units of the first segment count, so Points needs at least
				// two entries.
				var treeList = World.Props.Where(x => Helper.Path(x).Contains("trees"))
					.Where(x => GeomHelper.DistancePointLineSegment2D(Points[0].p.XYY, Points[1].p.XYY, x.Position.Translation) < 100)
					.Select(x => x.Position.Translation.XY).ToList();
				Recalculate();
				CalculatePath();
				var pointsList1 = SplitIntoMovieTransforms();
				var last = Points.Last();
				// The end point is set aside so new points go before it, and restored after the
				// loop.
				Points.Remove(last);
				// With a 1000-sample path, candidates sit at 100, 200 … 800. Each candidate moves
				// forward past trees within a squared distance of 8, stopping beyond Count-5.
				for (var index = interval;
					index < pointsList1.Count - interval;
					index += interval)
				{
					while (treeList.Any(x => (x - pointsList1[index].Item1.Translation.XY).LengthSqr() < 8))
					{
						index++;
						if (index > pointsList1.Count - 5) break;
					}

					if (!treeList.Any(x => (x - pointsList1[index].Item1.Translation.XY).LengthSqr() < 8))
					{
						Points.Add(InsertWarriorPathPoint(pointsList1[index].Item1));
						Helper.ShowArrowAtPoint(pointsList1[index].Item1.ToString(), pointsList1[index].Item1);
					}
				}

				Points.Add(last);
				int minimum = 0;

				// At most 1000 passes; each pass fixes at most one collision and then restarts the
				// scan.
				for (int t = 0; t < 1000; t++)
				{
					SetControlPoints();
					Recalculate();
					CalculatePath();
					var pointsList = SplitIntoMovieTransforms();
					// Over 10000 samples the search is abandoned, and every point but the first
					// and last is removed.
					if (pointsList.Count > 10_000)
					{
						// Skip(1), Reverse(), Skip(1) selects every point except the first and the
						// last.
						Points.Skip(1).Reverse().Skip(1).ToList().ForEach(x => Points.Remove(x));
						Recalculate();
						CalculatePath();
						break;
					}

					var positions = pointsList.Select(x => x.Item1.Translation).ToArray();
					DebugMessage.Add("--- iteration " + t + ", length " + positions.Length + ", min " + minimum + ", points " + Points.Count);
					var restart = false;
					// Scanning resumes at minimum, the sample index reached by the last fix.
					for (int ui = minimum; ui < positions.Length - 1; ui++)
					{
						var point = positions[ui];
						if (treeList.Any(x => (x.XY - point.XY).LengthSqr() < 1f))
						{
							// nextPathIndex is the next sample that carries point data. The counts
							// of data samples turn sample positions into indexes in Points.
							var nextPathIndex = pointsList.IndexOf(pointsList.Skip(ui).First(x => x.Item2 != null));
							var prevPointIndex =
								pointsList.Take(ui).Count(x => x.Item2 != null) - 1;
							// Only collisions after the second point are handled; earlier ones are
							// passed over.
							if (prevPointIndex > 1)
							{
								var i = pointsList.IndexOf(
									pointsList.Take(ui).Last(x => x.Item2 != null));
								
								var nextPointIndex =
									pointsList.Take(nextPathIndex + 1).Count(x => x.Item2 != null) - 1;
								

								var nextPoint2 = Points[nextPointIndex];
								var t1 = pointsList[nextPathIndex].Item1;
								var prevPoint2 = Points[prevPointIndex];

								var T1 = Transform.Identity;
								// Tries 200 sideways offsets that alternate sides and grow by 0.1:
								// 0, +0.1, -0.2, +0.3, and so on, up to about 20 units.
								for (int m = 0; m < 200; m++)
								{
									var s = m % 2 == 0 ? -1 : 1;

									var rightOffset = s * (m * 0.1f);
									var pos = t1.Translate(t1.Right * rightOffset);

									if (!treeList.Any(x => (x - pos.Translation.XY).LengthSqr() < 1))
									{
										var inserted = InsertWarriorPathPoint(pos);
										var data = MoviePointData.PointData(inserted);
										Points[nextPointIndex] = inserted;
										SetControlPoints();
										Recalculate();
										CalculatePath();

										var pathSamples = SplitIntoMovieTransforms();

										// The moved point is accepted when no sample from the
										// previous point up to 5 samples past the moved point
										// touches a tree.
										var good = true;
										for (var index = i; index < pathSamples.Count; index++)
										{
											var tuple = pathSamples[index];
											if (treeList.Any(x => (x - tuple.Item1.Translation.XY).LengthSqr() < 1))
											{
												good = false;
												break;
											}

											if (pathSamples[index - 5].Item2 == data)
											{
												break;
											}
										}

										if (good)
										{
											DebugMessage.Add("moved next point, GOOD " + nextPointIndex);
											minimum = i;
											restart = true;
											break;
										}
									}
								}

								if (restart) break;

								// The first strategy failed, so the next point is restored before
								// a new point is inserted at the colliding sample.
								Points[nextPointIndex] = nextPoint2;
								for (int m = 0; m < 200; m++)
								{
									var s = m % 2 == 0 ? -1 : 1;

									// On the first step the new point goes at the colliding
									// sample, and both indexes shift to follow it.
									if (m == 0)
									{
										var tpos = pointsList[ui].Item1;
										var newPoint = InsertWarriorPathPoint(tpos);
										Points.Insert(nextPointIndex, newPoint);
										prevPointIndex++;
										nextPointIndex++;

										prevPoint2 = Points[prevPointIndex];
										T1 = tpos;
										if (prevPoint2 != newPoint)
										{
											throw new Exception("they are not the same?");
										}
									}

									if (m <= -1) continue;
									{
										var rightOffsetx = s * (m * 0.1f);
										var pos = T1.Translate(T1.Right * rightOffsetx);

										// The inserted point is accepted when the samples clear
										// the trees for 5 samples past it.
										if (!treeList.Any(x => (x - pos.Translation.XY).LengthSqr() < 1))
										{
											Points[prevPointIndex] = InsertWarriorPathPoint(pos);
											SetControlPoints();
											Recalculate();
											CalculatePath();

											var pathSamples = SplitIntoMovieTransforms();
											var prevPointSampleIndex = pathSamples.IndexOf(pathSamples.First(x =>
												x.Item2 == MoviePointData.PointData(Points[prevPointIndex])));

											for (var index = i; index < pathSamples.Count; index++)
											{
												pos = pathSamples[index].Item1;
												if (treeList.Any(x => (x - pos.Translation.XY).LengthSqr() < 1))
												{
													break;
												}

												if (index >= (prevPointSampleIndex + 5))
												{
													DebugMessage.Add("added middle point, MEH " + prevPointIndex);
													restart = true;
													break;
												}
											}

											if (restart) break;
										}
									}
								}

								if (restart) break;

								// When both strategies fail, the next point is restored and the
								// inserted point stays where it was put. The scan then resumes at
								// the next point's sample.
								Points[nextPointIndex] = nextPoint2;
								Points[prevPointIndex] = prevPoint2;

								SetControlPoints();
								Recalculate();
								CalculatePath();

								var restoredSamples = SplitIntoMovieTransforms();

								minimum = restoredSamples.IndexOf(restoredSamples.First(x =>
									x.Item2 == MoviePointData.PointData(Points[nextPointIndex])));

								DebugMessage.Add("WARNING: no solution found, BAD " + nextPointIndex + ", " + nextPoint2.p, GuiColor.Red);
								restart = true;
								break;
							}
						}
					}

					if (!restart)
					{
						DebugMessage.Add("finished without interruption");
						break;
					}

					SetControlPoints();
					Recalculate();
				}
			} catch (Exception e)
			{
				DebugMessage.Add(e.Message);
				Game.Message(e.StackTrace);
			}
			
		}

		/// <summary>
		/// Builds a BiArc point, or a plain point when line is true, at pos, copying the first
		/// point's walk and stand animations. The caller places it in Points.
		/// </summary>
		TrailPoint InsertWarriorPathPoint(Transform pos, bool line = false)
		{
			TrailPoint newPoint;
			if (!line)
			{
				var biArc = new MoviePointBiArc(pos);
				biArc.Data.WalkAnimation = MoviePointData.PointData(Points[0]).WalkAnimation;
				biArc.Data.StandAnimation = MoviePointData.PointData(Points[0]).StandAnimation;
				biArc.MinRadius = 1f;
				newPoint = biArc;
			}
			else
			{
				var biArc = new MoviePoint();
				biArc.p = pos.Translation.XY;
				biArc.Data.WalkAnimation = MoviePointData.PointData(Points[0]).WalkAnimation;
				biArc.Data.StandAnimation = MoviePointData.PointData(Points[0]).StandAnimation;
				newPoint = biArc;
			}

			var torchline = MovieTool.This?.TrailTool.Trails.FirstOrDefault(x => x.Name == "torchline");
			// Only when a "torchline" trail exists and the first point's first model change is a
			// torch. The new point then gets the "torch" function if any torchline segment does
			// not have it on its left.
			if (torchline != null && MoviePointData.PointData(Points[0]).ModelChange[0].Model.Path.Contains("torch"))
			{
				for (int i = 0; i < torchline.Points.Count-1; i++)
				{
					if(!GeomHelper.IsLeft(torchline.Points[i].p,torchline.Points[i+1].p ,newPoint.p))
					{
						MoviePointData.PointData(newPoint).CustomFunction = "torch";
					}
				}
			}
			return newPoint;
		}

		/// <summary>
		/// Entities shown before deconstruction, keyed by the point data whose order removes them.
		/// </summary>
		Dictionary<MoviePointData, List<Entity>> _revConstructionOrder;
		/// <summary>
		/// Static, so each animation asset's wrap mode and play flags are changed once across all
		/// trails.
		/// </summary>
		static HashSet<Guid> _overridenHorseAnim = new HashSet<Guid>();
		/// <summary>
		/// For "rev_" construction paths, places every point's finished building and its additional
		/// parts in the world. Earlier placements are removed first.
		/// </summary>
		public void CreateReverseConstruction()
		{
			if (IsConstructionPath && Name.StartsWith("rev_"))
			{
				if (_revConstructionOrder != null)
				{
					foreach (var x in _revConstructionOrder.Values.SelectMany(x => x).ToList())
					{
						x.Scene = null;
					}
				}

				_revConstructionOrder = new Dictionary<MoviePointData, List<Entity>>();
				foreach (var point in Points)
				{
					var data = MoviePointData.PointData(point);
					// Points without a construction blueprint place nothing.
					if (data.ConstructionBlueprint == Guid.Empty) continue;
					var blueprint = Assets.Get<Blueprint>(data.ConstructionBlueprint);
					var entity = blueprint.CreateEntity(BlueprintCreationMode.FinishedAtFull);
					entity.Scene = World.Scene;
					entity.Position = data.ConstructionPosition;

					_revConstructionOrder[data] = new List<Entity>();
					_revConstructionOrder[data].Add(entity);
					if (data.Additional != null)
					{
						foreach (var x in data.Additional)
						{
							var blueprint2 = Assets.Get<Blueprint>(x.Value);
							var entity2 = blueprint2.CreateEntity(BlueprintCreationMode.FinishedAtFull);
							entity2.Scene = World.Scene;
							entity2.Position = x.Key;
							_revConstructionOrder[data].Add(entity2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Queues the build of a point's blueprint and its additional parts. Positions already in
		/// the shared set are skipped. Small buildings get parts staggered by 0.1. Larger ones are
		/// timed by height so that lower parts start sooner.
		/// </summary>
		void ExecuteConstructionOrder(MoviePointData data)
		{
			if (data.ConstructionBlueprint != Guid.Empty)
			{
				if (existing.Contains(data.ConstructionPosition))
				{
					DebugMessage.Add("DUPLICATE");
					return;
				}
				else
				{
					existing.Add(data.ConstructionPosition);
				}

				var bp = Assets.Get<Blueprint>(data.ConstructionBlueprint);
				var cons = new ConstructionOrderInstance(bp, data.ConstructionPosition, false);
				// _fastConstruction is a percentage: 25 makes the build take a quarter of its
				// time.
				if (_fastConstruction > 0)
				{
					cons.TimeSpanToCompletion = cons.TimeSpanToCompletion * (_fastConstruction / 100f);
				}

				_constructions.Add(cons);
				// Trails named with "flag" finish in 0.1, whatever the fast setting.
				if (this.Name.Contains("flag"))
				{
					cons.TimeSpanToCompletion = 0.1f;
				}

				if (data.Additional != null)
				{
					var boundingBox = bp.VisualBoundingVolume;
					// Below a bounding radius of 3, parts start in list order: the first at once,
					// then 0.1 and 0.2 later.
					if (boundingBox.Radius < 3)
					{
						var t = 0.0f;
						foreach (var x in data.Additional)
						{
							// In the map editor no additional parts are queued.
							if (MapEditor.This != null)
							{
								return;
							}

							if (existing.Contains(x.Key))
							{
								DebugMessage.Add("DUPLICATE");
								continue;
							}
							else
							{
								existing.Add(x.Key);
							}

							var bp2 = Assets.Get<Blueprint>(x.Value);
							var cons2 = new ConstructionOrderInstance(bp2, x.Key, false);
							// A negative ElapsedTime delays the start by that amount.
							cons2.ElapsedTime = -t;
							t = t + 0.1f;
							_constructions.Add(cons2);
						}
					}
					else if (data.Additional.Count > 0)
					{
						var x = data.Additional
							.OrderBy(n =>
								n.Key.ParentPos(Helper.Asset<Blueprint>(n.Value).VisualBoundingVolume.Center).Z)
							.Select(n => new KeyValuePair<Transform, Guid>(n.Key, n.Value)).ToList();
						var maxHeightOfMainStructure = data.ConstructionPosition
							.ParentPos(bp.VisualBoundingVolume.Min).Z;
						var minHeightOfAdditionalStructure = x.Min(n =>
							Math.Min(n.Key.ParentPos(Helper.Asset<Blueprint>(n.Value).VisualBoundingVolume.Min)
								.Z,
								n.Key.ParentPos(Helper.Asset<Blueprint>(n.Value).VisualBoundingVolume.Max)
									.Z));

						// The main order is pushed back by one full build time.
						cons.ElapsedTime -= cons.TimeSpanToCompletion;

						foreach (var xx in x)
						{
							if (existing.Contains(xx.Key))
							{
								DebugMessage.Add("DUPLICATE");
								continue;
							}
							else
							{
								existing.Add(xx.Key);
							}

							var bp2 = Assets.Get<Blueprint>(xx.Value);
							var cons2 = new ConstructionOrderInstance(bp2, xx.Key, false);

							var maxHeight =
								Math.Max(
									xx.Key.ParentPos(bp2.VisualBoundingVolume.Min)
										.Z,
									xx.Key.ParentPos(bp2.VisualBoundingVolume.Max)
										.Z);
							var minHeight =
								Math.Min(
									xx.Key.ParentPos(bp2.VisualBoundingVolume.Min)
										.Z,
									xx.Key.ParentPos(bp2.VisualBoundingVolume.Max)
										.Z);
							// Each part's duration and delay scale with its height span and base
							// height over the main Min Z minus the lowest part base. With a main
							// time of 10 and a span of 5, a part from Z 1 to 3, lowest base 0,
							// takes 4 and starts 2 later.
							cons2.TimeSpanToCompletion = cons.TimeSpanToCompletion *
							                             ((maxHeight - minHeight) /
							                              (maxHeightOfMainStructure - minHeightOfAdditionalStructure));
							cons2.ElapsedTime = -cons.TimeSpanToCompletion *
							                    ((minHeight - minHeightOfAdditionalStructure) /
							                     (maxHeightOfMainStructure - minHeightOfAdditionalStructure));

							_constructions.Add(cons2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts removal of the prebuilt entities for a "rev_" point. The position is recorded in
		/// the shared set even when no blueprint is set.
		/// </summary>
		void ExecuteDeconstructionOrder(MoviePointData data)
		{
			if (existing.Contains(data.ConstructionPosition))
			{
				DebugMessage.Add("DUPLICATE");
				return;
			}
			else
			{
				existing.Add(data.ConstructionPosition);
			}

			// Acts only on points whose entities CreateReverseConstruction placed; those entities
			// leave the scene before the removal orders start.
			if (data.ConstructionBlueprint != Guid.Empty && _revConstructionOrder.ContainsKey(data))
			{
				foreach (var x in _revConstructionOrder[data])
				{
					x.Scene = null;
				}

				var bp = Assets.Get<Blueprint>(data.ConstructionBlueprint);
				var cons = new ConstructionOrderInstance(bp, data.ConstructionPosition, true);
				if (_fastConstruction > 0)
				{
					cons.TimeSpanToCompletion = cons.TimeSpanToCompletion * (_fastConstruction / 100f);
				}

				_constructions.Add(cons);
				if (data.Additional != null)
				{
					float t = 0;
					foreach (var x in data.Additional)
					{
						if (existing.Contains(x.Key))
						{
							DebugMessage.Add("DUPLICATE");
							continue;
						}
						else
						{
							existing.Add(x.Key);
						}

						var bp2 = Assets.Get<Blueprint>(x.Value);
						var cons2 = new ConstructionOrderInstance(bp2, x.Key, true);
						// Parts are staggered by 0.1 each, scaled by the fast percentage: 50 gives
						// steps of 0.05.
						cons2.ElapsedTime = -t;
						if (_fastConstruction > 0)
						{
							t = t + 0.1f * (_fastConstruction / 100f);
						}
						else
						{
							t = t + 0.1f;
						}

						_constructions.Add(cons2);
					}
				}
			}
		}

		/// <summary>
		/// Places the agent and the entity at pos. It also updates the sideways lean, the
		/// construction timelapse placement, the torch and the wagon wheel spin.
		/// </summary>
		void SetPosition(Transform pos, float frameTime)
		{
			if (this._actor != null)
			{
				if (AlignSideways)
				{
					// The first frame only initialises the lean, so there is no jump from an unset
					// value.
					if (_targetRotation == Single.MinValue)
					{
						_targetRotation = 0;
						_currentRotation = 0;
						Helper.ClearArrows();
					}
					else
					{
						var ut = Transform.Identity;

						// Angle wrapped into (-π, π] so the lean turns the short way.
						var dif = GeomHelper.GetAngleDifference(pos.Forward, this._actor.Position.Forward);
						if (dif > Math.PI)
						{
							dif -= (float) Math.PI * 2f;
						}

						// The target decays toward 0 each frame and grows with the turn only while
						// action 0 is a gallop.
						_targetRotation = _targetRotation - _targetRotation * frameTime;
						if (this._actor.GetAction(0) != null &&
						    this._actor.GetAction(0).Path.Contains("gallop"))
						{
							_targetRotation = _targetRotation + dif * frameTime * 40;
						}

						// Eases faster when leaning further (rate 5) than when straightening (rate
						// 3). With frameTime 0.1, target 0.5 and current 0, the lean reaches 0.25.
						_currentRotation = _currentRotation + (_targetRotation - _currentRotation) * frameTime *
						                   ((Math.Abs(_currentRotation) < Math.Abs(_targetRotation)) ? 5f : 3f);
						this._actor.UserTransform = ut.RotateForward(_currentRotation);
					}
				}
				
				if (MovieTool.This?.IsConstructionTimelapse ?? false)
				{
					Game.Message("---> MovieTool IsConstructionTimelapse");
					if (!IsConstructionPath)
					{
						// Takes the third-lowest of five ground samples, the centre and four
						// diagonal points, as the height.
						if (Name.StartsWith("importhack"))
						{
							this._actor.Position = Transform.Identity;
							Vector3 []grounds = new[]
							{
								GeomHelper.ToGround(pos.Translation + new Vector3(0,0,1.5f),false), 
								GeomHelper.ToGround(pos.Translation + new Vector3(1,-1,1.5f),false), 
								GeomHelper.ToGround(pos.Translation + new Vector3(-1,1,1.5f),false), 
								GeomHelper.ToGround(pos.Translation + new Vector3(1,1,1.5f),false), 
								GeomHelper.ToGround(pos.Translation + new Vector3(-1,-1,1.5f),false)
							};
							pos = pos.ReplaceTranslation(new Vector3(pos.Translation.XY,
								grounds.OrderBy(x => x.Z).Skip(2).First().Z));
						}
					}
					else if(BelroTo.Game is MoviePlayer)
					{
						// In the player, construction path actors move to the origin during a
						// timelapse.
						pos = Transform.Identity;
					}
				}

				this._actor.Position = pos;

				// Actors whose first point adds a torch model get AddTorch for each torchline
				// segment they are not left of, on every call.
				var torchline = MovieTool.This?.TrailTool.Trails.FirstOrDefault(x => x.Name == "torchline");
				if (torchline != null && Points.Count > 0)
				{
					if (MoviePointData.PointData(Points[0]).ModelChange.Any(x => x.Model.Path.Contains("torch")))
					{
						for (int i = 0; i < torchline.Points.Count-1; i++)
						{
							var a = torchline.Points[i].p;
							var b = torchline.Points[i+1].p;
							if(!GeomHelper.IsLeft(a,b ,pos.Translation.XY))
							{
								this._actor.AddTorch();
							}
							
						}
						
					}
				}
			}

			// Must run before the entity moves, because the distance travelled since the last
			// position becomes the wheel angle: 0.5 units gives -0.5 radians.
			if (_wheels && _actorEntity != null)
			{
				var z = (_actorEntity.Position.Translation - pos.Translation).Length() * 1;

				var q = _actorEntity.GetModelInstanceTransform(1).RotateRight(-z );
 
				_actorEntity.SetModelInstanceTransform(1,q);

				q = _actorEntity.GetModelInstanceTransform(2).RotateRight(-z );
				_actorEntity.SetModelInstanceTransform(2,q);
			}
			if (_actorEntity != null)
			{
				this._actorEntity.Position = TransformHelper.CleanPosition(pos);
			}
		}

		/// <summary>
		/// Applies each model change in order.
		/// </summary>
		void ExecuteModelChange(List<MovieActorModel> modelChanges)
		{
			if (modelChanges.Count == 0)
				return;

			foreach (var eachchange in modelChanges)
			{
				ExecuteModelChange(eachchange);
			}
		}

		/// <summary>
		/// Plays a point's animations on the agent and skips those meant for the other kind of
		/// creature. Two or more channel 1 entries form a pool; a random one plays whenever channel
		/// 1 finishes.
		/// </summary>
		void ExecuteAnimation(List<MovieActorAnimation> movieActorAnimations, int index = -1)
		{
			if (this._actor == null) return;
			// Channel 1 entries in the pool are played only by the random pick, never by the loop
			// below.
			var hasExtraLongFullBodyAnimation = movieActorAnimations.Count(x => x.Channel == 1) >= 2;
			
			if (this._actor.GetActionProgress(1) >= 1 && hasExtraLongFullBodyAnimation)
			{
				var data = movieActorAnimations.Where(x => x.Channel == 1).ToList().GetRandom();
				var anim = data.Animation;
				this._actor.PlayAction(data.Channel, anim, AgentActionNetworkMode.Default,
					data.AnimationSpeed, data.AnimationWeight, data.AnimationStart);
			}

			foreach (var data in movieActorAnimations)
			{
				var animationIsForHorse = data.Animation.Path.Contains("horse");
				var actorIsHorse = this.Creature.First().Creature.Path.Contains("horse");

				if (animationIsForHorse != actorIsHorse) continue;

				// On the first sample, a trail with a Seed starts each animation at a seeded
				// random offset, so cloned trails do not move in step.
				if (index == 0 && Seed != 0)
				{
					this._actor.CancelAction(data.Channel);

					Random2 r = new Random2(
						Seed * 10_000 + (int) Math.Abs(Points[0].p.X),
						Seed * 100 + (int) Math.Abs(Points[0].p.Y));
					var offset = r.NextFloat();
					this._actor.CancelAction(data.Channel);
					var anim = data.Animation;
					this._actor.PlayAction(data.Channel, anim, AgentActionNetworkMode.Default,
						data.AnimationSpeed, data.AnimationWeight, offset);
				}
				else if (!(data.Channel == 1 && hasExtraLongFullBodyAnimation))
				{
					var anim = data.Animation;
					// Horse rider animations are set to wrap forward once per asset.
					if (data.HorseRiderAnimation && !_overridenHorseAnim.Contains(anim.Guid))
					{
						_overridenHorseAnim.Add(anim.Guid);
						anim.WrapMode = AnimatorWrapMode.Wrap;
						anim.PlayFlags = AnimatorFlags.Forward;
					}

					this._actor.PlayAction(data.Channel, anim, AgentActionNetworkMode.Default,
						data.AnimationSpeed, data.AnimationWeight, data.AnimationStart);
				}
			}
		}

		/// <summary>
		/// Adds or hides one model on the agent and on the entity. The seeded Random2 picks which
		/// model the change uses, so a trail with the same Seed and first point gets the same pick.
		/// </summary>
		void ExecuteModelChange(MovieActorModel modelChange)
		{
			if (!Points.Any())
			{
				DebugMessage.Add("no points for " + Name);
				return;
			}

			Random2 r = new Random2(
				Seed * 10_000 + (int) Math.Abs(Points[0].p.X),
				Seed * 100 + (int) Math.Abs(Points[0].p.Y));
			var M = modelChange.GetModel(r.seedHash);
			// On an agent the model is bound to a bone and its id is stored. On an entity-only
			// actor just the count grows, and a copy of the model goes on the entity.
			if (modelChange.Add)
			{
				if (this._actor != null)
				{
					var thisId = this._actor.Entity.AddAnimatedModelInstance(M,
						modelChange.bone, modelChange.Transform);
					_attachmentCountReference[_attachmentCount] = thisId;
					_attachmentCount++;
				}
				else if(this._actorEntity != null)
				{
					_attachmentCount++;
				}
								
				if (this._actorEntity != null)
				{
					this._actorEntity.AddModelInstance(M.GetCopy(), modelChange.Transform);
					this._actorEntity.EndUpdate(EntityUpdateFlags.Added);
				}
			}
			else
			{
				// Removal shrinks matching instances to 1e-4 scale; the instances stay in place.
				if (this._actor != null)
				{
					for (int i = 0; i < this._attachmentCount; i++)
					{
						var index = this._actor.Entity.FindModelInstance(_attachmentCountReference[i]);
						var model = this._actor.Entity.GetModelInstanceModel(index);
						if (M == model)
						{
							this._actor.Entity.SetModelInstanceTransform(index,
								Transform.Identity.Scale(1e-4f));
						}
					}
				}

				// Entity instances match by path and are scanned only up to the attachment count.
				if (this._actor == null && this._actorEntity != null)
				{
					for (int i = 0; i < this._attachmentCount; i++)
					{
						var index = i;
						var model = this._actorEntity.GetModelInstanceModel(index);
						if (model != null && M.Path == model.Path)
						{
							this._actorEntity.SetModelInstanceTransform(index,
								Transform.Identity.Scale(1e-4f));
						}
					}
				}
			}
		}


		/// <summary>
		/// Places the camera between the two key samples around the current time. It eases position
		/// by the keys' speeds and blends rotation and look-at toward cameraTarget. The world view
		/// gets field of view, clipping and depth of field only when this is the selected camera.
		/// </summary>
		public void SetCamera(float time, Transform cameraTarget, int cameraIndex)
		{
			if (Path.Count < 2) return;

			time *= 10;
			// A loop wraps only once time passes its last three samples.
			if (Loop && time > (Path.Count - 3))
			{
				time %= (Path.Count - 3);
			}


			var s = (int) time;
			if (s > (Path.Count - 2))
			{
				return;
			}

			if (s < _lastIndex)
			{
				if (Loop)
				{
					_lastIndex = -1;
				}
				else
				{
					return;
				}
			}

			// Key samples are searched again only when the current sample leaves the [this, next)
			// range. Both searches start two samples ahead; the forward search wraps to 1, the
			// backward search to the last sample.
			if (s >= _nextCamera || s < _thisCamera)
			{
				_thisCamera = _nextCamera;
				_nextCamera = -1;
				for (var i = s + 2; i < s + Path.Count; i++)
				{
					if (i >= Path.Count)
					{
						i = 1;
					}

					if (Path[i].Item2 != null)
					{
						if (_nextCamera == -1)
						{
							_nextCamera = i;
						}
						else
						{
							_afterNextCamera = i;
							break;
						}
					}

					_afterNextCamera = _nextCamera;
				}

				_thisCamera = -1;
				for (var i = s + 2; i > -Path.Count; i--)
				{
					if (i >= Path.Count)
					{
						i = 0;
					}

					if (i < 0) 
						i = Path.Count-1;

					if (Path[i].Item2 != null)
					{
						if (_thisCamera == -1)
						{
							_thisCamera = i;
						}
						else
						{
							_beforeThisCamera = i < _thisCamera ? i : 0;
							break;
						}
					}

					_beforeThisCamera = _thisCamera;
				}

				if (s == _nextCamera) throw new Exception("why?");
			}

			_lastIndex = s;

			var cameraLength = _nextCamera - _thisCamera;
			// progress is 1 at the current key and 0 at the next. With keys 20 and 40 and time 25,
			// progress is 0.75.
			var progress = (_nextCamera - time) / cameraLength;
			
			var percentage = progress;
			
			var speedA = Path[_thisCamera].Item2.Speed*TrailSpeedMulti;
			var speedB = Path[_nextCamera].Item2.Speed*TrailSpeedMulti;
			// A negative key speed takes the other key's speed, so easing runs between two rates.
			if (speedA < 0 || speedB < 0)
			{

				if (speedA < 0)
				{
					speedA = speedB;
				}

				if (speedB < 0)
				{
					speedB = speedA;
				}
			}

			var p = (1-progress);
			// Integrates a speed changing linearly from A to B, normalised to reach 1 at the next
			// key. With speeds 2 and 6 at p = 0.5: (1 + 0.5)/4 = 0.375, slow first.
			percentage = (speedA * p +(speedB-speedA)*p*p/2f) / (speedA + (speedB-speedA)/2f);
			
			// Two keys both marked "i" skip the easing.
			if (Path[_thisCamera].Item2.CustomFunction == "i" && Path[_nextCamera].Item2.CustomFunction == "i")
			{
				percentage = progress;
			}

			// The position is blended between the two Path samples around the eased point.
			var normalPos = percentage * cameraLength;
			var newIndex = _thisCamera + (int)normalPos;
			var newIndex2 = newIndex + 1;

			var currentPoint = Path[_thisCamera];
			var nextPoint = Path[_nextCamera];
			newIndex = newIndex < 0 ? 0 : newIndex;
			newIndex2 = newIndex2 < 1 ? 1 : newIndex2;

			var cn = 1 - percentage;
			
			var result = TransformHelper.MergeTransform(Path[newIndex].Item1, Path[newIndex2].Item1,
				Mathf.Clamp(normalPos - (int) normalPos, 0f, 1f));

			currentPoint = Path[_thisCamera];
			nextPoint = Path[_nextCamera];
			// The key rotations are blended by 1 - percentage; the sample transforms give the
			// position only.
			var slerpQuat = nextPoint.Item2.CamRotation.Rotation.NLerp(currentPoint.Item2.CamRotation.Rotation, cn);
			result = TransformHelper.CleanPosition(new Transform(slerpQuat, result.Translation));
			var cameraPositionAndCameraTargetMergedTransform = result.LookAt(cameraTarget.Translation);
			// CamTargetStrength sets how far the rotation turns toward the target; the position is
			// kept.
			var blendPercentage = GetTransitionValue(currentPoint.Item2.CamTargetStrength,
				nextPoint.Item2.CamTargetStrength, cn, currentPoint.Item2.CameraSigmoid);
			result = TransformHelper.MergeTransform(result, cameraPositionAndCameraTargetMergedTransform, blendPercentage).ReplaceTranslation(result.Translation);
			result = result.LookTo(result.Forward);
			
			if (_actorEntity != null)
			{
				this._actorEntity.Position = result;
			}

			currentPoint = Path[_thisCamera];
			nextPoint = Path[_nextCamera];
			_lastIndex = s;

			// An attached camera takes its place from the ridden trail. It looks at the target
			// when the current key's strength X is at most 0.1.
			if (AttachToMovieTrail != null)
			{
				result = SetAttachedPos();
				if (currentPoint.Item2.CamTargetStrength.X <= 0.1f)
				{
						result = result.LookAt(cameraTarget.Translation);
				}
				else
				{
					result = result.LookTo(result.Forward);
				}
				
			}

			// Only the selected camera writes to the world view.
			if (MovieTool.SelectedCamera != cameraIndex) return;

			{
				var dontSetWorldCamera = false;
				// Mode -3 gives the ridden agent to the local player and leaves the world camera
				// alone.
				if (AttachmentBone == -3 && AttachToMovieTrail != null)
				{
					if (AttachToMovieTrail?._actor != null && AttachToMovieTrail._actor.Valid)
					{
						AttachToMovieTrail._actor.Player = Network.MyPlayer;
						dontSetWorldCamera = true;
					}
				}
				// Field of view blends by progress squared; the other values blend by progress.
				var fov = GetTransitionValue(currentPoint.Item2.FieldOfView, nextPoint.Item2.FieldOfView,
					progress*progress, currentPoint.Item2.CameraSigmoid);
				var near = GetTransitionValue(currentPoint.Item2.Near, nextPoint.Item2.Near, progress,
					currentPoint.Item2.CameraSigmoid);
				var far = GetTransitionValue(currentPoint.Item2.Far, nextPoint.Item2.Far, progress,
					currentPoint.Item2.CameraSigmoid);
				var focusDistance = GetTransitionValue(currentPoint.Item2.FocusDistance, nextPoint.Item2.FocusDistance, progress,
					currentPoint.Item2.CameraSigmoid);
				var dOf = GetTransitionValue(currentPoint.Item2.DepthOfField, nextPoint.Item2.DepthOfField, progress,
					currentPoint.Item2.CameraSigmoid);
				var cochSize = GetTransitionValue(currentPoint.Item2.CocSize, nextPoint.Item2.CocSize, progress,
					currentPoint.Item2.CameraSigmoid);
				if(!dontSetWorldCamera)World.View.SetCamera(result, fov, near, far);
				Helper.SetDepthOfField(World.View, focusDistance, dOf, cochSize);
				if (MapLoader.GrassEnabled)
				{
					Grass.CustomGrassLoader(result.Translation);
				}
			}
		}

		/// <summary>
		/// Blends lighting, fog, haze, wind, colour grading and a screen fade between the key
		/// samples around the time and applies them to the world view.
		/// </summary>
		public void SetEnvironment(float time)
		{
			time *= 10;
			// This loop wraps only when time passes the full sample count, unlike SetCamera.
			if (Loop && time > Path.Count)
			{
				time %= Path.Count;
			}
			
			var s = (int) time;
			if (s > (Path.Count - 2))
			{
				return;
			}

			if (s < _lastIndex)
			{
				if (Loop)
				{
					_lastIndex = -1;
				}
				else
				{
					return;
				}
			}

			// Same key search as SetCamera, but it keeps only the nearest key on each side.
			if (s >= _nextCamera || s < _thisCamera)
			{
				_thisCamera = _nextCamera;
				for (var i = s + 2; i < s + Path.Count; i++)
				{
					if (i >= Path.Count)
					{
						i = 1;
					}

					if (Path[i].Item2 != null)
					{
						_nextCamera = i;
						break;
					}
				}

				for (var i = s + 2; i > -Path.Count; i--)
				{
					if (i >= Path.Count)
					{
						i = 0;
					}

					if (i < 0) 
						i = Path.Count-1;

					if (Path[i].Item2 != null)
					{
						_thisCamera = i;
						break;
					}
				}

				if (s == _nextCamera) throw new Exception("why?");
			}

			// progress runs from 1 at the current key to 0 at the next.
			var cameraLength = Math.Abs(_nextCamera - _thisCamera);
			var progress = (_nextCamera - time) / cameraLength;

			_lastIndex = s;

			var cameraEntryA = Path[_thisCamera];
			var cameraEntryB = Path[_nextCamera];
			
			// startFadeIn on the current key ramps alpha from 0 to 255 over the interval.
			// startFadeOut on the next key holds 255, and on the current key ramps from 255 to 0.
			if (cameraEntryA.Item2.CustomFunction == "startFadeIn")
			{
				MovieTool.tintAlpha = (byte) ((1 - progress) * 255);
			}
			else if (cameraEntryB.Item2.CustomFunction == "startFadeOut")
			{
				MovieTool.tintAlpha = 255;
			}
			else if (cameraEntryA.Item2.CustomFunction == "startFadeOut")
			{
				MovieTool.tintAlpha = (byte) (progress * 255);
			}
			else
			{
				MovieTool.tintAlpha = 0;
			}

			var groundAmbientColor = GetTransitionValue(cameraEntryA.Item2.GroundAmbientColor, cameraEntryB.Item2.GroundAmbientColor, progress);

			// Textures come only from the current key and do not blend.
			var environmentTexture1 = cameraEntryA.Item2.EnvironmentTexture.FirstOrDefault();
			var environmentTexture2 = cameraEntryA.Item2.EnvironmentTexture2.FirstOrDefault();
			var irradianceTexture1 = cameraEntryA.Item2.IrradianceTexture.FirstOrDefault();
			var irradianceTexture2 = cameraEntryA.Item2.IrradianceTexture2.FirstOrDefault();
			var windVelocity = GetTransitionValue(cameraEntryA.Item2.WindVelocity, cameraEntryB.Item2.WindVelocity, progress);
			// Stored fog, falloff and haze values are divided into world units: by 1000, 100 and
			// 100000.
			var fogDensity = GetTransitionValue(cameraEntryA.Item2.FogDensity, cameraEntryB.Item2.FogDensity, progress) / 1000f;
			var fogColor = GetTransitionValue(cameraEntryA.Item2.FogColor, cameraEntryB.Item2.FogColor, progress);
			var fogHeight = GetTransitionValue(cameraEntryA.Item2.FogHeight, cameraEntryB.Item2.FogHeight, progress);
			var fogHeightFalloff =
				GetTransitionValue(cameraEntryA.Item2.FogHeightFalloff, cameraEntryB.Item2.FogHeightFalloff, progress) / 100f;
			var hazeDensity = GetTransitionValue(cameraEntryA.Item2.HazeDensity, cameraEntryB.Item2.HazeDensity, progress) / 100000f;
			var hazeGroundColor = GetTransitionValue(cameraEntryA.Item2.HazeGroundColor, cameraEntryB.Item2.HazeGroundColor, progress);
			var hazeSkyColor = GetTransitionValue(cameraEntryA.Item2.HazeSkyColor, cameraEntryB.Item2.HazeSkyColor, progress);
			var hazeColorFalloff =
				GetTransitionValue(cameraEntryA.Item2.HazeColorFalloff, cameraEntryB.Item2.HazeColorFalloff, progress) / 100f;
			var sunColor = GetTransitionValue(cameraEntryA.Item2.SunColor, cameraEntryB.Item2.SunColor, progress);
			var sunDirection = GetTransitionValue(cameraEntryA.Item2.SunDirection, cameraEntryB.Item2.SunDirection, progress);
			var cloudShadowsTexture = cameraEntryA.Item2.CloudShadowsTexture.FirstOrDefault();
			var moonColor = GetTransitionValue(cameraEntryA.Item2.MoonColor, cameraEntryB.Item2.MoonColor, progress);
			var moonDirection = GetTransitionValue(cameraEntryA.Item2.MoonDirection, cameraEntryB.Item2.MoonDirection, progress);
			// Grading settings are scaled by 255 and given speed 1, so they blend linearly.
			var colorGradingSettings = GetTransitionValue(
				new MoviePointData.ColorSetting {ColorInt = cameraEntryA.Item2.ColorGradingSettings * 255f, Speed = 1f},
				new MoviePointData.ColorSetting {ColorInt = cameraEntryB.Item2.ColorGradingSettings * 255f, Speed = 1f}, progress);
			var colorGradingSettings2 = GetTransitionValue(
				new MoviePointData.ColorSetting {ColorInt = cameraEntryA.Item2.ColorGradingSettings2 * 255f, Speed = 1f},
				new MoviePointData.ColorSetting {ColorInt = cameraEntryB.Item2.ColorGradingSettings2 * 255f, Speed = 1f}, progress);
			
			var colorGradingColor = GetTransitionValue(cameraEntryA.Item2.ColorGradingColor, cameraEntryB.Item2.ColorGradingColor, progress);


			World.View.SetAmbientLighting(groundAmbientColor, environmentTexture1?.Texture,
				environmentTexture2?.Texture, irradianceTexture1?.Texture, irradianceTexture2?.Texture);
			World.View.SetFog(fogDensity, fogColor, fogHeight, fogHeightFalloff);
			World.View.SetHaze(hazeDensity, hazeGroundColor, hazeSkyColor, hazeColorFalloff);
			World.View.SetSunLighting(sunColor, sunDirection, cloudShadowsTexture?.Texture, cameraEntryA.Item2.CloudShadowsSettings);
			World.View.SetColorGrading( colorGradingSettings, colorGradingColor, colorGradingSettings2);
			World.View.SetWind(windVelocity);
			Gamemode.SetLighting(sunDirection, sunColor, moonDirection, moonColor);
		}

		/// <summary>
		/// Blends each RGBA channel on its own through the float overload, using the speed of the
		/// first setting.
		/// </summary>
		public static Vector4 GetTransitionValue(MoviePointData.ColorSetting data1, MoviePointData.ColorSetting data2,
			float percentage, int sigmoid = 0)
		{
			var colorA = data1.ColorFloat;
			var colorB = data2.ColorFloat;
			Vector4 groundAmbientColor;
			groundAmbientColor.X = GetTransitionValue(new Vector2(colorA.X, data1.Speed),
				new Vector2(colorB.X, data2.Speed),
				percentage, sigmoid);
			groundAmbientColor.Y = GetTransitionValue(new Vector2(colorA.Y, data1.Speed),
				new Vector2(colorB.Y, data2.Speed),
				percentage, sigmoid);
			groundAmbientColor.Z = GetTransitionValue(new Vector2(colorA.Z, data1.Speed),
				new Vector2(colorB.Z, data2.Speed),
				percentage, sigmoid);
			groundAmbientColor.W = GetTransitionValue(new Vector2(colorA.W, data1.Speed),
				new Vector2(colorB.W, data2.Speed),
				percentage, sigmoid);

			return groundAmbientColor;
		}

		/// <summary>
		/// Blends each axis separately and normalises the result, so the outcome is a unit
		/// direction.
		/// </summary>
		public static Vector3 GetTransitionValue(MoviePointData.DirectionSetting data1, MoviePointData.DirectionSetting data2,
			float percentage, int sigmoid = 0)
		{
			var interpolatedValue = new Vector3();
			interpolatedValue.X = GetTransitionValue(new Vector2(data1.Direction.X, data1.Speed),
				new Vector2(data2.Direction.X, data2.Speed),
				percentage, sigmoid);
			interpolatedValue.Y = GetTransitionValue(new Vector2(data1.Direction.Y, data1.Speed),
				new Vector2(data2.Direction.Y, data2.Speed),
				percentage, sigmoid);
			interpolatedValue.Z = GetTransitionValue(new Vector2(data1.Direction.Z, data1.Speed),
				new Vector2(data2.Direction.Z, data2.Speed),
				percentage, sigmoid);
			return interpolatedValue.Normalize();
		}

		/// <summary>
		/// X is the value and Y the speed. percentage is 1 at the first value and 0 at the second.
		/// The speed sets how soon the transition completes.
		/// </summary>
		public static float GetTransitionValue(Vector2 data1, Vector2 data2,
			float percentage, int sigmoid = 0)
		{
			// A speed of zero or less jumps straight to the second value.
			if (data1.Y <= 0)
			{
				return data2.X;
			}

			// A speed below 1 finishes early. With speed 0.5 and percentage 0.75, t = 0.25/0.5 =
			// 0.5, which is halfway.
			if (data1.Y < 1)
			{
				percentage = Mathf.Clamp((1 - percentage) / data1.Y, 0, 1);
			}
			else
			{
				percentage = 1 - percentage;
			}

			// Once complete, the second value is returned without the sigmoid.
			if (percentage >= 1)
				return data2.X;

			if (sigmoid > 0)
			{
				percentage = MathHelper.SigmoidPercentage(percentage, sigmoid);
			}

			var data1X = data1.X;
			var data2X = data2.X;

			return data1X * (1 - percentage) + data2X * percentage;
		}

		/// <summary>
		/// Places this trail's agent or entity on the trail it rides. It starts from the ridden
		/// actor's position or the first point, adds a bone offset and the configured origin and
		/// rotation, and returns the combined transform.
		/// </summary>
		public Transform SetAttachedPos()
		{
			if (AttachToMovieTrail == null)
			{
				DebugMessage.Add("why is attachment empty?");
				return Transform.Identity;
			}

			// Used when the ridden trail has neither an agent nor an entity.
			Transform transform = AttachToMovieTrail.Points[0].GetGroundTransform();
			Transform userTransform;
			{
				// Rotations are degrees, applied about Z, then X, then Y.
				var userTransform2 = new Transform(AttachmentOrigin);
				userTransform2 = userTransform2.RotateUp(Mathf.Radians(AttachmentRotation.Z));
				userTransform2 = userTransform2.RotateRight(Mathf.Radians(AttachmentRotation.X));
				userTransform = userTransform2.RotateForward(Mathf.Radians(AttachmentRotation.Y));
			}

			if (AttachToMovieTrail._actor != null)
			{
				transform = AttachToMovieTrail._actor.Position;
				// Only the bone's forward and up offsets are applied; its sideways offset is
				// dropped.
				if (AttachmentBone != -1 && AttachmentBone != -3)
				{
					var transformA = transform.Parent(AttachToMovieTrail._actor.UserTransform);
					var p = transformA.LocalPos(AttachToMovieTrail._actor.GetBonePosition(AttachmentBone)
						.Translation);
					transform = transform.Translate(transform.Forward * p.Y + transform.Up * p.Z);
				}

				// The ridden agent's lean is composed into the rider's own offset.
				userTransform = AttachToMovieTrail._actor.UserTransform.Parent(userTransform);
			}
			else if (AttachToMovieTrail._actorEntity != null)
			{
				transform = AttachToMovieTrail._actorEntity.Position;
			}

			// An agent gets position and offset separately, so its lean stays apart from its
			// position.
			if (this._actor != null)
			{
				this._actor.Position = transform;
				this._actor.UserTransform = userTransform;
			}

			if (this._actorEntity != null)
			{
				// Bone values other than -1 and -2 leave the entity where it is.
				if (AttachmentBone == -1)
				{
					this._actorEntity.Position = transform.Parent(userTransform);
				}
				else if (AttachmentBone == -2)
				{
					this._actorEntity.Position = transform.Translate(AttachmentOrigin);
				}
			}

			return transform.Parent(userTransform);
		}


		/// <summary>
		/// Copies the trail's settings into a new trail with Seed + 1. Points are shifted sideways
		/// by the first point's Right vector, and the creatures and models are cloned. Fields not
		/// set here keep their defaults in the clone, and Path starts empty until CalculatePath
		/// runs.
		/// </summary>
		public MovieTrail GetClone()
		{
			var trail = new MovieTrail()
			{
				AlignSideways = this.AlignSideways,
				Path = new List<Tuple<Transform, MoviePointData>>(),
				Points = new List<TrailPoint>(),
				Creature = new List<MovieActorCreature>(),
				Models = new List<MovieActorModel>(),
				_actor = null,
				_actorEntity = null,
				AttachToMovieTrail = this.AttachToMovieTrail,
				AttachmentOrigin = this.AttachmentOrigin,
				AttachmentRotation = this.AttachmentRotation,
				IsCameraPath = this.IsCameraPath,
				IsCameraTarget = this.IsCameraTarget,
				IsEnvironmentSetting = this.IsEnvironmentSetting,
				Seed = this.Seed + 1,
				_attachmentCount = 0,
				_lastIndex = 0,
				_nextCamera = 0,
				_thisCamera = 0,
				Name = this.Name,
				TrailSegmentDistance=this.TrailSegmentDistance,
				Loop=this.Loop,
				VerticalOffset=this.VerticalOffset,
				LeadingTransformRotate=this.LeadingTransformRotate,
				MaxSidewaysRotation=this.MaxSidewaysRotation,
				RotateNormal=this.RotateNormal,
				TrailSegmentAccountForZDistance=this.TrailSegmentAccountForZDistance
			};

			// A trail without points cannot be cloned and throws.
			var offset = Points.FirstOrDefault()?.GetGroundTransform();
			if (!offset.HasValue)
			{
				throw new Exception("offset is null" + Points.Count +", "+ Name);
			}

			foreach (var point in Points)
			{
				var newPoint = point.Clone();
				newPoint.p = newPoint.p + offset.Value.Right.XY;
				trail.Points.Add(newPoint);
			}

			foreach (var x in Creature)
			{
				trail.Creature.Add(x.Clone() as MovieActorCreature);
			}

			foreach (var x in Models)
			{
				trail.Models.Add(x.Clone() as MovieActorModel);
			}

			return trail;
		}
	}
}
