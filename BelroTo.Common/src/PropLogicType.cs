/*
 * Lists the behaviours a placed prop can have; the last three members are aliases of Home, Item
 * and NotInteractable.
 */
namespace BelroTo.Common
{
    public enum PropLogicType
    {
        ConstructionSite,
        Home,
        Container,
        Item,
        SettlementBase,
        NotInteractable,
        WallConstruction,
        Grave,
        HomeProp = Home,
        ItemProp = Item,
        NonInteractable = NotInteractable,
    }
}
