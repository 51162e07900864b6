/*
 * Asset entry that refers to an agent action by Guid, with the channel, speed, weight, start and
 * horse flags used to play it. Name, Animation and the Asset setter all resolve or store the
 * action through Assets, and Newtonsoft.Json skips them, so only the Guid and the plain fields are
 * saved.
 */
using System;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class MovieActorAnimation : IAssetEntry
    {
        public Guid ActionGuid;
        public int Channel;
        public bool HorseRiderAnimation;
        public bool HorseAnimation;
        public float AnimationSpeed = 1f;
        public float AnimationWeight = 1f;
        public float AnimationStart = 1f;

        public MovieActorAnimation()
        {
            
        }

        /// <summary>
        /// Resolves the path once here; after that only the Guid is kept and each lookup goes
        /// through Assets again.
        /// </summary>
        public MovieActorAnimation(string path, int channel = 0)
        {
            ActionGuid = Assets.Get<AgentAction>(path).Guid;
            Channel = channel;
        }
        [JsonIgnore]
        public string Name { get { return Helper.CleanPath(Assets.Get<AgentAction>(ActionGuid)); } }
        [JsonIgnore]
        public Type AssetType { get { return typeof(AgentAction); } }
        [JsonIgnore]
        public Asset Asset
        {
            set { ActionGuid = (value as AgentAction).Guid; }
        }

        [JsonIgnore]
        public AgentAction Animation
        {
            get { return Assets.Get<AgentAction>(ActionGuid); }
        }

        public IAssetEntry Clone()
        {
            // A shallow copy is enough because every field is a value type.
            return MemberwiseClone() as MovieActorAnimation;
        }
    }
}
