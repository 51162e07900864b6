/*
 * Queues prop create and remove actions in memory and sends them to the master server as one JSON
 * batch on Commit. Callers record actions first and then commit. The queue is emptied after each
 * send, so every action goes out once.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    class EpicTransactionsController
    {
        /// <summary>
        /// Pending actions, kept in the order they were recorded; they go to the server in that
        /// same order.
        /// </summary>
        private List<TransactionActionContainer> _actions = new List<TransactionActionContainer>();

        public void CreateProp(PropGridCellObject propObject)
        {
            _actions.Add(new TransactionActionContainer
            {
                Type = TransactionActionType.CreateProp,
                Dto = new TransactionPropObjectArgument
                {
                    PropObject = PropObjectMapper.Map(propObject)
                }
            });
        }

        public void RemoveProp(PropGridCellObject propObject)
        {
            _actions.Add(new TransactionActionContainer
            {
                Type = TransactionActionType.RemoveProp,
                Dto = new TransactionIdArgument
                {
                    Id = propObject.Id
                }
            });
        }

        /// <summary>
        /// Both branches post the same payload to the same endpoint; sync only picks PostSync over
        /// Post.
        /// </summary>
        public void Commit(bool sync = false)
        {
            if (sync)
            {
                My.Gamemode.MasterServer.PostSync("/api/GameTransactions/Perform", JsonConvert.SerializeObject(_actions));
            }
            else {
                My.Gamemode.MasterServer.Post("/api/GameTransactions/Perform", JsonConvert.SerializeObject(_actions));
            }

            // Cleared once the post call returns, so the next Commit does not resend these
            // actions; committing with nothing queued still posts an empty array.
            _actions.Clear();
        }
    }
}
