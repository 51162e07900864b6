/*
 * Shows one chat message as a name label followed by the message text, wrapped into as many line
 * labels as the panel's line width needs. Draw runs once, from the constructor, and builds and
 * positions the lines. OnUpdate fades the name, the lines and the background each update from the
 * alpha of the message's Color.
 */
#nullable enable
using System;
using System.Collections.Generic;
using BelroTo.Mod;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Hud;

class ChatPanelMessage : Control
{
    private readonly ChatMessage _message;
    private readonly Label _name;
    private readonly List<Label> _messages;

    public ChatPanelMessage(ChatMessage message)
    {
        _message = message;
        // The ": " separator goes in front of the text only when there is a name, so it is
        // measured and wrapped together with the text.
        _message.Message = (string.IsNullOrEmpty(message.Name) ? "" : ": ") + _message.Message;
        _name = new Label
        {
            Text = message.Name,
            ForeColor = Colors.Friendly, 
            Font = Appearances.SongStd.Regular(ChatPanel.FONT_SIZE),
            TextSizing = TextSizing.None,
            TextAlign = Alignment.CenterLeft,
        };

        _messages = new List<Label>();
      
        // _messages is still empty here, so the height is 0 until Draw sets the real size.
        this.Size = new Size(ChatPanel.LINE_WIDTH, ChatPanel.LINE_HEIGHT * _messages.Count);
        this.BackColor = Color.Black.Alpha((byte)75);
        this.Children.Add(_name);
        Draw();
    }

    protected override void OnCreate()
    {
        base.OnCreate();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // Alpha 0 hides every label; otherwise the lines are white at the same opacity and the
        // background at 0.3 of it, e.g. alpha 255 gives 0.3 and 128 about 0.15.
        byte alpha = _message.Color.A;
        _name.Visible = alpha > 0;
        _name.ForeColor = _message.Color;
        foreach (var line in _messages)
        {
            line.Visible = alpha > 0;
            line.ForeColor = Color.White.Alpha((alpha / 255f));
        }

        BackColor = Color.Black.Alpha(0.3f * (alpha / 255f));
    }

    private void Draw()
    {
        // The name column is the name's measured width, capped at 150 units.
        var nameWidth = Math.Min(150, _name.Font.MeasureText(_name.Text));
        foreach (var line in _messages)
        {
            this.Children.Remove(line);
        }
        _messages.Clear();
        var messageWidth = _name.Font.MeasureText(_message.Message);
        var maxWidth = Size.Width - nameWidth;
        // Text that fits beside the name stays one line. Otherwise SplitLines is told a line is
        // full once its measured width reaches maxWidth for the first line, which shares its row
        // with the name, or the whole LINE_WIDTH for later ones.
        if (messageWidth < maxWidth)
        {
            this.CreateLine(maxWidth,_message.Message);            
        }
        else
        {
            var lines = _message.Message.SplitLines((lineIndex, lineContent) =>
            {
                var width = _name.Font.MeasureText(lineContent);
                if (lineIndex == 0)
                {
                    return width >= (maxWidth);
                }

                return width >= ChatPanel.LINE_WIDTH;
            });

            for (int i = 0; i < lines.Count; i++)
            {
                CreateLine((i==0) ? (maxWidth) : ChatPanel.LINE_WIDTH, lines[i]);
            }            
        }

        this.Size = new Size(ChatPanel.LINE_WIDTH, ChatPanel.LINE_HEIGHT * _messages.Count + ChatPanel.LINE_MARGIN_BOTTOM);
        _name.Size = new Size(nameWidth, ChatPanel.LINE_HEIGHT);
        // The name and first line share the row at Y = (count - 1) × LINE_HEIGHT, and each later
        // line sits one LINE_HEIGHT less: with three lines the first is at 2 × LINE_HEIGHT and the
        // third at 0.
        _name.Position = new Point(0, (_messages.Count - 1) * (ChatPanel.LINE_HEIGHT));
        _name.ForeColor = _message.Color;
        for (var i = 0; i < _messages.Count; i++)
        {
            _messages[i].Position = new Point((i == 0) ? nameWidth : 0, (_messages.Count - i - 1) * (ChatPanel.LINE_HEIGHT));
        }
    }

    private void CreateLine(float width, string text)
    {
        var line = new Label
        {
            ForeColor = Colors.White,
            Font = Appearances.SongStd.Regular(ChatPanel.FONT_SIZE),
            TextAlign = Alignment.CenterLeft,
            TextSizing = TextSizing.None,
            Size = new Size(width, ChatPanel.LINE_HEIGHT),
            Text = text
        };
        _messages.Add(line);
        this.Children.Add(line);
    }
}
