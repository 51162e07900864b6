/*
 * One row of the clan browser list. The constructor lays out three labels at fixed positions for
 * name, member count and region, each with placeholder text. Setup then replaces that text with
 * values from a ClanSummaryDto and adds selection styling and click handling. ClanBrowserView
 * builds and sets up one of these for each item it draws.
 */
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
public class ClanBrowserItemView : Control
{
  public ClanBrowserItemView ()
  {
    this.ControlStyle = null;
    // The columns sit side by side inside this 992.265-wide row: name from x=10 to 325, members
    // from 330 to 467, and server from 507 to 994.
    this.Size = new Size (992.265f, 25f);
    this.ContentMargin = new Padding (0.0f);
    this.Anchor = AnchorStyle.BottomLeft;
    this.ClanName = new Label ();
    this.ClanName.Size = new Size (315f, 23f);
    this.ClanName.Position = new Point (10f, 2f);
    this.ClanName.Anchor = AnchorStyle.TopLeft;
    this.ClanName.Text = "Clan Name Goes Here";
    this.ClanName.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.ClanName.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.ClanName.BackColor = new global::BelroTo.Sdk.Color (0, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    // CropSingle keeps each label to one line, so a long clan name is cropped at the 315-wide
    // column instead of pushing into the members column.
    this.ClanName.TextSizing = TextSizing.CropSingle;
    this.ClanName.TextAlign = Alignment.TopLeft;
    this.Children.Add (this.ClanName);
    this.Members = new Label ();
    this.Members.Size = new Size (137f, 23f);
    this.Members.Position = new Point (330f, 2f);
    this.Members.Anchor = AnchorStyle.TopLeft;
    this.Members.Text = ("999");
    this.Members.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.Members.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.Members.BackColor = new global::BelroTo.Sdk.Color (0, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.Members.TextSizing = TextSizing.CropSingle;
    this.Members.TextAlign = Alignment.TopLeft;
    this.Children.Add (this.Members);
    this.Server = new Label ();
    this.Server.Size = new Size (487f, 23f);
    this.Server.Position = new Point (507f, 2f);
    this.Server.Anchor = AnchorStyle.TopLeft;
    this.Server.Text = "Server Goes Here";
    this.Server.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.Server.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.Server.BackColor = new global::BelroTo.Sdk.Color (0, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.Server.TextSizing = TextSizing.CropSingle;
    this.Server.TextAlign = Alignment.TopLeft;
    this.Children.Add (this.Server);
  }

  public void Setup (ClanSummaryDto data)
  {
    StyleCollection styleCollection = new StyleCollection ();
    styleCollection[StyleState.Enabled] = new Style ()
    {
      BackColor = new System.Nullable<global::BelroTo.Sdk.Color> (global::BelroTo.Sdk.Color.Transparent)
    };
    // The state with raw value 64 gets a gray background at half alpha, and Enabled gets a
    // transparent one. No other state gets an entry here.
    styleCollection[(StyleState) 64] = new Style ()
    {
      BackColor = new global::BelroTo.Sdk.Color?(global::BelroTo.Sdk.Color.Gray.Alpha(0.5f))
    };
    // The same style collection is used for both the control and its container.
    this.Appearance = new Appearance ()
    {
      Control = styleCollection,
      Container = styleCollection
    };
    // Clicking the row sets its Selected flag. Each Setup call subscribes this handler again.
    this.Click += sender => sender.Selected = true;
    // Input on the three labels is suppressed, so clicks are left to the row and its handler
    // above.
    this.ClanName.SuppressedInput = true;
    this.Members.SuppressedInput = true;
    this.Server.SuppressedInput = true;
    this.ClanName.Text = data.Name;
    // A member count of 12 is shown as "12".
    this.Members.Text = data.MemberCount.ToString ();
    // The region column shows a display name that the master server resolves from the preferred
    // data center.
    this.Server.Text = My.MasterServer.GetRegionNameForDisplay (data.PreferredDataCenter);
  }

  private Label ClanName { get; set; }

  private Label Members { get; set; }

  private Label Server { get; set; }
}
}
