/*
 * Keeps a shared list of scaffold entities and handles a player's build request by looking up the
 * named prop's blueprint in the Epic server's blueprint table before reporting the outcome.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server
{
    internal class EpicConstruction
    {
        /// <summary>
        /// Readonly fixes only the reference; any code holding it can still add or remove scaffold
        /// entities.
        /// </summary>
        public readonly List<Entity> Scaffolds = new List<Entity>();

        public void StartConstruction(EpicPlayer epicPlayer, string propName, Transform pos)
        {
            // Throws KeyNotFoundException for an unknown blueprint name; otherwise only logs that
            // the player cannot build.
            var blueprint = BelroTo.EpicMode.Server.Blueprints[propName];
            Profile.Message(epicPlayer.Name + " can't build " + propName);
        }

        public void RemoveConstructionByUser(EpicPlayer epicPlayer, int propId)
        {
            throw new Exception("not implemented");
        }

        private void RemoveProp(Prop prop, bool arg2)
        {
            throw new Exception("not implemented");
        }
    }
}
