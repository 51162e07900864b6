/*
 * Base for bot states in the hierarchical state machine: it gets the owning Bot, a Bot subtype or
 * its Agent from the machine, and projects positions onto terrain or props.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
  internal class BotState : HSMState
  {
    public Bot GetBot (HSM hsm) => hsm.GetOwner<Bot> ();

    public BOT GetBot<BOT> (HSM hsm) where BOT : Bot => hsm.GetOwner<BOT> ();

    public Agent GetAgent (HSM hsm) => hsm.GetOwner<Bot> ().Agent;

    protected Vector3 GetPositionOnGround (Vector3 position)
    {
      PhysicsFilter queryFilter = PhysicsHelper.GetQueryFilter (PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Prop, PhysicsQueryFlags.None, 0U, PhysicsFilterType.Any);
      // The ground query starts one unit above the given point, so (0, 5, 0) is passed on as (0,
      // 6, 0).
      return GeomHelper.ToGround (position + Vector3.Up * 1f, queryFilter);
    }
  }
}
