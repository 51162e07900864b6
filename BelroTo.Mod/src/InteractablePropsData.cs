/*
 * Registry of prop-name fragments, each paired with the interactable type the server manager
 * creates for matching props.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class InteractablePropsData
    {
        public static List<Tuple<string, Type>> PropData = new List<Tuple<string, Type>>
        {
            new Tuple<string, Type>("ammo_crate", typeof(AmmoCrate))
        };
    }
}
