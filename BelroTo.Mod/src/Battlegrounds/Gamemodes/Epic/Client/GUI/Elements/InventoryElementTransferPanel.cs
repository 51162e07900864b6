/*
 * Offers transfer buttons for the selected inventory element: one button for an item, or three for
 * a resource that move 1, 5 or its whole quantity. Every control except the "Nothing selected"
 * label starts hidden, and SetSelectedElement switches between the label, the item button and the
 * resource group by the element's type. Each button raises ElementTransfered. The item button
 * passes the selected element itself, while the resource buttons pass a new EpicResource of the
 * same type and quality carrying the requested amount.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements
{
    internal class InventoryElementTransferPanel : GuiVBoxLayout
    {
        private readonly GuiButton  _itemTransfer;
        private readonly GuiLabel   _notSelectedLabel;
        private readonly GuiButton  _resourceTransfer1;
        private readonly GuiButton  _resourceTransfer5;
        private readonly GuiButton  _resourceTransferAll;
        private readonly GuiControl _resourcesSeparator1;
        private readonly GuiControl _resourcesSeparator2;
        /// <summary>
        /// Set by SetSelectedElement and read by the click handlers at click time, so a click
        /// always acts on the latest selection.
        /// </summary>
        private          IInventoryElement _selectedElement;

        public InventoryElementTransferPanel()
        {
            _notSelectedLabel = new GuiLabel
                                {
                                    Size     = new GuiSize(10f, 5f),
                                    TextSize = 3f,
                                    Text     = "Nothing selected",
                                };
            AddChild(_notSelectedLabel);
            
            
             
            // Passes the selected item object as it is.
            _itemTransfer = new GuiButton("Transfer item", () =>
                                                           {
                                                               if(ElementTransfered != null)
                                                               {
                                                                   ElementTransfered(_selectedElement);
                                                               }
                                                           });
            SetDefaultButtonProperties(_itemTransfer);
            AddChild(_itemTransfer);
            
            
            _resourceTransfer1 = new GuiButton("Transfer 1", () =>
                                                             {
                                                                 if(ElementTransfered != null)
                                                                 {
                                                                     // The cast relies on this button being visible only
                                                                     // while a resource is selected. Any other element
                                                                     // type would throw InvalidCastException.
                                                                     var resource = (EpicResource) _selectedElement;
                                                                     // A new resource with quantity 1 describes the
                                                                     // amount to move; the held resource is not changed
                                                                     // here.
                                                                     ElementTransfered(new EpicResource(resource.Type,
                                                                                                        resource.Quality,
                                                                                                        1));
                                                                 }
                                                             });
            SetDefaultButtonProperties(_resourceTransfer1);
            AddChild(_resourceTransfer1);
            // The separator returned by AddSeparator is kept so it can be shown and hidden with
            // the resource buttons.
            _resourcesSeparator1 = AddSeparator(0.5f);
            
            _resourceTransfer5 = new GuiButton("Transfer5", () =>
                                                            {
                                                                if(ElementTransfered != null)
                                                                {
                                                                    var resource = (EpicResource) _selectedElement;
                                                                    // The amount is 5 whatever the held quantity; with 3
                                                                    // held, the request still says 5.
                                                                    ElementTransfered(new EpicResource(resource.Type,
                                                                                                       resource.Quality,
                                                                                                       5));
                                                                }
                                                            });
            SetDefaultButtonProperties(_resourceTransfer5);
            AddChild(_resourceTransfer5);
            _resourcesSeparator2 = AddSeparator(0.5f);
            
            _resourceTransferAll = new GuiButton("Transfer all", () =>
                                                                 {
                                                                     if(ElementTransfered != null)
                                                                     {
                                                                         var resource = (EpicResource) _selectedElement;
                                                                         // Copies Quantity at click time, so holding 12
                                                                         // produces a request for 12.
                                                                         ElementTransfered(new EpicResource(resource.Type,
                                                                                                            resource.Quality,
                                                                                                            resource.
                                                                                                                Quantity));
                                                                     }
                                                                 });
            SetDefaultButtonProperties(_resourceTransferAll);
            AddChild(_resourceTransferAll);
            // The separators are hidden here because SetDefaultButtonProperties only hides
            // buttons.
            _resourcesSeparator1.Visible = false;
            _resourcesSeparator2.Visible = false;
        }

        public event InventoryElementEventHandler ElementTransfered;
        
        public void SetSelectedElement(IInventoryElement element)
        {
            // null shows only the "Nothing selected" label.
            if(element == null)
            {
                _notSelectedLabel.Visible = true;
                _itemTransfer.Visible = false;
                HideResourceButtons();
            }
            else if(element is EpicResource)
            {
                _notSelectedLabel.Visible = false;
                _itemTransfer.Visible = false;
                ShowResourceButtons();
            }
            else if(element is EpicItem)
            {
                _notSelectedLabel.Visible = false;
                _itemTransfer.Visible = true;
                HideResourceButtons();
            }
            // An element of any other type matches no branch and leaves visibility unchanged, but
            // it is still stored.
            _selectedElement = element;
        }

        private void SetDefaultButtonProperties(GuiButton button)
        {
            button.Size = new GuiSize(15f, 5f);
            button.TextSize = 3f;
            button.MouseOverColor = GuiDefaultStyle.ButtonMouseOver;
            button.MouseDownColor = GuiDefaultStyle.ButtonMouseDown;
            // Every button starts hidden; SetSelectedElement decides which ones to show.
            button.Visible = false;
        }

        private void HideResourceButtons()
        {
            _resourceTransfer1.Visible   = false;
            _resourceTransfer5.Visible   = false;
            _resourceTransferAll.Visible = false;
            _resourcesSeparator1.Visible = false;
            _resourcesSeparator2.Visible = false;
        }

        private void ShowResourceButtons()
        {
            _resourceTransfer1.Visible   = true;
            _resourceTransfer5.Visible   = true;
            _resourceTransferAll.Visible = true;
            _resourcesSeparator1.Visible = true;
            _resourcesSeparator2.Visible = true;
        }
    }
}
