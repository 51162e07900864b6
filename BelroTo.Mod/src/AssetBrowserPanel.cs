/*
 * Shows the asset manager's contents as a clickable tree of buttons inside a scrollable panel,
 * filtered to Blueprint assets at construction. Each Refresh clears the layout and rebuilds the
 * whole tree recursively from the root. A folder shows its children when it is in the expanded
 * list or while a search string is active. Clicking an asset raises the one-shot SelectedAsset
 * callback and then drops all its subscribers. Clicking a folder toggles its expanded state and
 * rebuilds the tree. Hovering over an asset exposes its Blueprint through HoverBlueprint.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    class AssetBrowserPanel : GuiScrollablePanel
    {
        public event EventHandler Click;

        public event EventHandler DoubleClick;

        /// <summary>
        /// A plain delegate field rather than an event, so ClearSelectedAssetHandler can strip it.
        /// Handlers fire for one asset click only, then are removed.
        /// </summary>
        public EventHandler<Asset> SelectedAsset;

        private AssetManager _assets;
        private AssetManagerAsset _selected;
        /// <summary>
        /// Folders the user has expanded. Membership decides whether a folder's children are built
        /// on Refresh.
        /// </summary>
        private List<AssetManagerFolder> _extended = new List<AssetManagerFolder>();
        private string _searchString;
        private Blueprint _hoverBlueprint;

        public Blueprint HoverBlueprint { get { return _hoverBlueprint; } }

        /// <summary>
        /// The panel starts with only Blueprint assets visible and an empty tree. Content appears
        /// only after Refresh or Search is called.
        /// </summary>
        public AssetBrowserPanel() : base()
        {
            _assets = new AssetManager();
            this.SetFilter(typeof(Blueprint));

            GuiVBoxLayout layout = new GuiVBoxLayout();
            layout.HorizontalAlignment = GuiHorizontalAlignment.Disabled;
            layout.VerticalAlignment = GuiVerticalAlignment.Top;

            this.Layout = layout;
        }

        public void SetFilter(Type type)
        {
            // Clears any earlier filter first, so only the given type stays active.
            _assets.ResetFilter();
            _assets.SetFilter(type, true);
        }

        /// <summary>
        /// Returns White for any node that isn't a folder or one of the five listed asset types,
        /// and for any colorType other than "back", "hover" or "selected". All five asset types
        /// currently share the same three colors.
        /// </summary>
        private GuiColor GetButtonColor(AssetManagerNode asset, string colorType)
        {
            if (asset is AssetManagerFolder)
            {
                if (colorType == "back") return GuiColor.Gray;
                if (colorType == "hover") return GuiColor.Red;
                if (colorType == "selected") return GuiColor.LightGray;
            }
            if (asset is AssetManagerAsset)
            {
                var managerAsset = asset as AssetManagerAsset;

                if (managerAsset.Type == typeof(Blueprint))
                {
                    if (colorType == "back") return GuiColor.LightCyan;
                    if (colorType == "hover") return GuiColor.Orange;
                    if (colorType == "selected") return GuiColor.LightBlue;
                }
                if (managerAsset.Type == typeof(Mesh))
                {
                    if (colorType == "back") return GuiColor.LightCyan;
                    if (colorType == "hover") return GuiColor.Orange;
                    if (colorType == "selected") return GuiColor.LightBlue;
                }
                if (managerAsset.Type == typeof(Material))
                {
                    if (colorType == "back") return GuiColor.LightCyan;
                    if (colorType == "hover") return GuiColor.Orange;
                    if (colorType == "selected") return GuiColor.LightBlue;
                }
                if (managerAsset.Type == typeof(Model))
                {
                    if (colorType == "back") return GuiColor.LightCyan;
                    if (colorType == "hover") return GuiColor.Orange;
                    if (colorType == "selected") return GuiColor.LightBlue;
                }
                if (managerAsset.Type == typeof(Decal))
                {
                    if (colorType == "back") return GuiColor.LightCyan;
                    if (colorType == "hover") return GuiColor.Orange;
                    if (colorType == "selected") return GuiColor.LightBlue;
                }
            }

            return GuiColor.White;
        }

        private void ClickButton(AssetManagerNode asset)
        {
            // The sender is the node's path string, not the panel, for both folders and assets.
            Click?.Invoke(asset.Path, EventArgs.Empty);
            if (asset is AssetManagerAsset)
            {
                // _selected is recorded but the tree is not rebuilt here, so the highlight shows
                // only after the next Refresh.
                _selected = asset as AssetManagerAsset;
                SelectedAsset?.Invoke(this, _selected.Object);
                // Handlers are removed right after firing, so a caller must subscribe again before
                // each pick.
                ClearSelectedAssetHandler();
            }
            else if (asset is AssetManagerFolder)
            {
                // Toggles the folder: clicked once it expands, clicked again it collapses.
                if (_extended.Contains(asset))
                    _extended.Remove(asset as AssetManagerFolder);
                else
                    _extended.Add(asset as AssetManagerFolder);

                Refresh();
            }
        }

        private void HoverButton(AssetManagerNode asset) {
            if(asset is AssetManagerAsset) {
                // A non-Blueprint asset sets this to null through the as-cast.
                _hoverBlueprint = ((AssetManagerAsset)asset).Object as Blueprint;
            }
        }

        private void HoverButtonExit(AssetManagerNode asset) {
            // Clears only if the stored Blueprint still belongs to this button. If another
            // button's enter has already replaced it, that newer hover is kept.
            if(asset is AssetManagerAsset
            && _hoverBlueprint == ((AssetManagerAsset)asset).Object as Blueprint) {
                _hoverBlueprint = null;
            }
        }

        public override void Refresh()
        {
            var layout = this.Layout as GuiVBoxLayout;
            layout.Clear();

            // A null folder means the root level of the asset manager.
            this.addTreeButtons(layout, null);
        }

        private void addTreeButtons(GuiVBoxLayout mainLayout, AssetManagerFolder baseFolder, int indent = 0)
        {
            // Each tree level is a row holding a small separator and then a vertical column.
            // Nesting these rows indents deeper levels one step at a time.
            var lineLayout = new GuiHBoxLayout();
            lineLayout.HorizontalAlignment = GuiHorizontalAlignment.Left;

            lineLayout.AddSeparator(0.1f);

            var treeLayout = new GuiVBoxLayout();
            lineLayout.AddChild(treeLayout);
            treeLayout.Spacing = 0f;

            // A whitespace-only string counts as no search for expanding folders, but it is still
            // passed to the asset manager below.
            var isSearch = !String.IsNullOrWhiteSpace(_searchString);

            _assets.SetSearchString(_searchString);

            foreach (var asset in _assets.GetElements(baseFolder))
            {
                var button = new GuiButton(asset.Name, null)
                {
                    Size = new GuiSize(30f, 1.5f),
                    Selected = (asset == _selected) || _extended.Contains(asset) || isSearch,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    HorizontalAlignment = GuiHorizontalAlignment.Left,
                    TextSize = 1.2f,
                    LeftMouseButtonAction = () => ClickButton(asset),
                    DoubleLeftMouseButtonAction = () => DoubleClick?.Invoke(asset.Path, EventArgs.Empty),
                    MouseEnter = () => HoverButton(asset),
                    MouseLeave = () => HoverButtonExit(asset),
                    BackColor = GetButtonColor(asset, "back"),
                    MouseOverColor = GetButtonColor(asset, "hover"),
                    SelectedColor = GetButtonColor(asset, "selected"),
                    MouseDownColor = GetButtonColor(asset, "selected"),
                };

                treeLayout.AddChild(button);

                if (asset is AssetManagerFolder)
                {
                    // Folders with no elements under the current filter and search get no "+" or
                    // "-" prefix and never recurse.
                    var hasItems = _assets.GetElements(asset as AssetManagerFolder).Any();
                    if (hasItems && button.Selected)
                    {
                        // Recursion adds the child level inside this level's column, directly
                        // below the folder's button.
                        this.addTreeButtons(treeLayout, asset as AssetManagerFolder, indent + 1);
                        button.Text = "- " + asset.Name;
                    }
                    else if (hasItems && !button.Selected)
                    {
                        button.Text = "+ " + asset.Name;
                    }
                }
            }

            mainLayout.AddChild(lineLayout);
        }

        public void Search(string value)
        {
            // Setting the string and rebuilding is the only way the search takes effect. Passing
            // null or whitespace restores the normal collapsed view.
            _searchString = value;
            this.Refresh();
        }

        public void ClearSelectedAssetHandler()
        {
            if (this.SelectedAsset != null)
            {
                // Removes each subscribed delegate one by one. The field is then set to null as
                // well.
                foreach (var d in this.SelectedAsset.GetInvocationList())
                {
                    this.SelectedAsset -= (EventHandler<Asset>)d;
                }
            }
            this.SelectedAsset = null;
        }
    }
}
