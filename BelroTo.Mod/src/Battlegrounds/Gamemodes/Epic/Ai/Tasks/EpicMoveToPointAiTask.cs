/*
 * Bot task that brings a bot to a destination point, which is sent over the network as a vector.
 * On the server, each update moves the bot's position straight toward the point by the elapsed
 * time multiplied by MovementSpeed, and snaps it onto the point when the step would reach it. On
 * the client, the engine agent runs, walks or stops depending on its distance to the point.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Internals.Network;

    internal class EpicMoveToPointAiTask : AbstractEpicAiTask
    {
        public const float MovementSpeed = 3;

        public const float DistanceToSlowDown = 5;

        public const float DistanceToStop = 3;

        private VectorNetworkElement _networkElement = new VectorNetworkElement();

        protected override AiTaskProcessingType ProcessingType => AiTaskProcessingType.Continuous;

        public override EpicAiTaskType Type => EpicAiTaskType.MoveToPoint;

        public Vector3 Destination { get; set; }

        public override void NetmsgPut(Message message)
        {
            this._networkElement.MessagePut(message, this.Destination);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            this._networkElement.MessageGet(message, sender);
            this.Destination = this._networkElement.Value;
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            // The current time is stored back right away, so the next update measures only the
            // time that passes after this one.
            var ticksSinceLastUpdate = Sdk.Internals.World.Time - bot.LastAiUpdated;
            bot.LastAiUpdated = (float)Sdk.Internals.World.Time;

            float movementDistance = (float)ticksSinceLastUpdate * MovementSpeed;

            var distance = GeomHelper.GetDistance(bot.PositionOrigin, this.Destination);
            // If this step would reach or pass the destination, the bot is placed exactly on it
            // instead of overshooting.
            if (distance <= movementDistance)
            {
                bot.Position = new Transform(bot.Position.Rotation, this.Destination);
                return;
            }

            // Linear interpolation by the fraction of the remaining distance covered, keeping the
            // rotation: for example, 2 units of movement with 8 units left gives portion 0.25,
            // which moves the bot a quarter of the way.
            var portion = movementDistance / distance;
            bot.Position = new Transform(bot.Position.Rotation, (bot.PositionOrigin * (1 - portion)) + (this.Destination * portion));
        }

        public override void UpdateClient(EpicCharacter bot)
        {
            // Beyond 5 units the bot runs toward the destination, above 3 and up to 5 units it
            // walks, and at 3 units or less it stops.
            var distance = GeomHelper.GetDistance(bot.PositionOrigin, this.Destination, true);
            if (distance > DistanceToSlowDown)
            {
                bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position, this.Destination);
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward;
                return;
            }
            else if (distance > DistanceToStop)
            {
                bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position, this.Destination);
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward | AgentControlFlags.Walk;
                return;
            }

            bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
        }

        public override void CancelTaskOnClient(EpicCharacter bot)
        {
        }

        public override void InterruptTask(EpicCharacter bot)
        {
        }

        public override string ToString() => "Moving";
    }
}
