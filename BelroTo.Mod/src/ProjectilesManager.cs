/*
 * Keeps spawned projectile entities in a first-in, first-out queue capped at
 * ManualConfig.MyConfig.ArrowsNumber, and removes every one of them when the battle ends.
 */
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ProjectilesManager
    {
        private Queue<Entity> _projectileEntities = new Queue<Entity>();

        public ProjectilesManager()
        {
            BattleEvent.BattleEnded(RemoveAllProjectiles);
        }

        public void RemoveAllProjectiles()
        {
            foreach (var arrowEntity in _projectileEntities)
            {
                SuperKludge.RemoveEntity(arrowEntity);
            }

            _projectileEntities.Clear();
        }

        public void AddProjectile(Entity arrow)
        {
            var numToKeep = ManualConfig.MyConfig.ArrowsNumber;
            // The cap is read from config on each add and is never treated as below 1. With a cap
            // of 3, adding a fourth projectile removes the oldest; lowering the cap trims several
            // at once on the next add.
            while (_projectileEntities.Count >= System.Math.Max(numToKeep, 1))
            {
                SuperKludge.RemoveEntity(_projectileEntities.Dequeue());
            }

            _projectileEntities.Enqueue(arrow);
        }
    }
}
