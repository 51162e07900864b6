/*
 * Base for tutorial lessons: each is listed by Name and Summary, started, ticked by Update,
 * stopped by Abort or End, and reports its own completion through Ended, which subclasses raise
 * via RaiseEnded.
 */
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal abstract class LessonBase
    {
        protected TutorialClient _client;

        public LessonBase(TutorialClient client)
        {
            _client = client;
        }

        public event EventHandler<LessonBase> Ended;
        public override string ToString()
        {
            return Name;
        }

        public abstract string Name { get; }
        public abstract string Summary { get; }

        public virtual void Start()
        {
            // Respawns the local player; the shown lessons call this before their own setup.
            _client.GameMode.LogicRespawnSteady.RespawnPlayer(Network.MyPlayer, -1, null, -1);
        }
        public abstract void Update(float time);
        public abstract void Abort();
        public abstract void End();

        protected TutorialClient Client { get { return _client; } }

        protected void RaiseEnded()
        {
            Ended?.Invoke(this, this);
        }
    }
}
