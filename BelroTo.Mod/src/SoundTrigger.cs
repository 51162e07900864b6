/*
 * Plays FMOD sound events for agents, keyed to animation progress, to named sound rules, or to
 * fixed positions, and forwards them to clients over the network when running as a dedicated
 * server. Animation triggers are registered in SoundTriggers and read through SoundTriggerLookup.
 * StartAgentAnimationSound fires a trigger placed at the very start of an action at once and keeps
 * the rest as per-channel progress records in AgentData. AgentAnimationSoundUpdateChannel then
 * fires each record when the channel's progress crosses its point. Looping sounds started through
 * PlayInstanceWithParameter get a callback that keeps moving them to the local player's agent and
 * sets one named FMOD parameter.
 */
using FMOD.Studio;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelroTo.Mod
{
    public static class SoundTrigger
    {
        /// <summary>
        /// Every registered animation trigger; AddAnimationTrigger appends to it on non-dedicated
        /// builds.
        /// </summary>
        public static List<SoundTriggerAnimation> SoundTriggers;
        /// <summary>
        /// Maps an action to its triggers; it must be set before StartAgentAnimationSound runs,
        /// since that method calls Contains on it directly.
        /// </summary>
        public static ILookup<AgentAction, SoundTriggerAnimation> SoundTriggerLookup;

        /// <summary>
        /// Meant to be called each update per channel; does nothing until StartAgentAnimationSound
        /// has stored a list for this channel.
        /// </summary>
        public static void AgentAnimationSoundUpdateChannel(Agent agent, int channel)
        {
            if (agent.Get<AgentData>()?.AgentSoundInstance[channel] == null)
            {
                return;
            }
            float progress = agent.GetActionProgress(channel);
            List<SoundTriggerAnimation.SoundTriggerAnimationProgress> mySoundTrigger = agent.Get<AgentData>().AgentSoundInstance[channel];
            for (int i = 0; i < mySoundTrigger.Count; i++)
            {
                SoundTriggerAnimation.SoundTriggerAnimationProgress triggerInstance = mySoundTrigger[i];
                float prevProgress = triggerInstance.Progress;
                float playAt = triggerInstance.Trigger.WillBePlayedAt;
                float currentProgress = progress;
                // Progress falling below the stored value means the animation wrapped, so one is
                // added to keep the comparison monotonic; e.g. prev 0.9 and now 0.1 becomes 1.1.
                if (currentProgress < prevProgress)
                {
                    currentProgress = currentProgress + 1;
                }
                // Fires when playAt lies strictly between the previous and current progress, or
                // playAt+1 does after a wrap; with prev 0.9 and current 1.1, a playAt of 0.95
                // fires by the first test and 0.05 by the second. The channel must also still be
                // running the trigger's action.
                if (((currentProgress > playAt && prevProgress < playAt) || (currentProgress > playAt + 1 && prevProgress < playAt + 1)) && (PointerObject)triggerInstance.Trigger.Action == (PointerObject)agent.GetAction(channel))
                {
                    triggerInstance.Trigger.Execute(agent);
                }
                // Stores the raw, unwrapped progress so the next call compares against it.
                mySoundTrigger[i].Progress = progress;
            }
        }

        public static void StartAgentAnimationSound(Agent agent, int channel, AgentAction action)
        {
            var instances = agent.Get<AgentData>().AgentSoundInstance;
            // Clearing first means an action without triggers leaves the channel null, which makes
            // the update method skip it.
            instances[channel] = null;
            if (SoundTriggerLookup.Contains(action))
            {
                instances[channel] = new List<SoundTriggerAnimation.SoundTriggerAnimationProgress>();
                foreach (SoundTriggerAnimation soundTrigger in SoundTriggerLookup[action])
                {
                    // A point near zero can't pass the update's strict prevProgress < playAt test
                    // while the action starts at progress zero, so such a trigger is played right
                    // away.
                    if (Math.Abs(soundTrigger.WillBePlayedAt) < 0.01f)
                    {
                        soundTrigger.Execute(agent);
                    }
                    else
                    {
                        // The current progress is recorded as the baseline for the first crossing
                        // test.
                        instances[channel].Add(new SoundTriggerAnimation.SoundTriggerAnimationProgress { Trigger = soundTrigger, Progress = agent.GetActionProgress(channel) });
                    }
                }
            }
        }

        public static void AddAnimationTrigger(string animation, float progress, List<SoundEvent> soundEvent, List<SoundRules> soundRules, Action<List<SoundEvent>, Agent> action)
        {
            // A dedicated server never plays triggers, since Execute returns there too, so none
            // are registered.
            if (Game.IsDedicatedServer)
            {
                return;
            }
            SoundTriggers.Add(new SoundTriggerAnimation(animation, soundEvent, soundRules, action, progress));
        }

        public static void PlayAgentSound(List<SoundEvent> soundEvents, Agent agent)
        {
            if (soundEvents == null) return;
            foreach (SoundEvent sound in soundEvents)
            {
                PlayAgentSoundEvent(sound, agent);
            }
        }
        public static void PlayAgentSoundFollow(List<SoundEvent> soundEvents, Agent agent, bool follow)
        {
            if (soundEvents == null) return;
            foreach (SoundEvent sound in soundEvents)
            {
                PlayAgentSoundEvent(sound, agent, follow: follow);
            }
        }

        /// <summary>
        /// Server only: resolves the rule for the agent and sends each resulting event to that
        /// agent's own player.
        /// </summary>
        public static void PlayAgentSoundClientFromKey(string soundKey, Agent agent)
        {
            if (!Network.IsServer || !agent.Valid)
            {
                return;
            }
            SoundRules soundRule = SoundRules.SoundRuleDict[soundKey];
            List<SoundEvent> soundEvents = soundRule.GetSound(agent, agent);
            if (soundEvents == null) return;
            foreach (SoundEvent soundEvent in soundEvents)
            {
                SoundSystem.SendAgentSound.SendToClient(agent.Player, soundEvent.Id, agent.Id, false);
            }
        }

        public static void PlayerAgentSoundFromKey(string soundKey, Agent listener)
        {
            SoundRules soundRule = SoundRules.SoundRuleDict[soundKey];
            List<SoundEvent> soundEvents = soundRule.GetSound(listener, listener);
            PlayAgentSoundSynced(soundEvents, listener);
        }

        public static void PlayPersonalHitSound(string soundKey, Agent source, Agent target, Agent listener)
        {
            List<SoundEvent> soundEvents = SoundRules.SoundRuleDict[soundKey].GetSound(source, target);
            PlayAgentSoundSynced(soundEvents, listener);
        }

        public static void PlayHitSoundSynced(string soundKey, Agent source, Agent target)
        {
            List<SoundEvent> soundEvents = SoundRules.SoundRuleDict[soundKey].GetSound(source, target);
            PlayAgentSoundSynced(soundEvents, target);
        }

        /// <summary>
        /// Throws on a client; sends each event to clients at the source's position and passes
        /// target as the last argument.
        /// </summary>
        public static void PlaySoundSyncedExcludeTarget(string soundKey, Agent source, Agent target)
        {
            if (Network.IsClient)
            {
                throw new Exception("Server side only!");
            }
            List<SoundEvent> soundEvents = SoundRules.SoundRuleDict[soundKey].GetSound(source, target);
            if (soundEvents == null)
            {
                return;
            }
            foreach (SoundEvent soundEvent in soundEvents)
            {
                SoundSystem.SendSoundToClients(source.Position.Translation, soundEvent.Id, source.Id, false, target);
            }
        }

        public static void PlayAgentSoundSynced(List<SoundEvent> soundEvents, Agent agent, bool follow = false)
        {
            if (soundEvents == null)
            {
                return;
            }
            foreach (SoundEvent sound in soundEvents)
            {
                // The personal flag comes from each event's channel group, so events on
                // SoundChannels.Personal are sent as personal.
                PlayAgentSoundEvent(sound, agent, syncToClients: true, follow: follow, personal: sound.ChannelGroup == SoundChannels.Personal);
            }
        }

        /// <summary>
        /// On a dedicated server nothing plays locally and null is returned; syncToClients only has
        /// an effect there, and elsewhere the event plays locally alone.
        /// </summary>
        public static EventInstance PlayAgentSoundEvent(SoundEvent soundEvent, Agent agent, bool syncToClients = false, bool follow = false, bool personal = false)
        {
            if (soundEvent == null)
            {
                return null;
            }

            if (Game.IsDedicatedServer)
            {
                if (syncToClients)
                {
                    SoundSystem.SendSoundToClients(agent.Position.Translation, soundEvent.Id, agent.Id, follow, personal: personal);
                }
                return null;
            }

            // The channel key combines the event's channel, group, private channel and agent; the
            // instance is requested with stopOldChannel set before being attached to the agent.
            SoundSystem.SoundEventChannelHash channelHash = new SoundSystem.SoundEventChannelHash(soundEvent.Channel, soundEvent.ChannelGroup, soundEvent.PrivateChannel, agent);
            EventInstance instance = SoundSystem.GetInstance(soundEvent, channelHash, stopOldChannel: true);
            SoundSystem.PlayInstanceOnAgent(instance, channelHash, agent, follow);

            return instance;
        }

        public static void PlayAgentSoundStaminaInfluence(List<SoundEvent> soundEvents, Agent agent)
        {
            // The agent argument isn't passed on, and a null agent goes into the channel key.
            PlayInstanceWithParameter(soundEvents, null, "stamina", UpdateStaminaSound);
        }

        public static void PlayGameModeAmbience(string modeName)
        {
            // These two mode names get no ambience; every other mode plays the events of the
            // "_Ambient1" rule.
            if (modeName == "Barracks" || modeName == "StrategicMap")
            {
                return;
            }

            PlayInstanceWithParameter(SoundRules.SoundRuleDict["_Ambient1"].GetSound(), null, "enabled", UpdateAmbience);
        }

        private static void UpdateAmbience(EventInstance inst, object param, object agent)
        {

        }

        public static void PlayAgentBreathing(List<SoundEvent> soundEvents, Agent agent)
        {
            PlayInstanceWithParameter(soundEvents, agent, "bow_draw", UpdateBreathingSound);
        }

        /// <summary>
        /// Each event is started at the origin and registered with UpdateEvent plus the
        /// ParameterInstance named by param. The shown callbacks cast their second argument to
        /// ParameterInstance, so that pairing must hold. A dedicated server, a null event or a null
        /// instance ends the whole loop, not just that event.
        /// </summary>
        public static void PlayInstanceWithParameter(List<SoundEvent> soundEvents, Agent agent, string param, Action<EventInstance, object, object> UpdateEvent, object source = null)
        {
            if (soundEvents == null) return;
            foreach (SoundEvent soundEvent in soundEvents)
            {
                if (Game.IsDedicatedServer || soundEvent == null)
                {
                    return;
                }
                SoundSystem.SoundEventChannelHash channelHash = new SoundSystem.SoundEventChannelHash(soundEvent.Channel, soundEvent.ChannelGroup, soundEvent.PrivateChannel, agent);
                EventInstance instance = SoundSystem.GetInstance(soundEvent, channelHash, stopOldChannel: true);
                if (instance == null)
                {
                    return;
                }
                // The parameter handle is fetched once here and reused by every later callback for
                // this instance.
                instance.getParameter(param, out ParameterInstance PI);
                SoundSystem.PlayInstanceOnPosition(instance, channelHash, new Transform(Vector3.Zero));
                SoundSystem.AddUpdateEvent(instance, UpdateEvent, PI, source);
            }
        }

        /// <summary>
        /// Uses a null agent in the channel key and places each instance at the given position; a
        /// null event or instance stops the remaining events.
        /// </summary>
        public static void PlaySoundOnPosition(List<SoundEvent> soundEvents, Vector3 position)
        {
            if (soundEvents == null) return;
            foreach (SoundEvent soundEvent in soundEvents)
            {
                if (Game.IsDedicatedServer || soundEvent == null)
                {
                    return;
                }
                SoundSystem.SoundEventChannelHash channelHash = new SoundSystem.SoundEventChannelHash(soundEvent.Channel, soundEvent.ChannelGroup, soundEvent.PrivateChannel, null);
                EventInstance instance = SoundSystem.GetInstance(soundEvent, channelHash, stopOldChannel: true);
                if (instance == null)
                {
                    return;
                }
                SoundSystem.PlayInstanceOnPosition(instance, channelHash, new Transform(position));
            }
        }

        /// <summary>
        /// Reads the local player's agent rather than the agent argument, and returns without
        /// setting the parameter while there is no local player.
        /// </summary>
        private static void UpdateBreathingSound(EventInstance inst, object param, object agent)
        {
            if (Network.MyPlayer == null) return;
            var myAgent = Network.MyPlayer.Agent;
            float breath = 0f;

            if (myAgent != null && myAgent.IsAlive)
            {
                // Breath is 1 only while the living local agent has bow combat with a first-person
                // camera, otherwise 0.
                breath = myAgent.Get<HumanAgentData>().Combat.BowCombat != null && myAgent.Get<HumanAgentData>().Combat.BowCombat.FirstPersonCamera ? 1 : 0;

                // Moves the event to the local agent each update so it follows that agent's
                // position and velocity.
                inst.set3DAttributes(SoundSystem.GetTransformVelocity(myAgent.Position, myAgent.Velocity));
            }

            ((ParameterInstance)param).setValue(breath);
        }

        /// <summary>
        /// Stamina defaults to 1 when there is no local agent or it lacks HumanAgentData.
        /// </summary>
        private static void UpdateStaminaSound(EventInstance inst, object param, object agent)
        {
            if (Network.MyPlayer == null) return;
            var myAgent = Network.MyPlayer.Agent;
            float stamina = 1;

            if (myAgent != null && myAgent.Get<HumanAgentData>() != null)
            {
                stamina = myAgent.Get<HumanAgentData>().Stamina.Stamina;

                inst.set3DAttributes(SoundSystem.GetTransformVelocity(myAgent.Position, myAgent.Velocity));
            }

            ((ParameterInstance)param).setValue(stamina);
        }

        /// <summary>
        /// Positions the event at the camera's viewer position with zero velocity and caps the
        /// parameter value at 25.
        /// </summary>
        private static void UpdateEnemiesCount(EventInstance inst, object param, object agent)
        {
            if (Network.MyPlayer == null) return;
            int enemiesCount = 0;
            if (BelroTo.Game?.LogicAgentCellGrid?.Position != null && Network.MyPlayer?.Get<PlayerData>()?.Team != null)
            {
                Team team = Network.MyPlayer.Get<PlayerData>().Team;
                inst.set3DAttributes(SoundSystem.GetTransformVelocity(Camera.ViewerPosition, Vector3.Zero));
            }
            enemiesCount = Math.Min(25, enemiesCount);


            ((ParameterInstance)param).setValue(enemiesCount);
        }

        private static Dictionary<string, int> _soundDebug = new Dictionary<string, int>();
        private static double _debugWriterTime = 0L;

        /// <summary>
        /// One sound cue tied to an action asset at a normalised progress point. One instance is
        /// shared by every agent playing that action.
        /// </summary>
        public class SoundTriggerAnimation
        {
            public AgentAction Action;
            public float WillBePlayedAt;
            public List<SoundEvent> SoundEvent;
            public List<SoundRules> SoundRule;
            public Action<List<SoundEvent>, Agent> Play;

            public SoundTriggerAnimation(string path, List<SoundEvent> soundEvent, List<SoundRules> soundrule, Action<List<SoundEvent>, Agent> play, float willBePlayedAt = 0f)
            {
                // Resolves the action by asset path when constructed, so asset loading must be
                // possible at registration time.
                Action = Assets.Get<AgentAction>(path);
                WillBePlayedAt = willBePlayedAt;
                SoundEvent = soundEvent;
                SoundRule = soundrule;
                Play = play;
            }

            /// <summary>
            /// Plays the fixed events first, then asks each rule for events for this agent; both go
            /// through the Play callback.
            /// </summary>
            public void Execute(Agent agent)
            {
                if (Game.IsDedicatedServer)
                {
                    return;
                }
                if (SoundEvent != null)
                {
                    Play(SoundEvent, agent);
                }
                if (SoundRule != null)
                {
                    foreach (SoundRules soundRule in SoundRule)
                    {
                        List<SoundEvent> soundEvent = soundRule.GetSound(agent);
                        Play(soundEvent, agent);
                    }
                }
            }

            /// <summary>
            /// Per-agent, per-channel state: the shared trigger plus the last progress seen for it
            /// on that channel.
            /// </summary>
            public class SoundTriggerAnimationProgress
            {
                public SoundTriggerAnimation Trigger;
                public float Progress;
            }
        }
    }
}
