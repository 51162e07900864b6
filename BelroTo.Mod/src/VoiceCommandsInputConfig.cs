/*
 * Keeps the key bound to each voice command action, read from voiceCommandsKeyBindings.json in the
 * user data folder and written back in the same shape. LoadConfig parses the file, keeps entries
 * whose key names an action, and fills any action still missing with its default; ResetDefault
 * replaces everything with the defaults and saves. Bindings is null until one of these runs. The
 * static lists split the actions into categories, fast commands, special keys and the remaining
 * Commands, with CommandsByCategory giving each category's members.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal static class VoiceCommandsInputConfig
    {
        public static Dictionary<VoiceCommandsAction, KeyCode> Bindings;

        /// <summary>
        /// A missing file is created from the defaults; otherwise defaults only fill gaps in memory
        /// and the file is not rewritten.
        /// </summary>
        public static void LoadConfig()
        {
            string filePath = BelroTo.GetUserDataPath("voiceCommandsKeyBindings.json");

            if (!File.Exists(filePath))
            {
                ResetDefault();
                return;
            }

            string jsonString = File.ReadAllText(filePath);
            JObject json = JObject.Parse(jsonString);
            Bindings = new Dictionary<VoiceCommandsAction, KeyCode>();
            foreach (var pair in json)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings; unknown
                // names are dropped. Each value is read as an int and cast to KeyCode.
                if (System.Enum.TryParse(pair.Key, out VoiceCommandsAction result))
                {
                    Bindings.Add(result, (KeyCode)pair.Value.Value<int>());
                }
            }

            foreach (var action in System.Enum.GetValues(typeof(VoiceCommandsAction)).Cast<VoiceCommandsAction>())
            {
                if (!Bindings.ContainsKey(action) && DefaultBindings.TryGetValue(action, out KeyCode code))
                {
                    Bindings[action] = code;
                }
            }
        }

        public static void SaveConfig()
        {
            string filePath = BelroTo.GetUserDataPath("voiceCommandsKeyBindings.json");
            // Newtonsoft writes the enum keys as names and the KeyCode values as numbers, the form
            // LoadConfig reads back.
            File.WriteAllText(filePath, JsonConvert.SerializeObject(Bindings, Formatting.Indented));
        }

        public static void ResetDefault()
        {
            // Bindings gets a copy of DefaultBindings, so editing one binding afterwards leaves the
            // defaults as they are.
            Bindings = new Dictionary<VoiceCommandsAction, KeyCode>(DefaultBindings);
            SaveConfig();
        }

        /// <summary>
        /// Keys repeat across groups, for example digit 2 goes to Thanks, Attack_Commands, Shoot
        /// and Fall_Back, so nothing here requires unique keys. Though declared below ResetDefault,
        /// this field is still initialized before it is first read.
        /// </summary>
        static Dictionary<VoiceCommandsAction, KeyCode> DefaultBindings = new Dictionary<VoiceCommandsAction, KeyCode>
        {
            {VoiceCommandsAction.Follow_Me, KeyCode._4},
		    {VoiceCommandsAction.Yell, KeyCode._5},
		    {VoiceCommandsAction.Hello, KeyCode._1},
		    {VoiceCommandsAction.Thanks, KeyCode._2},
		    {VoiceCommandsAction.Sorry, KeyCode._3},

            {VoiceCommandsAction.Attack_Commands, KeyCode._2},
            {VoiceCommandsAction.Attack, KeyCode._3},
            {VoiceCommandsAction.Aim, KeyCode._1},
            {VoiceCommandsAction.Shoot, KeyCode._2},
            {VoiceCommandsAction.Shield_Wall, KeyCode._4},

            {VoiceCommandsAction.Defend_Commands, KeyCode._3},
            {VoiceCommandsAction.Social_Commands, KeyCode._1},
            {VoiceCommandsAction.Defend, KeyCode._1},
            {VoiceCommandsAction.Hold_Position, KeyCode._5},
            {VoiceCommandsAction.Retreat, KeyCode._3},
            {VoiceCommandsAction.Fall_Back, KeyCode._2},

			{VoiceCommandsAction.Shortcut_Key, KeyCode.LeftShift},
            {VoiceCommandsAction.Open_Fast_Commands, KeyCode.X},
            {VoiceCommandsAction.Open_Command_Catagories, KeyCode.C},

        };

        public static List<VoiceCommandsAction> CommandsCategories = new List<VoiceCommandsAction>
        {
            VoiceCommandsAction.Attack_Commands,
            VoiceCommandsAction.Defend_Commands,
            VoiceCommandsAction.Social_Commands
        };

        public static List<VoiceCommandsAction> FastCommands = new List<VoiceCommandsAction>
        {
            VoiceCommandsAction.Follow_Me,
            VoiceCommandsAction.Yell,
            VoiceCommandsAction.Hello,
            VoiceCommandsAction.Thanks,
            VoiceCommandsAction.Sorry
        };

        public static List<VoiceCommandsAction> SpecialKeys = new List<VoiceCommandsAction>
        {
            VoiceCommandsAction.Shortcut_Key,
            VoiceCommandsAction.Open_Fast_Commands,
            VoiceCommandsAction.Open_Command_Catagories
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below FastCommands,
        /// CommandsCategories and SpecialKeys; above them Except would receive null and throw. With
        /// the actions named here it holds Attack, Aim, Shoot, Shield_Wall, Defend, Hold_Position,
        /// Retreat and Fall_Back, plus any other enum member.
        /// </summary>
        public static List<VoiceCommandsAction> Commands = System.Enum.GetValues(typeof(VoiceCommandsAction)).Cast<VoiceCommandsAction>().Except(FastCommands).Except(CommandsCategories).Except(SpecialKeys).ToList();

        /// <summary>
        /// Follow_Me appears both here under Attack_Commands and in FastCommands.
        /// </summary>
        public static Dictionary<VoiceCommandsAction, List<VoiceCommandsAction>> CommandsByCategory = new Dictionary<VoiceCommandsAction, List<VoiceCommandsAction>>
        {
		    {VoiceCommandsAction.Attack_Commands, new List<VoiceCommandsAction> { VoiceCommandsAction.Aim, VoiceCommandsAction.Shoot, VoiceCommandsAction.Attack, VoiceCommandsAction.Follow_Me } },
		    {VoiceCommandsAction.Defend_Commands, new List<VoiceCommandsAction> { VoiceCommandsAction.Defend, VoiceCommandsAction.Fall_Back, VoiceCommandsAction.Retreat, VoiceCommandsAction.Shield_Wall, VoiceCommandsAction.Hold_Position } },
		    {VoiceCommandsAction.Social_Commands, new List<VoiceCommandsAction> { VoiceCommandsAction.Hello, VoiceCommandsAction.Thanks, VoiceCommandsAction.Sorry } }
        };
    }
}
