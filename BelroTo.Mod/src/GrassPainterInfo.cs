using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	/// <summary>
	/// Thin editor-facing wrapper over a GrassLayer; every property reads and writes the layer's
	/// LayerInfo directly, holding no state of its own.
	/// </summary>
	public class GrassPainterVegetationLayer
	{
		private readonly GrassLayer _grassLayer;

		/// <summary>
		/// Initializes a new instance of the <see cref="GrassPainterVegetationLayer" /> class.
		/// </summary>
		/// <param name="layer">The layer.</param>
		internal GrassPainterVegetationLayer( GrassLayer layer )
		{
			_grassLayer = layer;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _grassLayer.LayerInfo.Name; }
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return _grassLayer.LayerInfo.Name;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [reuse normals].
		/// </summary>
		/// <value><c>true</c> if [reuse normals]; otherwise, <c>false</c>.</value>
		public bool ReuseNormals
		{
			get { return _grassLayer.LayerInfo.ReuseNormals; }
			set { _grassLayer.LayerInfo.ReuseNormals = value; }
		}

		/// <summary>
		/// Gets or sets the seed.
		/// </summary>
		/// <value>The seed.</value>
		public int Seed
		{
			get { return _grassLayer.LayerInfo.Seed; }
			set { _grassLayer.LayerInfo.Seed = value; }
		}

		/// <summary>
		/// Gets or sets the meshes SQM.
		/// </summary>
		/// <value>The meshes SQM.</value>
		public float MeshesPerSqm
		{
			get { return _grassLayer.LayerInfo.MeshesPerSqm; }
			// Rounds to five decimal places, then clamps to 0..100; e.g. 12.3456789 is stored as
			// 12.34568 and 250 as 100.
			set { _grassLayer.LayerInfo.MeshesPerSqm = Mathf.Clamp( Mathf.Round( value * 100000.0f ) / 100000.0f, 0f, 100f ); }
		}

		/// <summary>
		/// Gets or sets the resolution.
		/// </summary>
		/// <value>The resolution.</value>
		public int Resolution
		{
			get { return _grassLayer.LayerInfo.Resolution; }
			set { _grassLayer.LayerInfo.Resolution = value; }
		}

		/// <summary>
		/// Gets the meshes.
		/// </summary>
		/// <value>The meshes.</value>
		public List<MapVegetationMesh> Meshes
		{
			// Returns the live list; changing it directly skips the reload and chunk refresh done
			// by AddMesh and RemoveMesh.
			get { return _grassLayer.LayerInfo.Meshes; }
		}

		/// <summary>
		/// Gets or sets the material.
		/// </summary>
		/// <value>The material.</value>
		public Guid Material
		{
			get { return _grassLayer.LayerInfo.Material; }
			set
			{
				// The material is stored before editor data is reloaded so the reload reads the
				// new value.
				_grassLayer.LayerInfo.Material = value;
				_grassLayer.ReloadMapEditorData();
			}
		}

		/// <summary>
		/// Gets or sets the fade distance.
		/// </summary>
		/// <value>The fade distance.</value>
		public Vector2 FadeDistance
		{
			get { return _grassLayer.LayerInfo.FadeDistance; }
			set { _grassLayer.LayerInfo.FadeDistance = value; }
		}

		/// <summary>
		/// Gets the grass layer.
		/// </summary>
		/// <value>The grass layer.</value>
		public GrassLayer GrassLayer
		{
			get { return _grassLayer; }
		}

		/// <summary>
		/// Sets the density.
		/// </summary>
		/// <param name="fillValue">The fill value.</param>
		public void TileDensityFill( float fillValue )
		{
			DebugMessage.Add( "setting all density to " + fillValue, GuiColor.Beige );
			// Every cell of the layer is overwritten regardless of where painting happened; chunks
			// are refreshed once after the loop rather than per cell.
			for ( var i = 0; i < _grassLayer.LayerInfo.DensityData.Length; i++ )
			{
				_grassLayer.LayerInfo.DensityData[i] = fillValue;
			}
			UpdateAllChunks();
		}

		/// <summary>
		/// Increases the density.
		/// </summary>
		/// <param name="fillValue">The fill value.</param>
		public void TileDensityIncrease( float fillValue )
		{
			DebugMessage.Add( "setting all density +" + fillValue, GuiColor.Beige );
			for ( var i = 0; i < _grassLayer.LayerInfo.DensityData.Length; i++ )
			{
				// No clamping is applied, so repeated increases or a negative fillValue can push
				// density outside any range the renderer expects.
				_grassLayer.LayerInfo.DensityData[i] += fillValue;
			}
			UpdateAllChunks();
		}

		/// <summary>
		/// Decreases the density.
		/// </summary>
		/// <param name="fillValue">The fill value.</param>
		public void TileDensityDecrease( float fillValue )
		{
			DebugMessage.Add( "setting all density -" + fillValue, GuiColor.Beige );
			for ( var i = 0; i < _grassLayer.LayerInfo.DensityData.Length; i++ )
			{
				// Values are floored at zero after subtraction, so a negative fillValue raises
				// density without an upper bound.
				_grassLayer.LayerInfo.DensityData[i] -= fillValue;
				if ( _grassLayer.LayerInfo.DensityData[i] < 0 )
				{
					_grassLayer.LayerInfo.DensityData[i] = 0;
				}
			}
			UpdateAllChunks();
		}

		/// <summary>
		/// Updates all chunks.
		/// </summary>
		public void UpdateAllChunks()
		{
			// force data to update
			_grassLayer.ForceUpdateVisibleChunks();
		}

		/// <summary>
		/// Adds the mesh.
		/// </summary>
		/// <param name="guid">The unique identifier.</param>
		public void AddMesh( Guid guid )
		{
			var mesh = new MapVegetationMesh
			{
				Mesh = guid
			};
			// Duplicate GUIDs are not checked, so the same mesh may be added more than once.
			_grassLayer.LayerInfo.Meshes.Add( mesh );
			// Editor data is reloaded before chunks are rebuilt so the rebuild sees the new mesh
			// list.
			_grassLayer.ReloadMapEditorData();

			_grassLayer.ForceUpdateVisibleChunks();
		}

		/// <summary>
		/// Removes the mesh.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		public void RemoveMesh( MapVegetationMesh mesh )
		{
			// Removal uses the list's equality for MapVegetationMesh; a mesh not in the list is
			// ignored but editor data is still reloaded and chunks refreshed.
			_grassLayer.LayerInfo.Meshes.Remove( mesh );
			_grassLayer.ReloadMapEditorData();

			_grassLayer.ForceUpdateVisibleChunks();
		}

		/// <summary>
		/// Selects the material.
		/// </summary>
		/// <param name="guid">The unique identifier.</param>
		public void SetMaterial( Guid guid )
		{
			// The Material setter already reloads editor data; visible chunks still need a forced
			// update to show the change.
			Material = guid;
			_grassLayer.ForceUpdateVisibleChunks();
		}

		/// <summary>
		/// Changes the resolution.
		/// </summary>
		/// <param name="direction">The direction.</param>
		public void SetResolution( int direction )
		{
			// Only exactly 1 doubles the resolution; any other value, including 0 or 2, halves it
			// with integer division, never below 1, so 3 becomes 1 and 1 stays 1.
			if ( direction == 1 )
			{
				_grassLayer.LayerInfo.Resolution = _grassLayer.LayerInfo.Resolution * 2;
			}
			else
			{
				_grassLayer.LayerInfo.Resolution = Math.Max( 1, _grassLayer.LayerInfo.Resolution / 2 );
			}

			// Changing the resolution discards all painted density and colour data; both arrays
			// are reallocated as Resolution squared, e.g. 256 becomes 65536 entries, zero-filled.
			_grassLayer.LayerInfo.DensityData = new float[_grassLayer.LayerInfo.Resolution * _grassLayer.LayerInfo.Resolution];
			_grassLayer.LayerInfo.ColorData = new uint[_grassLayer.LayerInfo.Resolution * _grassLayer.LayerInfo.Resolution];
			_grassLayer.ForceUpdateVisibleChunks();
		}
	}

	/// <summary>
	/// Class GrassPainterInfo.
	/// </summary>
	public class GrassPainterInfo
	{
		/// <summary>
		/// GUIDs of blueprints to use as a source for grasses
		/// </summary>
		public List<Guid> BlueprintGuids = new List<Guid>();

		/// <summary>
		/// The grass per square kilometer
		/// </summary>
		public float GrassPerSqKm = 100f;

		/// <summary>
		/// The enabled flag
		/// </summary>
		public bool Enabled = true;

		/// <summary>
		/// The radius around the point that grass can appear
		/// </summary>
		public float Radius = 100f;

		/// <summary>
		/// The minimum distance between grasses
		/// </summary>
		public float MinDistance = 0f;

		/// <summary>
		/// The z offset
		/// </summary>
		public Vector2 ZOffset = new Vector2(0f, 0f);

		/// <summary>
		/// Whether or not the grass should align with the ground normal
		/// </summary>
		public bool AlignToNormal = true;

		/// <summary>
		/// The maximum rotation of each grass
		/// </summary>
		public Vector3 MaxRotation = new Vector3(0f, 0f, 180f);

		/// <summary>
		/// Gets the list of Blueprints that this grass painter uses.
		/// </summary>
		/// <value>The blueprints.</value>
		[Newtonsoft.Json.JsonIgnore]
		public List<Blueprint> Blueprints
		{
			// Resolved on each access and excluded from JSON, so only BlueprintGuids is saved;
			// each read builds a new list.
			get { return BlueprintGuids.Select( x => Assets.Get<Blueprint>( x ) ).ToList(); }
		}
	}
}
