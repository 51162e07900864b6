/*
 * Shows short-lived on-screen messages for the client and keeps a capped log of them. The
 * constructor creates the temporary-message panel and the log panel and registers both with
 * GuiManager. It also hooks Update onto every battle frame and stores the instance in a static
 * field. The static AddMessage uses that field to log each message, show it and play the
 * system-message sound.
 */
using System.Collections.Generic;

namespace BelroTo.Mod
{
  class GeneralClientMessages
  {
    public const string PanelName = "ClientMessages";
    private const int LogLimit = 1000;
    private static GeneralClientMessages _self;

    public class ClientMessage
    {
      public string    Message { get; set; }
      public GuiColor  Color { get; set; }

      public TemporaryMessage ToTemporaryMessage()
      {
        return new TemporaryMessage
        {
          Message = Message,
          Color = Color,
        };
      }
    }

    private Queue<ClientMessage> _loggedMessages = new Queue<ClientMessage>();
    private readonly TemporaryMessagesPanel _messagesPanel;
    private GeneralClientMessagesLogPanel _panel;

    public void Disable()
    {
      _messagesPanel.Visible = false;
    }

    public void Enable()
    {
      _messagesPanel.Visible = true;
    }

    public GeneralClientMessages()
    {
      _messagesPanel = new TemporaryMessagesPanel(new GuiPoint(3, 15), 15, 10, 2.5f, 100, 1.5f);
      BelroTo.Game.GuiManager.AddControl(PanelName, _messagesPanel);
      // The panel is registered hidden; Enable and Disable switch its visibility afterwards.
      BelroTo.Game.GuiManager.ShowControl(PanelName, false);

      _panel = new GeneralClientMessagesLogPanel();
      BelroTo.Game.GuiManager.AddControl(GeneralClientMessagesLogPanel.Name, _panel);

      BattleEvent.BattleFrameStarted(Update);
      // The most recently constructed instance is the one AddMessage uses.
      _self = this;
    }

    void Update(float time)
    {
      _messagesPanel.Update();
    }

    public static void AddMessage(string message, GuiColor color)
    {
      // Before any instance exists, messages are dropped silently and no sound plays.
      if (_self == null)
      {
        return;
      }

      ClientMessage clientMessage = new ClientMessage() {Message = message, Color = color};

      // Once the log holds 1000 entries, the oldest is removed before each add, so it never grows
      // past LogLimit.
      if (_self._loggedMessages.Count == LogLimit)
      {
        _self._loggedMessages.Dequeue();
      }

      _self._loggedMessages.Enqueue(clientMessage);

      _self._messagesPanel.AddMessage(clientMessage.ToTemporaryMessage());
      SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_system_message"].GetSound());
    }
  }



  class GeneralClientMessagesLogPanel : GuiPanel
  {
    public const string Name = "MessagesLog";
    private GuiScrollablePanel _logPanel;
    private GuiVBoxLayout _contentLayout;

    public GeneralClientMessagesLogPanel()
    {
      BackColor = GuiDefaultStyle.TransparentPanelBackground;
      GuiVBoxLayout layout = new GuiVBoxLayout();
      // The header's close action calls Close, which hides this panel by its registered Name.
      PanelHeader panelHeader = new PanelHeader(Close, 80f, 10f);
      layout.AddChild(panelHeader);
      layout.AddSeparator();

      _logPanel = new GuiScrollablePanel();
      _contentLayout = new GuiVBoxLayout();
      _logPanel.Layout = _contentLayout;

      layout.AddChild(_logPanel);
      this.Layout = layout;
    }

    /// <summary>
    /// Clears the layout first so repeated calls replace the content. Reverse works on the caller's
    /// list in place, so the caller sees its list reordered.
    /// </summary>
    public void SetContent(List<GeneralClientMessages.ClientMessage> messages)
    {
      _contentLayout.Clear();
      messages.Reverse();
      foreach (GeneralClientMessages.ClientMessage clientMessage in messages)
      {
        _contentLayout.AddChild(new GuiLabel
        {
          Text = clientMessage.Message,
          TextColor = clientMessage.Color,
          Size = new GuiSize(fWidth: 60, fHeight: 2),
          TextSize = 1.5f
        });
      }
    }

    public override void Close()
    {
      BelroTo.Game.GuiManager.HideControl(Name);
    }
  }
}
