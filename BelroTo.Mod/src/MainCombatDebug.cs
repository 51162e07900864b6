/*
 * Holds the combat debug switches, the debug panels and the hit-debug network message. Init always
 * creates the network message and, only with Debug on and outside a dedicated server, creates the
 * panels. OnUpdateSpecificCombat fills panel info with one combat's stance, action, animation
 * channels, speeds and turn angle, either from the combat passed in or from the player chosen by
 * PlayerDebugId. It also fills panel info4 with the animation and combat state of the living agent
 * nearest to the local agent, plus the angles between that agent and the watched one.
 */
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Linq;

namespace BelroTo.Mod
{
    internal static partial class MainCombatDebug
    {
        /// <summary>
        /// Turns on the weapon position row and the U-key logging of the current animation and
        /// weapon transform.
        /// </summary>
        public static bool DebugWeaponPos = false;
        public static bool Debug = false;

        /// <summary>
        /// -1 means the combat passed in is shown; zero or more makes the update show that player's
        /// combat instead.
        /// </summary>
        public static int PlayerDebugId = -1;

        public static DebugInformation info;
        static DebugInformation info2;

        public static DebugInformation info3;
        static DebugInformation info4;

        public static AbstractNetmsgAction HitDebugMessage;
        public static void Init()
        {
            // Created before the early return, so the message exists even on dedicated servers and
            // when Debug is off.
            HitDebugMessage = new HitDebugNetworkAction();

            if (!Debug || global::BelroTo.Sdk.Internals.Game.IsDedicatedServer)
                return;

            // This line is reached only when Debug is true, so the third argument is always false
            // here.
            info = new DebugInformation(GuiHorizontalAlignment.Right, GuiVerticalAlignment.Top, !Debug);
            info2 = new DebugInformation(GuiHorizontalAlignment.Left, GuiVerticalAlignment.Top, !Debug);

            info3 = new DebugInformation(GuiHorizontalAlignment.Right, GuiVerticalAlignment.Bottom, !Debug);
            info4 = new DebugInformation(GuiHorizontalAlignment.Left, GuiVerticalAlignment.Top, !Debug);

            // Only info and info4 have ShowPanel called here.
            info.ShowPanel();
            info4.ShowPanel();
        }

