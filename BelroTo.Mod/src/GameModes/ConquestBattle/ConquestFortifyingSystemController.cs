/*
 * Coordinates fortifying wagons for the conquest mode. Constructing it hooks its `Update` to the
 * battle-frame event, but only on a dedicated server. `SendWagon` reports the send through a game
 * message, and `CanSendWagon` returns true for any team id.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    #region

    using global::BelroTo.Sdk.Internals;

    #endregion

    public class ConquestFortifyingSystemController
    {
        public ConquestFortifyingSystemController()
        {
            // The frame subscription exists only on a dedicated server, so instances created in
            // other processes receive no frame callbacks from this constructor.
            if (Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameStarted(Update, true);
            }
        }

        private void Update(float time)
        {
        }

        public void SendWagon(int teamId, int destinationPoint)
        {
            Game.Message("Wagon sent!");
        }

        public bool CanSendWagon(int teamId)
        {
            return true;
        }

        public void DestroyWagon()
        {
        }

        public void FortifyingStarted()
        {
        }

        public void FortifyingCanceled()
        {
        }

        public void FortifyingDone()
        {
        }

        public void FortifyingStartedClient()
        {
        }

        public void FortifyingCanceledClient()
        {
        }

        public void FortifyingDoneClient()
        {
        }
    }
}
