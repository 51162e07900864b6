/*
 * Base for capturable points that holds an id, owning team and enabled flag, and leaves updating,
 * interaction cancelling and sending state to a player to subclasses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;


namespace BelroTo.Mod
{
    // Abstract nodes for control points (dots)
    internal abstract class AbstractNewCapturablePoint
    {
        public int Id;
        public Team TeamHolder;
        public bool Enabled = true;

        public abstract void CancelInteraction();

        public abstract void Update(float time);

        public event PlayerDataEventHandler PointCaptured;
        
        public virtual void Remove()
        {
            BelroTo.Game.NewCapturablePointsManager.Points.Remove(this);
            // Only the server cancels interaction and tells initialized clients, other than
            // itself, to remove the point with this Id.
            if (Network.IsServer)
            {
                CancelInteraction();
                CapturablePointsNetworkMessages.RemovePoint.SendToInitializedClientsExcludeServer(Id);
            }
        }

        public abstract void SendToPlayer(Player player);
    }
}
