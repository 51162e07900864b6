/*
 * Builds two kinds of prop-menu entries, each registered through CreateOption with a layout
 * callback that fills the target panel with rows. Dropdown slots show one row per list item with a
 * preview, a select button and an optional Delete button. List slots add a row that shows or
 * closes a companion panel, a row that toggles an asset picker whose picks are appended to the
 * list, and then one row per asset. Click handlers that change selection or contents rebuild the
 * right menu and then call Refresh.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
	partial class PropMenuMainPanel : GuiPanel
	{
		/// <summary>
		/// Every item in data is cast to AbstractAssetEntry to get the asset shown in its preview.
		/// </summary>
		public void AddDropdownMenuSlot<T>(string entryName, Action onShowTabAction, List<T> data, Func<T, bool> onSelect, Func<T, bool> onDelete)
			where T : class
		{
			this.CreateOption(entryName, onShowTabAction,
				(GuiPanel target, int width, int childW, int childH) =>
				{
					int previewRadius = 64;
					foreach (var t in data)
					{
						this.CreateSubpanel(target);

						// The new row is read back as the last element of this panel's Children,
						// so nothing may be created between CreateSubpanel and this lookup.
						GuiSubpanel child = Children[Children.Count - 1] as GuiSubpanel;
						child.Size = child.SetAnchorsFixWidthTop(childW, childH);
						child.AnchorType = ChildAnchor.Columns;

						this.CreateButton(child, "",
							() =>
							{
								if (onSelect != null)
								{
									// Rows are built from an earlier snapshot of data, so a click
									// on an entry that has since been removed does nothing.
									if(!DropdownEntryExists(data, t))
                                    {
										return;
									}

									if(onSelect(t))
									{
										DropdownSelectEntry(data, t);
									}
									else
                                    {
										// A false result from onSelect clears the selection by
										// selecting default(T), which is null.
										DropdownSelectEntry(data, default(T));
									}
								}
								else
                                {
									// Without onSelect a click toggles: a selected entry is
									// deselected, any other entry becomes the selection.
									DropdownSelectEntry(data, DropdownEntryIsSelected(data, t) ? default(T) : t);
								}

								this.CreateRightMenu();
								this.Refresh();
							},
							() => {
								return this.DropdownEntryIsSelected(data, t);
							});
						
						GuiButton button = child.Children[0] as GuiButton;
						button.MakeNoBorder();
						// With width 400 and childH 40, the button is 400 - 80 - 40 = 280 wide.
						button.Width = button.SetAnchorsBetweenLeftTop(width - 2 * childH - 40, 64).Width;
						button.AnchorType = ChildAnchor.RowsReverse;
						// With previewRadius 64, the preview sits 32 right of the row's left edge
						// and 66 above its bottom edge.
						AssetPreviewer previewer = new AssetPreviewer(this.Master.SmallGuiRenderer, child, child.AbsMinX + previewRadius / 2, child.AbsMaxY - 2 - previewRadius, previewRadius, (t as AbstractAssetEntry).Asset);

						if (onDelete != null)
						{
							this.CreateButton(child, "Delete",
								() =>
								{
									// The entry leaves the list only when onDelete agrees, but the
									// menu is rebuilt either way.
									if(onDelete(t))
									{
										DropdownRemoveEntry(data, t);
									}

									this.CreateRightMenu();
									this.Refresh();
								}
							);
						}

						this.CreateSpacing(target);
					}
				});
		}

		/// <summary>
		/// TAssetType needs a parameterless constructor because the picker creates one entry per
		/// picked asset and casts it to IAssetEntry. A maximum of 0 means no limit.
		/// </summary>
		public void AddListMenuSlot<TAssetType>(string entryName, Action onShowTabAction, AbstractGuiPanel panel, List<TAssetType> data, Action onChange, int maximum = 0, bool closeAfterPick = false)
			where TAssetType : class, new()
		{
			this.CreateOption(entryName, onShowTabAction, 
				(GuiPanel target, int width, int childW, int childH) =>
				{
					this.CreateSubpanel(target);
					GuiSubpanel child = Children[Children.Count - 1] as GuiSubpanel;
					child.Size = child.SetAnchorsFixWidthTop(width, childH);
					child.AnchorType = ChildAnchor.Columns;

					this.CreateButton(child, "",
						() =>
						{
							panel.Visible = true;
							this.Refresh();
						},
						() => {
							return !panel.Visible;
						});
					GuiButton button = child.Children[0] as GuiButton;
					button.MakeNoBorder();
					button.Width = button.SetAnchorsBetweenLeftTop(childW).Width;
					button.AnchorType = ChildAnchor.RowsReverse;

					this.CreateButton(child, "Close", () =>
					{
						panel.Visible = false;
						// Closing the panel also clears the list's selection.
						this.DropdownSelectEntry<TAssetType>(data, default(TAssetType));

						this.CreateRightMenu();
						this.Refresh();
					},
					() => {
						return panel.Visible;
					});

					this.CreateSpacing(target);

					this.CreateSubpanel(target);
					child = Children[Children.Count - 1] as GuiSubpanel;
					child.Size = child.SetAnchorsFixWidthTop(width, childH);
					child.AnchorType = ChildAnchor.Columns;

					this.CreateButton(child, "",
						() =>
						{
							// When the picker is already on, this click turns it off, hides the
							// browser and drops its handler.
							if (this.DropdownIsAssetPickerEnabled(data))
							{
								this.AssetBrowser.Visible = false;
								this.AssetBrowser.ClearSelectedAssetHandler();
								this.DropdownToggleAssetPicker(data, false);
								DebugMessage.Add("refresh");
								this.Refresh();
							}
							else
							{
								this.DropdownToggleAssetPicker(data, true);
								this.AssetBrowser.SetFilter((new TAssetType() as IAssetEntry).AssetType);
								this.AssetBrowser.Visible = true;
								// The old handler is cleared before subscribing, so a pick reaches
								// only this slot's handler.
								this.AssetBrowser.ClearSelectedAssetHandler();
								this.AssetBrowser.SelectedAsset += (object sender, Asset asset) => {
									var t = new TAssetType();
									(t as IAssetEntry).Asset = asset;
									data.Add(t);

									// Oldest entries are trimmed from the front: with maximum 3
									// and four entries after the add, RemoveRange(0, 1) keeps the
									// newest three, including t.
									if (maximum > 0 && data.Count > maximum)
									{
										data.RemoveRange(0, data.Count - maximum);
									}

									this.DropdownSelectEntry<TAssetType>(data, t);

									if (onChange != null)
									{
										onChange();
									}

									if (closeAfterPick)
									{
										this.AssetBrowser.Visible = false;
										// Only a closing pick rebuilds the right menu; otherwise
										// the browser stays open for further picks.
										this.CreateRightMenu();
									}
									
									this.Refresh();
								};
								this.Refresh();
							}
						},
						() => {
							return this.DropdownIsAssetPickerEnabled(data);
						});
					button = child.Children[0] as GuiButton;
					button.MakeNoBorder();
					button.Width = button.SetAnchorsBetweenLeftTop(width - 2 * childH - 40, 64).Width;
					button.AnchorType = ChildAnchor.RowsReverse;

					this.CreateSpacing(target);

					int previewRadius = 64;
					foreach (var asset in data)
					{
						this.CreateSubpanel(target);

						child = Children[Children.Count - 1] as GuiSubpanel;
						child.Size = child.SetAnchorsFixWidthTop(childW, childH);
						child.AnchorType = ChildAnchor.Columns;

						this.CreateButton(child, "",
							() =>
							{
							this.DropdownSelectEntry<TAssetType>(data, asset);
								if (onChange != null)
								{
									onChange();
								}

								this.CreateRightMenu();
								this.Refresh();
							},
							() => {
								return this.DropdownEntryIsSelected<TAssetType>(data, asset);
							});
						button = child.Children[0] as GuiButton;
						button.MakeNoBorder();
						// Unlike the dropdown rows, this width is derived from childW rather than
						// width.
						button.Width = button.SetAnchorsBetweenLeftTop(childW - 2 * childH - 40, 64).Width;
						button.AnchorType = ChildAnchor.RowsReverse;
						AssetPreviewer previewer = new AssetPreviewer(this.Master.SmallGuiRenderer, child, child.AbsMinX + previewRadius / 2, child.AbsMaxY - 2 - previewRadius, previewRadius, (asset as IAssetEntry).Asset);

						this.CreateButton(child, "Delete",
							() =>
							{
								// Deletion here is unconditional and always reports the change
								// through onChange.
								this.DropdownRemoveEntry<TAssetType>(data, asset);

								if (onChange != null)
								{
									onChange();
								}

								this.CreateRightMenu();
								this.Refresh();
							}
						);

						this.CreateSpacing(target);
					}
				});
		}
	}
}