        public static void OnUpdateSpecificCombat(MainAgentCombat combat)
        {
            // With a chosen player the update returns early when that player is not alive or their
            // combat is not a MainAgentCombat, so nothing from the passed combat is shown in that
            // case.
            if(PlayerDebugId >= 0)
            {
                var player = Network.GetPlayerById(PlayerDebugId);
                if (PlayerExtension.Get<PlayerData>(player).IsAlive())
                {
                    combat = AgentExtension.Get<HumanAgentData>(player.Agent).Combat.SpecificCombat as MainAgentCombat;
                    if (combat == null)
                        return;
                }
                else return;
            }


            if (!info.Disabled)
            {
                info.Set(Engine.Time, -2);
                info.Set(combat.Agent.Id, -1);

                info.Set($"{combat.Stance} => {combat.NextStance}");
                info.Set($"{combat.Action}", 1);
                info.Set($"{combat.IntendedAction} {combat.IntendedAngle}", 3);
                info.Set($"Weapon pos: {combat.WeaponPosition}");
                // Channels 0 and 1 are shown side by side; the stance handlers play their actions
                // on channel 1. Progress is printed with four decimals, speed with two.
                info.Set($"c0 {Helper.CleanPath(combat.Agent.GetAction(0))} \t {combat.Agent.GetActionProgress(0):F4} {combat.Agent.GetActionSpeed(0):F2}", 15);
                info.Set($"c1 {Helper.CleanPath(combat.Agent.GetAction(1))} \t {combat.Agent.GetActionProgress(1):F4} {combat.Agent.GetActionSpeed(1):F2}", 17);
                info.Set($"IA {AgentExtension.Get<HumanAgentData>(combat.Agent).Combat.IntendedAction}", 18);
                info.Set($"Speed: {combat.Agent.Velocity.Length()}", 19);
                // Velocity is turned into the agent's local frame; its Y component is shown as
                // forward speed and X as sideways speed.
                info.Set($"Speed forward {combat.Agent.Position.Rotation.Local(combat.Agent.Velocity).Y}", 20);
                info.Set($"Speed right {combat.Agent.Position.Rotation.Local(combat.Agent.Velocity).X}", 21);
                info.Set($"Turn angle: {AgentExtension.Get<HumanAgentData>(combat.Agent).Forward.XY.Get2DAngleDifferenceInDegrees(combat.Agent.Position.Forward.XY)}", 22);
                info.Set($"Movement action: {AgentExtension.Get<HumanAgentData>(combat.Agent).MovementAction}", 23);

                if (DebugWeaponPos)
                {
                    var agent = combat.Agent;
                    info.Set("Weapon position:", 24);
                    var transform = CombatHelper.GetWeaponPosition(agent);
                    // Pressing U writes the channel 1 animation path and the serialized weapon
                    // transform to the engine log.
                    if (InputHandler.KeyClicked(KeyCode.U))
                    {
                        var data = "Anim: " + combat.Agent.GetAction(1).Path + ", Transform : " + JsonConvert.SerializeObject(transform);
                        // Braces are doubled, the escape that .NET composite format strings use
                        // for literal braces, so the JSON is printed as text.
                        Engine.Log(LogType.Info, data.Replace("{", "{{").Replace("}", "}}"));
                    }
                    // Overwrites the "Weapon position:" label set on the same row a few lines
                    // above.
                    info.Set($"Weapon pos: {transform.Translation}", 24);

                }

                info.Refresh();
            }

            if (!info4.Disabled) {
                // Picks the nearest other agent: only valid, living agents other than the local
                // one are kept, ordered by distance to the local agent, and the first is taken or
                // null when none remain.
                var agent = World.Agents.Where(x => x.Valid && x != PlayerControl.MyAgent && x.IsAlive)
                    .OrderBy(p => (p.Position.Translation - PlayerControl.MyAgent.Position.Translation).Length())
                    .FirstOrDefault();
                if(agent != null)
                {
                    info4.Set($"{(agent.GetPlayerData<PlayerData>()).Name}", 0);

                    info4.Set($"c0 {Helper.CleanPath(agent.GetAction(0))} \t {agent.GetActionProgress(0)} {agent.GetActionSpeed(0):F2}", 1);
                    info4.Set($"c1 {Helper.CleanPath(agent.GetAction(1))} \t {agent.GetActionProgress(1)} {agent.GetActionSpeed(1):F2}", 3);
                    info4.Set($"Speed: {agent.Velocity.Length()}", 4);
                    info4.Set($"Speed forward {agent.Position.Rotation.Local(agent.Velocity).Y}", 5);
                    info4.Set($"Speed right {agent.Position.Rotation.Local(agent.Velocity).X}", 6);
                    // These two angles use the watched combat's agent, which differs from the
                    // local agent when PlayerDebugId is set, while the nearest agent is still
                    // chosen relative to the local agent.
                    info4.Set($"Angle towards him: {combat.Agent.Position.Forward.GetAngleDifferenceInDegrees((agent.Position.Translation - combat.Agent.Position.Translation).Normalize())}", 7);
                    info4.Set($"Angle towards you: {agent.Position.Forward.GetAngleDifferenceInDegrees((combat.Agent.Position.Translation - agent.Position.Translation).Normalize())}", 8);
                    info4.Set($"Intended action: {AgentExtension.Get<HumanAgentData>(agent).Combat.IntendedAction}", 9);
                    info4.Set($"Action: {AgentExtension.Get<HumanAgentData>(agent).Combat.Action}", 10);
                    info4.Set($"Intended angle: {AgentExtension.Get<HumanAgentData>(agent).Combat.IntendedAngle}", 11);
                    info4.Refresh();
                }
            }
        }
    }
}
