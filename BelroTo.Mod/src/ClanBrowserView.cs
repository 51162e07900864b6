/*
 * Clan browser panel with a list box of clans drawn as ClanBrowserItemView rows, column header
 * labels below the list, and a read-only region combo box. Callers push data in through
 * SetRegions, SetRegion and SetListItems. They subscribe to region and selection changes through
 * SetRegionSelected and SetSelectionChanged. Apart from the list items and the combo box contents,
 * the view keeps no clan state of its own.
 */
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
public class ClanBrowserView : Control
{
  public ClanBrowserView ()
  {
    this.ControlStyle = null;
    // Vertical layout inside the 576-high panel: the list runs from y=38 to 506, the header labels
    // start at 511, and the region combo box runs from 539 to 566.
    this.Size = new Size (1024.111f, 576f);
    this.ContentMargin = new Padding (0.0f);
    this.Anchor = AnchorStyle.BottomLeftRight;
    this.ClanNameLabel = new Label ();
    this.ClanNameLabel.Size = new Size (108f, 23f);
    this.ClanNameLabel.Position = new Point (25f, 511f);
    this.ClanNameLabel.Anchor = AnchorStyle.TopLeft;
    this.ClanNameLabel.Text = "NAME ˅";
    this.ClanNameLabel.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.ClanNameLabel.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.ClanNameLabel.BackColor = new global::BelroTo.Sdk.Color (0, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.ClanNameLabel.TextSizing = TextSizing.CropSingle;
    this.ClanNameLabel.TextAlign = Alignment.TopLeft;
    this.Children.Add (this.ClanNameLabel);
    this.MembersLabel = new Label ();
    this.MembersLabel.Size = new Size (108f, 23f);
    this.MembersLabel.Position = new Point (345f, 511f);
    this.MembersLabel.Anchor = AnchorStyle.TopLeft;
    this.MembersLabel.Text = "MEMBERS ˅";
    this.MembersLabel.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.MembersLabel.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.MembersLabel.BackColor = new global::BelroTo.Sdk.Color (0, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.MembersLabel.TextSizing = TextSizing.CropSingle;
    this.MembersLabel.TextAlign = Alignment.TopLeft;
    this.Children.Add (this.MembersLabel);
    this.ServerLabel = new Label ();
    this.ServerLabel.Size = new Size (216f, 23f);
    this.ServerLabel.Position = new Point (522f, 511f);
    this.ServerLabel.Anchor = AnchorStyle.TopLeft;
    this.ServerLabel.Text = "PREFERRED SERVER ˅";
    this.ServerLabel.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.ServerLabel.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.ServerLabel.BackColor = new global::BelroTo.Sdk.Color (0, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.ServerLabel.TextSizing = TextSizing.CropSingle;
    this.ServerLabel.TextAlign = Alignment.TopLeft;
    this.Children.Add (this.ServerLabel);
    this.ClanList = new ListBox (global::BelroTo.Mod.Gui1.Appearances.ListBox);
    // 1004.111 is the panel width of 1024.111 minus a margin of 10 on each side, which matches the
    // list's x position of 10.
    this.ClanList.Size = new Size (1004.111f, 468f);
    this.ClanList.Position = new Point (10f, 38f);
    this.ClanList.Anchor = AnchorStyle.LeftRightTop;
    this.ClanList.Text = "";
    this.ClanList.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (12f);
    this.ClanList.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.ClanList.BackColor = new global::BelroTo.Sdk.Color (0, 0, 0, 0);
    this.ClanList.SelectionMode = SelectionMode.One;
    this.Children.Add (this.ClanList);
    // The combo box sits at x=522, lined up under the PREFERRED SERVER header label.
    this.Region = new ComboBox (global::BelroTo.Mod.Gui1.Appearances.ComboBox);
    this.Region.Size = new Size (204f, 27f);
    this.Region.Position = new Point (522f, 539f);
    this.Region.Anchor = AnchorStyle.TopLeft;
    this.Region.Text = "";
    this.Region.Font = global::BelroTo.Mod.Gui1.Appearances.SongStd.Regular (20f);
    this.Region.ForeColor = new global::BelroTo.Sdk.Color (byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
    this.Region.BackColor = new global::BelroTo.Sdk.Color (0, 0, 0, 0);
    this.Region.ReadOnly = true;
    this.Region.DropDownHeight = 160f;
    this.Children.Add (this.Region);
  }

  public void FixComboBoxDepths ()
  {
    // Sets the combo box's drop-down list child depth to 3. The constructor does not do this, so
    // it only takes effect when a caller invokes this method.
    this.Region.ListBoxChildDepth = 3;
  }

  public void CloseDropDowns ()
  {
    this.Region.DroppedDown = false;
  }

  public void SetRegionSelected (ControlEventHandler handler)
  {
    // The handler is attached to TextChanged, so it sees every change to Region.Text, which is the
    // value GetRegion returns. Each call adds one more handler, and none are ever removed.
    this.Region.TextChanged += handler;
  }

  public void SetRegion (string region)
  {
    // Selects an item by value, so the string should be one of those passed to SetRegions.
    this.Region.SelectedItem = region;
  }

  public string GetRegion () => this.Region.Text;

  public void SetRegions (List<string> regions)
  {
    this.Region.Items = regions;
  }

  public void SetListItems (IEnumerable<ClanSummaryDto> data)
  {
    // The list is switched to custom drawing so that each item is rendered by ListDrawItem instead
    // of as plain text.
    this.ClanList.DrawMode = DrawMode.Custom;
    // Removing the handler before adding it keeps exactly one ListDrawItem subscription, however
    // many times the list is refilled.
    this.ClanList.DrawItem -= new DrawItemEventHandler<object> (this.ListDrawItem);
    this.ClanList.DrawItem += new DrawItemEventHandler<object> (this.ListDrawItem);
    // ToList enumerates the sequence once into a new collection, so later changes to the source
    // sequence do not reach the list. An empty sequence produces an empty list.
    this.ClanList.Items = new System.Collections.ObjectModel.ObservableCollection<object> (System.Linq.Enumerable.ToList<object> (data));
  }

  public void SelectIndex (int index)
  {
    // An index of -1 means no selection and is ignored. Any other index is passed straight to
    // SetSelected.
    if (index == -1)
      return;
    this.ClanList.SetSelected (index, true);
  }

  /// <summary>
  /// Called for each item the list draws. It builds a new row view on every call and does not reuse
  /// an earlier one.
  /// </summary>
  protected virtual void ListDrawItem (
    Control sender,
    DrawItemEventArgs<object> e)
  {
    // The cast relies on SetListItems being the only place that fills the list, and it only adds
    // ClanSummaryDto values.
    ClanSummaryDto data = (ClanSummaryDto) e.Item;
    ClanBrowserItemView clanBrowserItemView = new ClanBrowserItemView ();
    clanBrowserItemView.Setup (data);
    // Assigning e.Control hands the freshly set-up row to the list box for display.
    e.Control = clanBrowserItemView;
  }

  public void SetSelectionChanged (ControlEventHandler callback)
  {
    // Each call adds another SelectionChanged handler, and none are ever removed.
    this.ClanList.SelectionChanged += callback;
  }

  private Label ClanNameLabel { get; set; }

  private Label MembersLabel { get; set; }

  private Label ServerLabel { get; set; }

  private ListBox ClanList { get; set; }

  private ComboBox Region { get; set; }
}
}
