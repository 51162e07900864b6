/*
 * Shows recent messages on a fixed column of labels, one label per row up to the maximum, stacked
 * by a vertical layout. Messages are kept oldest first, and each one's LineIndex equals the rows
 * used by the messages before it, so that index is also its label. AddMessage evicts the oldest
 * entries until the new one fits and stamps its expiry, and Update drops the expired entries at
 * the front. Both go through RemoveLines, which shifts and redraws what is left.
 */
namespace BelroTo.Mod
{
    using System.Collections.Generic;
    using System.Linq;
    using Sdk.Internals;

    internal class TemporaryMessagesPanel :
        GuiPanel
    {
        private readonly int _maxMessages;

        private readonly double _maxMessageDelay;

        private readonly float _textSize;
        private readonly float _labelWidth;
        private readonly float _labelHeight;
        private readonly float _spacing;

        private readonly List<GuiLabel> _labels = new List<GuiLabel>();
        private readonly List<TemporaryMessage> _messages = new List<TemporaryMessage>();

        public TemporaryMessagesPanel(GuiPoint position, int maxMessages = 8, double maxDelay = 10, float textSize = 5.5f, float labelWidth = 100f, float labelHeight = 1.5f, float spacing = 0f)
        {
            _maxMessages = maxMessages;
            _maxMessageDelay = maxDelay;
            _textSize = textSize;
            _labelWidth = labelWidth;
            _labelHeight = labelHeight;
            _spacing = spacing;

            CreateLabels();

            var layout = new GuiVBoxLayout();
            foreach (var label in _labels)
            {
                layout.AddChild(label);
            }
            layout.Spacing = _spacing;

            Layout = layout;
            Position = position;
            HorizontalAlignment = GuiHorizontalAlignment.Disabled;
            VerticalAlignment = GuiVerticalAlignment.Disabled;
        }

        // Should be run before showing the errors
        public void Update()
        {
            // TakeWhile counts only the expired run at the front; since expiry is add time plus
            // one fixed delay, entries expire in the order they were added. A count of 0 still
            // clears and redraws every label.
            var linesToRemove = _messages
                .TakeWhile(t => t.TimeToRemove < World.Time)
                .Count();
            
            RemoveLines(linesToRemove);
        }

        public void AddMessage(TemporaryMessage message)
        {
            message.LinesUsed = CalculateLinesUsed(message.Message);

            // Removes the oldest message one at a time until the total fits. With 40 rows full,
            // adding a one-row message evicts exactly one; an empty list stops the loop even if
            // the new message alone is too large.
            while (_messages.Sum(temporaryMessage => temporaryMessage.LinesUsed) + message.LinesUsed > _maxMessages &&
                   _messages.Count > 0)
            {
                RemoveLines(1);
            }

            // The new message starts right after the rows already in use, so with three one-row
            // messages it takes label 3.
            message.LineIndex = _messages.Sum(temporaryMessage => temporaryMessage.LinesUsed);
            message.TimeToRemove = World.Time + _maxMessageDelay;
            _messages.Add(message);

            message.UpdateLabel(_labels[message.LineIndex]);
        }

        private void CreateLabels()
        {
            // The label count is fixed here at the row maximum, and AddMessage keeps indexes below
            // it.
            for (var i = 0; i < _maxMessages; i++)
            {
                _labels.Add(CreateLabel());
            }
        }

        private void RemoveLines(int count)
        {
            // count must not exceed the number of messages. Removing the first of three messages
            // at rows 0, 1 and 2 sums one row, so the rest move to rows 0 and 1.
            var indexMove = 0;
            for (var i = 0; i < count; i++)
            {
                var messageToRemove = _messages[i];
                indexMove += messageToRemove.LinesUsed;
            }

            _messages.RemoveRange(0, count);

            // All labels are blanked before the remaining messages are redrawn, so rows freed at
            // the bottom show nothing.
            foreach (var label in _labels)
            {
                label.Text = "";
            }
            foreach (var messageType in _messages)
            {
                messageType.LineIndex -= indexMove;
                messageType.UpdateLabel(_labels[messageType.LineIndex]);
            }
        }

        private GuiLabel CreateLabel()
        {
            return new GuiLabel
            {
                TextSize = _textSize,
                Size = new GuiSize(_labelWidth, _labelHeight),
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                TextHorizontalAlignment = TextHorizontalAlignment.Left
            };
        }

        private int CalculateLinesUsed(string message)
        {
            // Every message counts as one row whatever its length, so row usage equals the message
            // count.
            return 1;
        }
    }
}
