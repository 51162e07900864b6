/*
 * Sends a float quantized to a step within a min–max range, using the message's range-float
 * methods with the same three parameters on both sides.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class FloatNetworkElement : AbstractNetworkElement<float>
    {
        private readonly float _step;
        private readonly float _min;
        private readonly float _max;

        /// <summary>
        /// By default the full float range and a 0.00001 step are used; callers can narrow them,
        /// and the receiving element must use the same min, max and step to decode.
        /// </summary>
        public FloatNetworkElement(AbstractNetmsgAction action, float min = float.MinValue, float max = float.MaxValue, float step = 0.00001f)
            : base(action)
        {
            _min = min;
            _max = max;
            _step = step;
        }
        public override void MessageGet(Message message, Player sender)
        {
            Value = message.TakeFloatInRange(_min, _max, _step);
        }

        public override void MessagePut(Message message, float value)
        {
            message.PutFloatInRange(value, _min, _max, _step);
        }
    }
}
