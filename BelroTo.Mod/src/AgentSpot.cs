/*
 * A seat on a parent agent that one other agent can occupy, such as a rider or pusher, placed at
 * Offset from the parent or from one of its bones. The constructor registers the spot in
 * LogicCarryAgents, and Remove unregisters it. Mount links both agents' HumanAgentData, records
 * the occupant and turns off the child's movement physics. On the server, Mount also places the
 * child, broadcasts the mount and hooks the parent's death to UnMount. UnMount undoes these steps,
 * and SendToPlayer replays an existing mount to a single client.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class AgentSpot
  {
    public enum Name
    {
      Rider = 0,
      Pusher1 = 1,
      Pusher2 = 2,
      Passenger1 = 3,
      Passenger2 = 4
    }

    public Name             Position;
    public Transform        Offset;
    public Agent            Parent;
    public Agent            Child;
    /// <summary>
    /// A value of -1 means the spot follows the parent's own position rather than a bone.
    /// </summary>
    public int              Bone = -1;

    public AgentSpot(Name position, Agent agent, Transform offset, int bone = -1)
    {
      Offset      = offset;
      Position    = position;
      Parent      = agent;
      Bone        = bone;
      BelroTo.Game.LogicCarryAgents.Add(this);
    }

    internal void Remove()
    {
      BelroTo.Game.LogicCarryAgents.Remove(this);
    }

    internal bool Mount(Agent agent)
    {
      Gui.Message("agent "+agent.Id+" wants to mount agentspot from "+Parent.Id);
      // A spot holds only one child; a second Mount returns false and changes nothing.
      if (Child != null)
        return false;
      Child = agent;
      Parent.Get<HumanAgentData>().OccupiedTransition(Parent, Child);
      Parent.Get<HumanAgentData>().LinkedTo = Child;
      Parent.Get<HumanAgentData>().PassiveControl = true;
      Child.Get<HumanAgentData>().LinkedTo = Parent;
      BelroTo.Game.LogicCarryAgents.Occupants.Add(Child, this);
      agent.MovementPhysics = false;
      // Only the server places the child and broadcasts. Clients learn of the mount from that
      // message, and the spot is sent as its index in the parent's AgentSpots list.
      if (Network.IsServer)
      {
        SetAgentPosition();
        BelroTo.Game.LogicCarryAgents.SendMount.SendToInitializedClientsExcludeServer(
          Child.Id
          , Parent.Id
          , Parent.Get<HumanAgentData>().AgentSpots.IndexOf(this)
          , true
          );
        // The death handler is subscribed only on the server, which matches UnMount unsubscribing
        // only on the server.
        Parent.Get<HumanAgentData>().Died += OnKilled;
      }
      return true;
    }

    internal void UnMount()
    {
      if (Child != null)
      {
        if (Network.IsServer)
        {
          BelroTo.Game.LogicCarryAgents.SendMount.SendToInitializedClientsExcludeServer(
            Child.Id
            , Parent.Id
            , Parent.Get<HumanAgentData>().AgentSpots.IndexOf(this)
            , false
            );
          Parent.Get<HumanAgentData>().Died -= OnKilled;
        }

        Child.Get<HumanAgentData>().LinkedTo = null;
        // The parent's link is cleared only if it still points at this child, so a link to some
        // other agent is left intact.
        if (Parent.Get<HumanAgentData>().LinkedTo == Child)
          Parent.Get<HumanAgentData>().LinkedTo = null;
        Child.MovementPhysics = true;
        BelroTo.Game.LogicCarryAgents.Occupants.Remove(Child);
        Child = null;
        Parent.Get<HumanAgentData>().PassiveControl = false;
      }
    }

    public void SendToPlayer(Player player)
    {
      // Reads Child.Id directly, so it must only be called while the spot is occupied.
      var childId = Child.Id;
      var parentId = Parent.Id;
      Engine.Log(LogType.Normal, "Child id " + childId);
      Engine.Log(LogType.Normal, "ParentId " + parentId);
      BelroTo.Game.LogicCarryAgents.SendMount.SendToClient(player
      , childId
      , parentId
      , Parent.Get<HumanAgentData>().AgentSpots.IndexOf(this)
      , true
      );
    }

    public void SetAgentPosition()
    {
      if (Child.Valid)
        Child.Position = this.GetPosition();
    }

    public Transform GetPosition()
    {
      Transform parent;
      // Without a bone, Offset is applied to the parent's transform. With a bone, the parent's
      // transform keeps its rotation but takes the bone's translation before Offset is applied.
      if (Bone == -1)
      {
        parent = Parent.Position;
        return parent.Parent(Offset);
      }
      parent = Parent.Position;
      parent = parent.ReplaceTranslation(Parent.GetBonePosition(Bone).Translation);
      return parent.Parent(Offset);
    }

    private void OnKilled()
    {
      UnMount();
    }
  }
}
