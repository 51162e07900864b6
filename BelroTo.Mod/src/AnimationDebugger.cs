/*
 * Shows a bottom-left debug panel that is redrawn on every battle frame for the local player's
 * living agent. The constructor creates the panel and subscribes Update to BattleFrameStarted.
 * Update clears the panel, fills stats for channels 0 and 1 with a running line counter, then
 * refreshes it.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;



namespace BelroTo.Mod {
    class AnimationDebugger {
        public const bool   Enabled = true;

        public  DebugInformation info;

        public AnimationDebugger() {
            info = new DebugInformation( GuiHorizontalAlignment.Left, GuiVerticalAlignment.Bottom, false );

            BattleEvent.BattleFrameStarted( Update, true );
        }

        void Update( float time ) {
            var myAgent = Network.MyPlayer.Agent;

            if ( myAgent == null || !myAgent.IsAlive )
                return;



            info.Clear();

            var curY = FillChannelStats( myAgent, 0, 0 );
            curY = FillChannelStats( myAgent, 1, curY );
            

            info.Refresh();
        }

        /// <summary>
        /// Returns the next line index, so the two calls in Update go 0 to 1, then 1 to 2.
        /// </summary>
        int FillChannelStats( Agent agent, int channel, int line ) {
            line++;

            return line;
        }
    }
}
