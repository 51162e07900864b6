/*
 * Holds a scaffolding's name and its starting offset, read from the JSON keys "name" and
 * "offset_start" through the geometry helper.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal class EpicScaffolding

    {
        public string Name { get; set; }
        public Transform Offset { get; set; }

        public void FromToken(JToken token)
        {
            this.Name = token["name"].ToString();
            this.Offset = GeomHelper.TransformFromJToken(token["offset_start"]);
        }
    }
}
