/*
 * Shows one inventory as a titled three-column grid of buttons, one per item or resource, and
 * tracks which one is selected. SetContents rebuilds the grid and the _elementButtons map from an
 * EpicInventoryContents. UpdateEntity rebuilds from the same contents and re-highlights the
 * earlier selection. A click goes through SelectElement, which clears the old selection with
 * RemoveSelection, then raises ElementSelected followed by ItemSelected or ResourceSelected
 * depending on the element's type.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal class EpicEntityContentsGui : GuiVBoxLayout
    {
        /// <summary>
        /// Maps each element to its button so buttons can be recoloured. It is rebuilt on every
        /// SetContents.
        /// </summary>
        private readonly Dictionary<IInventoryElement, GuiControl> _elementButtons = new Dictionary<IInventoryElement, GuiControl>();
        private GuiGridBoxLayout _itemsLayout;
        private GuiScrollablePanel _itemsPanel;
        private string _name;
        private GuiLabel _nameLabel;
        private IInventoryElement _selectedElement;

        public EpicEntityContentsGui(EpicInventoryContents contents, string name)
        {
            VerticalAlignment = GuiVerticalAlignment.Top;
            // Must run before SetContents, which clears _itemsLayout and writes _nameLabel.
            CreateElement();
            SetContents(contents, name);
        }

        public EpicInventoryContents Contents { get; set;          }
        public event EpicResourceEventHandler ResourceSelected;
        public event EpicItemEventHandler     ItemSelected;
        public event InventoryElementEventHandler ElementSelected;
        public event VoidEventHandler             SelectionRemoved;

        public void SetContents(EpicInventoryContents contents, string name)
        {
            _name     = name;
            Contents  = contents;
            _itemsLayout.Clear();
            _elementButtons.Clear();
            _nameLabel.Text = name;
            // Null contents leave an empty grid under the name; the container panels are created
            // that way.
            if(Contents != null)
            {
                foreach(var element in Contents.Contents)
                {
                    GuiControl control = CreateControlForElement(element);
                    _itemsLayout.AddChild(control);
                    _elementButtons[element] = control;
                }
            }
            Refresh();
        }

        public void UpdateEntity()
        {
            SetContents(Contents, _name);
            if(_selectedElement != null)
            {
                // The buttons were just recreated, possibly for new element objects, so the old
                // selection is matched with IsSame instead of as a dictionary key.
                // _selectedElement keeps pointing at the earlier object.
                var pair = _elementButtons.FirstOrDefault(p => p.Key.IsSame(_selectedElement));
                // When nothing matches, FirstOrDefault returns a default pair whose Value is null.
                // The selection is then dropped without raising SelectionRemoved.
                if(pair.Value == null)
                {
                    _selectedElement = null;
                    return;
                }
                pair.Value.BackColor = GuiDefaultStyle.SelectedElement;
            }
        }


        private void CreateElement()
        {
            _nameLabel = new GuiLabel
                         {
                             Size     = new GuiSize(30f, 5f),
                             TextSize = 4
                         };
            AddChild(_nameLabel);
            AddSeparator(0.5f);
            _itemsPanel = new GuiScrollablePanel
                          {
                              MinSize             = new GuiSize(32f, 32f),
                              MaxSize             = new GuiSize(32f, 32f),
                              VerticalAlignment   = GuiVerticalAlignment.Disabled,
                              HorizontalAlignment = GuiHorizontalAlignment.Disabled
                          };
            _itemsLayout = new GuiGridBoxLayout
                           {
                               Spacing = 0.25f
                           };
            // Three columns of 8-unit buttons with 0.25 spacing fit inside the fixed 32 by 32
            // scroll panel.
            _itemsLayout.SetColumnsNumber(3);

            _itemsPanel.Layout = _itemsLayout;
            AddChild(_itemsPanel);
        }

        private GuiControl CreateControlForElement(IInventoryElement element)
        {
            // The lambda captures element, so a click selects exactly that element.
            return new GuiButton(ButtonName(element), () => SelectElement(element))
                   {
                       Size           = new GuiSize(8f, 3f),
                       TextSize       = 1.5f,
                       BackColor      = GuiDefaultStyle.ButtonColor,
                       MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                       MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                   };
        }

        private string ButtonName(IInventoryElement element)
        {
            var item = element as EpicItem;
            if(item != null)
            {
                return item.Name();
            }
            var resource = element as EpicResource;
            if(resource != null)
            {
                // For example, Quantity 10 and Quality 3 give "<name>x10, Q:3".
                return $"{resource.Name()}x{resource.Quantity}, Q:{resource.Quality}";
            }
            // An element that is neither an item nor a resource gets a blank label.
            return "";
        }

        public void RemoveSelection(bool fireEvent)
        {
            // ContainsKey is checked because the selected element may be missing from the rebuilt
            // map.
            if(_selectedElement != null && _elementButtons.ContainsKey(_selectedElement))
            {
                _elementButtons[_selectedElement].BackColor = GuiDefaultStyle.ButtonColor;
            }
            // Raised only when asked, so callers can clear the highlight without notifying
            // listeners.
            if(fireEvent && SelectionRemoved != null)
            {
                SelectionRemoved();
            }
            _selectedElement = null;
        }

        public void SelectElement(IInventoryElement element)
        {
            // Passing true makes SelectionRemoved fire before every new selection, even a reselect
            // of the same element. Listeners therefore see removal first, then ElementSelected.
            RemoveSelection(true);
            _selectedElement                    = element;
            // element must have a button in the current map.
            _elementButtons[element].BackColor = GuiDefaultStyle.SelectedElement;

            if(ElementSelected != null)
            {
                ElementSelected(element);
            }
            // The type-specific events follow ElementSelected. An element of neither type raises
            // only ElementSelected.
            var item = element as EpicItem;
            if(item != null && ItemSelected != null)
            {
                ItemSelected(item);
            }
            var resource = element as EpicResource;
            if(resource != null && ResourceSelected != null)
            {
                ResourceSelected(resource);
            }
        }
    }
}
