/*
 * Lets the map editor switch into controlling a character. The constructor installs combat,
 * weapon, item and player-control logic on the MapEditor game. Start or PlaceChar spawns a single
 * agent, binds it to the local player, hides the prop menu and subscribes CheckLeave. CheckLeave
 * calls End on Escape or F2, which removes the agent and shows the menu again.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	public class FirstPerson
	{
		/// <summary>
		/// The current game must be a MapEditor, otherwise this is null and the constructor fails.
		/// </summary>
		private MapEditor _mapEditor { get { return BelroTo.Game as MapEditor; } }
		private Agent _agent;
		public FirstPerson()
		{
			_mapEditor.LogicWeaponDamageSystem = new WeaponDamageSystem();
			_mapEditor.LogicCombat = new Combat();
			_mapEditor.LogicWeaponData = new WeaponData();
			_mapEditor.LogicItems = new Items();
			_mapEditor.LogicPlayerControl = new PlayerControl();
		}

		public void Start()
		{
			// Only one agent exists at a time, and further calls do nothing until End.
			if(_agent != null)
				return;

			var hit = new RaycastHit();
			// The agent goes where a ray from the camera along the mouse direction, up to 1000
			// units long, hits terrain or an object. A miss does nothing.
			if (World.Scene.Raycast(Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward*1000f, RaycastFlags.NearestOnly,PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), out hit))
			{
				var position = new Transform(hit.Position);

				position = TransformHelper.GetAlignedToGround(position);

				_agent = SuperKludge.SpawnAgent(position, "/mod/characters/newmale/guy_rigged/guy3_skeleton", false);

				// The data object is attached and its character model set before Spawn is called
				// on it.
				var humanAgentData = new HumanAgentData();
				humanAgentData.AssignAgent(_agent);
				_agent.UserData = humanAgentData;
				_agent.Get<HumanAgentData>().CharacterModel = ItemModels.ItemModelsListByName["human_male_alt3_full"];
				_agent.Get<HumanAgentData>().Spawn();
				
				_agent.Player = Network.Network.MyPlayer;

				BelroTo.Game.GuiManager.HideControl("_propMenuMainPanel");

				// CheckLeave is subscribed for each placed agent and unsubscribed again when
				// leaving.
				BattleEvent.BattleFrameStarted(CheckLeave, true);
			}
		}

		/// <summary>
		/// True while no character is placed, i.e. the map is being edited.
		/// </summary>
		public bool Editing => _agent == null;

		/// <summary>
		/// Places the controlled character on the given prop, or where the mouse points (Start)
		/// when no prop is given.
		/// </summary>
		public void PlaceChar(Prop prop)
		{
			// A null prop falls back to the mouse raycast placement in Start.
			if (prop == null)
			{
				Start();
				return;
			}
			if (_agent != null)
				return;

			_agent = SuperKludge.SpawnAgent(TransformHelper.GetAlignedToGround(prop.Position), "/mod/characters/newmale/guy_rigged/guy3_skeleton", false);
			var humanAgentData = new HumanAgentData();
			humanAgentData.AssignAgent(_agent);
			_agent.UserData = humanAgentData;
			_agent.Get<HumanAgentData>().CharacterModel = ItemModels.ItemModelsListByName["human_male_alt3_full"];
			_agent.Get<HumanAgentData>().Spawn();
			_agent.Player = Network.Network.MyPlayer;
			BelroTo.Game.GuiManager.HideControl("_propMenuMainPanel");
			BattleEvent.BattleFrameStarted(CheckLeave, true);
		}

		private void CheckLeave(float time)
		{

			if (Input.KeyClicked(KeyCode.Escape) || Input.KeyClicked(KeyCode.F2))
			{
				this.End();
				// Unsubscribes itself, so no more checks run after leaving.
				BattleEvent.BattleFrameStarted(CheckLeave, false);
			}
		}

		public void End()
		{
			if(_agent == null)
				return;
			_agent.Player = null;
			_agent.Get<HumanAgentData>().Remove();
			// Clearing _agent lets Start or PlaceChar spawn again and makes Editing true.
			_agent = null;
			BelroTo.Game.GuiManager.ShowControl("_propMenuMainPanel", show: true);
		}
	}
}
