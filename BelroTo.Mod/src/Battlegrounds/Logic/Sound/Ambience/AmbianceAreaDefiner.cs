/*
 * Builds ambience areas at startup from trail polygons whose metadata keys contain "amb", leaving
 * out the map-boundary trails. It also starts positional sounds for props that carry sound
 * metadata or whose names appear in the emitter rules. If at least one area exists, Update is
 * hooked to FrameEnded. About once per interval it finds the first area that holds the local
 * player's agent. On a change of area it plays that area's sound and stops the previous one after
 * a timed delay. SoundSnapshotRaycaster separately casts a grid of rays and collects the model
 * paths it hits.
 */
using BelroTo.Mod.Trail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMOD.Studio;
using BelroTo.Mod.Logic.Trail.TrailMesh;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Sound.Ambience
{
    #region AmbianceAreas

    public class AmbianceAreaDefiner
    {
        /// <summary>
        /// Keys are matched with Contains, so "amb" anywhere in a metadata key qualifies, not only
        /// at its start.
        /// </summary>
        public const string AMBIANCE_PREFIX = "amb";

        public List<AmbianceAreaInfo> AmbianceAreas = new List<AmbianceAreaInfo>();
        public AmbianceAreaInfo LastArea;
        private EventInstance _currentAmbiance;
        private EventInstance _prevAmbiance;

        /// <summary>
        /// Measured in the same units as the time passed to Update.
        /// </summary>
        private float _updateInterval = 1f;
        private float _updateTimer = 0f;

        public AmbianceAreaDefiner()
        {
            Init();
            if (AmbianceAreas.Count == 0)
            {
                Game.Message("No ambiance areas found!");
                return;
            }

            Game.FrameEnded += Update;
        }


        private void Init()
        {
            // Cast throws if a matching trail is not a Trail3D.
            var trails =
                TrailManager.Trails.Where(x =>
                        x.Name != "mapboundry" && x.Name != "mapboundary" &&
                        x.Metadata.Keys.Any(kvp => kvp.Contains(AMBIANCE_PREFIX)))
                    .Cast<Trail3D>().ToList();
            foreach (var trail in trails)
            {
                Game.Message($"Area found: {trail.Name}");
                var polygon = new TrailAreaPolygon(trail).CreatePolygon();
                // The metadata is copied into a new dictionary, so the area keeps its own copy.
                AmbianceAreas.Add(new AmbianceAreaInfo(polygon){Metadata = new Dictionary<string, string>(trail.Metadata)});
            }

            var soundEmittingProps =
                World.Props.Where(p => p.UserData is PropMetaData);

            foreach (var soundEmit in soundEmittingProps)
            {
                ProcessSoundMetadata(soundEmit);
            }
            
            // Emitter rules are checked separately from prop metadata, so a single prop can have
            // sounds started by both paths.
            ProcessSoundEmitters();
        }

        private void ProcessSoundEmitters()
        {
            foreach (var prop in World.Props)
            {
                if (SoundSystem.SoundEmittersRules.ContainsKey(prop.Name()))
                {
                    Game.Message($"Emitter found: {prop.Name()}");
                    
                    foreach (var soundEvent in SoundSystem.SoundEmittersRules[prop.Name()])
                    {
                        // This indexer is outside any try, so an unknown event name in a rule
                        // throws out of the constructor.
                        var sound = SoundSystem._soundsDictionary[soundEvent];
                        
                        SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>(){sound}, prop.Position.Translation);
                    }
                }
            }
        }

        private void ProcessSoundMetadata(Prop prop)
        {
            var soundMetadata = prop.UserData as PropMetaData;
            if (soundMetadata == null) return;
            // The try wraps one prop at a time, so a bad entry is logged and the remaining props
            // are still processed.
            try
            {
                // Only the presence of "S_EMIT" is checked; its value is not read.
                if (soundMetadata.Metadata.ContainsKey("S_EMIT") && soundMetadata.Metadata.ContainsKey("S_NAME"))
                {
                    var sEvent = SoundSystem._soundsDictionary[soundMetadata.Metadata["S_NAME"]];
                    Game.Message($" playing {sEvent._path} on position {prop.Position.Translation}");
                    SoundTrigger.PlaySoundOnPosition(new List<SoundEvent>(){sEvent}, prop.Position.Translation);
                }
            }
            catch (Exception e)
            {
                Game.Message("ProcessSoundMetadata fails! " + e);
            }
        }

        public void Update(float time)
        {
            _updateTimer += time;
            // Frame times add up until the interval is reached; at 0.016 per frame with an
            // interval of 1, that takes about 63 frames.
            if (_updateTimer < _updateInterval)
            {
                return;
            }
            // The timer is not reset here, so once a valid agent exists the check runs on the very
            // next frame.
            if (Network.MyPlayer?.Agent == null || !Network.MyPlayer.Agent.Valid) return;
            _updateTimer = 0f;
            // When areas overlap, the one earlier in AmbianceAreas wins.
            var area = AmbianceAreas.FirstOrDefault(a =>a.Polygon.IsPointInPolygon(Network.MyPlayer.Agent.Position.Translation));
            // Leaving every area does not clear LastArea, so walking back into the same area does
            // not restart its sound.
            if (area != null && area != LastArea)
            {
                Game.Message("Area found! ");
                LastArea = area;
                // The first metadata value whose key contains "amb" names the SoundRuleDict entry;
                // a name missing from the dictionary makes the indexer throw.
                var polygonName = area.Metadata.FirstOrDefault(kvp => kvp.Key.Contains(AMBIANCE_PREFIX)).Value;

                _prevAmbiance = _currentAmbiance;
                // The old instance is kept in _prevAmbiance and stopped after a delay of 2, so old
                // and new ambience overlap briefly.
                BattleEvent.TimedEvent(StopAmbiance, 2, true);
                var sound = SoundRules.SoundRuleDict[polygonName].GetSound()[0]; 
                _currentAmbiance = SoundTrigger.PlayAgentSoundEvent(sound, Network.MyPlayer.Agent, false, true);
            }
            else if (_currentAmbiance == null && area == null)
            {
                // The fallback plays only while nothing has been started yet; after that, standing
                // outside every area keeps the last ambience playing.
                var sound = SoundRules.SoundRuleDict["_Ambient1"].GetSound()[0]; 
                _currentAmbiance = SoundTrigger.PlayAgentSoundEvent(sound, Network.MyPlayer.Agent, false, true);
            }
        }

        private void StopAmbiance(float time)
        {
            _prevAmbiance?.stop(STOP_MODE.ALLOWFADEOUT);

            BattleEvent.TimedEvent(StopAmbiance, 1, false);
        }
    }


    /// <summary>
    /// Pairs an area polygon with the metadata of the trail it came from; Update reads both.
    /// </summary>
    public class AmbianceAreaInfo
    {
        public Polygon Polygon { get; set; }
        public Dictionary<string, string> Metadata = new Dictionary<string, string>();

        public AmbianceAreaInfo(Polygon polygon)
        {
            Polygon = polygon;
        }
    }



    #endregion

    #region Helper Classes

    public class SoundSnapshotRaycaster
    {
        /// <summary>
        /// The three loops give 49 × 49 × 49 = 117,649 rays. Each direction has all components
        /// between 0.02 and 0.98, so the rays cover a single octant. Each direction is normalized
        /// and then scaled to length. Every hit with a model path is appended, and repeated paths
        /// are kept.
        /// </summary>
        public static List<string> Raycast(Vector3 origin, float length)
        {
            List<string> entities = new List<string>();    
            for (int i = 1; i < 50; i++)
            {
                for (int j = 1; j < 50; j++)
                {
                    for (int k = 1; k < 50; k++)
                    {
                        var result = default(RaycastHit);
                        if (World.Scene.Raycast(origin, new Vector3(i*0.02f , j*0.02f , k*0.02f).Normalize()*length,0, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), ref result))
                        {
                            if (result.Entity?.GetModelInstanceModel()?.Path != null)
                            {
                                entities.Add(result.Entity?.GetModelInstanceModel().Path);
                            }
                        }
                    }
                }

            }
            return entities;
        }
    }


    #endregion
}
