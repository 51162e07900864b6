/*
 * Loads the item model catalogue from itemModels.json into static lookups by sequential id and by
 * name, and defines the mesh and slot data each model carries. ItemModels reads the file and
 * deserializes each entry into an ItemModel. Each of its ItemMesh parts resolves its engine Model
 * and Body as soon as the Mesh and Hull strings are assigned. ItemSlots flattens its per-slot
 * index arrays into (slot, index) pairs so that two items can be tested for overlapping equipment
 * slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Engine;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    public class ItemMesh
    {
        /// <summary>
        /// Defaults to (Bones)(-1) when the JSON gives no bone.
        /// </summary>
        public Bones Bone = (Bones) (-1);
        private string _Mesh;
        public bool SpawnCopy { get; set; } = false;
        [JsonIgnore] public Model Model;

        /// <summary>
        /// Assigning Mesh, including during JSON deserialization, loads the Model through
        /// Assets.Get at once. Model therefore follows the last Mesh assigned and is never
        /// serialized itself.
        /// </summary>
        public string Mesh
        {
            get { return _Mesh; }
            set
            {
                _Mesh = value;
                Model = Assets.Get<Model>(value);
            }
        }

        private string _Hull = "";

        /// <summary>
        /// Works like Mesh: assigning Hull resolves Body. The "" initializer bypasses the setter,
        /// so Body stays null until a Hull is assigned.
        /// </summary>
        public string Hull
        {
            get { return _Hull; }
            set
            {
                _Hull = value;
                Body = Assets.Get<Body>(value);
            }
        }

        [JsonIgnore] public Body Body;
        public Transform? Offset;
        public float? AnimStart;
        public float? AnimEnd;
        public int VisibilityLevel = 0;
        public VisibilitySlot[] VisibilitySlots = new VisibilitySlot[0];

        public override string ToString()
        {
            return $"mesh: {Mesh}, visibility_level: {VisibilityLevel}, visibility_slots: {string.Join(", ", VisibilitySlots)}";
        }
    }
    
    
    class ItemModel
    {
        /// <summary>
        /// Id and Name are not taken from the entry body. ReadModelsFile overwrites them with the
        /// entry's load order position and its JSON key.
        /// </summary>
        public int Id;
        public string Name;
        public ItemSlots Slots;
        public string[] Info;
        public ItemMesh[] Parts;
    }
    
    class ItemSlots
    {
        /// <summary>
        /// Empty arrays rather than null let GetOccupiedSlots enumerate any slot that the JSON
        /// leaves out.
        /// </summary>
        public int[] Head = new int[0];
        public int[] Torso = new int[0];
        public int[] Legs = new int[0];
        public int[] Feet = new int[0];
        public int[] Hands = new int[0];
        public int[] RGrip = new int[0];
        public int[] LGrip = new int[0];

        public override string ToString()
        {
            return $"head: [{string.Join("", Head)}], torso: [{string.Join("", Torso)}], legs: [{string.Join("", Legs)}], feet: [{string.Join("", Feet)}], hands: [{string.Join("", Hands)}]";
        }

        /// <summary>
        /// Produces one pair per listed index, in Head, Torso, Legs, Feet, Hands, RGrip, LGrip
        /// order. For example, Head = [0, 1] and Torso = [2] give (Head, 0), (Head, 1), (Torso, 2).
        /// </summary>
        public List<KeyValuePair<EquipmentSlot, int>> GetOccupiedSlots()
        {
            var occupiedSlots = new List<KeyValuePair<EquipmentSlot, int>>();
            Head.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.Head, x)));
            Torso.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.Torso, x)));
            Legs.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.Legs, x)));
            Feet.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.Feet, x)));
            Hands.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.Hands, x)));
            RGrip.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.RGrip, x)));
            LGrip.ToList().ForEach(x => occupiedSlots.Add(new KeyValuePair<EquipmentSlot, int>(EquipmentSlot.LGrip, x)));
            return occupiedSlots;
        }

        /// <summary>
        /// ownSlots may be passed in already computed to save rebuilding it when checking against
        /// many items.
        /// </summary>
        public bool ConflictsWith(ItemSlots checkSlots, List<KeyValuePair<EquipmentSlot, int>> ownSlots = null)
        {
            // Contains relies on KeyValuePair value equality, so a conflict needs both the same
            // slot and the same index. (Torso, 2) clashes with (Torso, 2) but not with (Legs, 2).
            // Empty slot lists on either side give false.
            if (ownSlots == null) ownSlots = GetOccupiedSlots();
            var otherSlots = checkSlots.GetOccupiedSlots();
            foreach (var slot in ownSlots)
            {
                if (otherSlots.Contains(slot)) return true;
            }
            return false;
        }
    }


    class ItemModels
    {
        public static Dictionary<int, ItemModel> ItemModelsListById = new Dictionary<int, ItemModel>();
        public static Dictionary<string, ItemModel> ItemModelsListByName = new Dictionary<string, ItemModel>();
        public static ItemModel CharacterModel;

        public ItemModels()
        {
            ReadModelsFile();
        }

        private void ReadModelsFile()
        {
            // Clearing the static maps lets a new ItemModels rebuild them from scratch and keeps
            // ids counting from 0.
            ItemModelsListById.Clear();
            ItemModelsListByName.Clear();
            var jObject = JObject.Parse(File.ReadAllText(BelroTo.GetDataPath("itemModels.json")));
            foreach (var itemModel in jObject)
            {
                var item = itemModel.Value.ToObject<ItemModel>();
                item.Name = itemModel.Key;
                // The id is the count before insertion, so ids run 0, 1, 2 and so on in file
                // order. Add throws on a repeated name.
                item.Id = ItemModelsListById.Count;
                ItemModelsListById.Add(item.Id, item);
                ItemModelsListByName.Add(item.Name, item);
            }

            // Throws KeyNotFoundException if this model is absent from the file, after both maps
            // have already been filled.
            CharacterModel = ItemModelsListByName["human_male_alt3_full"];
        }
    }
}
