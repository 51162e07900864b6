/*
 * Parses one console line and dispatches it by command name to game, map-editor, navmesh, hosting
 * and server-list actions. The text is trimmed of '^' at both ends and split on whitespace. Only
 * the first token is lowercased, so arguments are matched exactly as typed. Map-editor and
 * development commands do nothing unless the current game's Name matches. A name not matched
 * anywhere is passed to a MoviePlayer game if one is running; otherwise it is reported as
 * unrecognized.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Horses;
using BelroTo.Mod.Movie;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Steamworks;

namespace BelroTo.Mod
{
    class ConsoleCommand
    {
        /// <summary>
        /// IsValidSteamId matches an ID against this array exactly.
        /// </summary>
        public static ulong[] Valid_Steam_Ids =
        {
            0,                  // for testing single player, not steam login
		    76561198024057035,
		    76561198078337254,
		    76561198039559945,
		    76561198363926732,
		    76561198030085629,
	    };

        public static bool IsValidSteamId(ulong steam_id)
        {
            return Valid_Steam_Ids.Contains(steam_id);
        }

        public static void Engine_ConsoleCommand(string text)
        {
            text = text.Trim('^');

            // An empty separator array makes Split break on whitespace. Because empty entries are
            // removed, repeated spaces do not create empty arguments.
            string[] args = text.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0)
            {
                return;
            }

            string command = args[0].ToLower();

            if (command == "gamemode" || command == "gm")
            {
                // With no argument the command only shows the current gamemode. On success, the
                // argument is saved to the config as typed.
                if (args.Length == 1)
                {
                    Gui.Message(Gamemode.GetGamemode());
                    return;
                }

                if (Gamemode.SetGamemode(args[1], false))
                {
                    Gui.Message("set gamemode: " + Gamemode.GetGamemode());
                    ManualConfig.MyConfig.Gamemode = args[1];
                    ManualConfig.SaveConfig();
                    return;
                }

                Gui.Message("failed to set gamemode: " + args[1]);

                return;
            }
            if (command == "savemap")
            {
                // args is never empty at this point. A second token sets the save name; without
                // one, Save receives an empty name.
                if (BelroTo.Game.Name == "MapEditor" && args.Length >= 1)
                {
                    if (args.Length >= 2)
                    {
                        ((MapEditor)BelroTo.Game).Save(args[1]);
                        return;
                    }

                    ((MapEditor)BelroTo.Game).Save("");
                    return;
                }
                return;
            }
            if (command == "loadmap")
            {
                if (BelroTo.Game.Name == "MapEditor")
                {
                    ((MapEditor)BelroTo.Game).Load(args.Length >= 2 ? args[1] : "", args.Length >= 3 ? args[2] : null);
                }
                return;
            }
            if (command == "exportmap")
            {
                if (BelroTo.Game.Name == "MapEditor")
                {
                    if (args.Length >= 2 && args[1] == "terrain")
                    {
                        ((MapEditor)BelroTo.Game).ExportMap(true);
                        return;
                    }

                    ((MapEditor)BelroTo.Game).ExportMap();
                    return;
                }
                return;
            }
            if (command == "wipemap")
            {
                if (BelroTo.Game.Name == "MapEditor")
                {
                    // The props are copied into a list before each one is removed, so the removal
                    // does not change the collection while it is being enumerated.
                    World.Props.ToList().ForEach(p=>p.Remove(false));
                    return;
                }
                return;
            }
            if (command == "cleanmap")
            {
                if (BelroTo.Game.Name == "Development")
                {
                    ((Development)BelroTo.Game).PropPlacement.CleanMap();
                    return;
                }
                return;
            }

            if (command == "navmeshhelp")
            {
                Sdk.Internals.Game.Message("[Navmesh] Help\n" +
                                       "- general info: a navmesh is an abstraction of the level geometry for the AI. It defines the walkable areas for the bots.\n" +
                                       "- buildnavmesh: generate the navmesh.\n" +
                                       "    parameters (optional):\n" +
                                       "    - agent height (default: 2.0)\n" +
                                       "    - agent radius (default: 0.4)\n" +
                                       "    - agent max climb (default: 0.6)\n" +
                                       "    - agent max slope (degrees, default: 55.0)\n" +
                                       "- savenavmesh: save the navmesh for this map.\n" +
                                       "- loadnavmesh: load the navmesh for this map.\n" +
                                       "- shownavmesh: show debug navmesh (black wireframe). WARNING: hide navmesh before saving map.\n" +
                                       "- hidenavmesh: hide navmesh.");
                return;
            }
            if (command == "buildnavmesh")
            {
                float agentHeight = 2;
                float agentRadius = 0.4f;
                float agentMaxClimb = 0.6f;
                float agentMaxSlope = 55f;

                if (args.Length == 5)
                {
                    agentHeight = (float) Convert.ToDouble(args[1]);
                    agentRadius = (float) Convert.ToDouble(args[2]);
                    agentMaxClimb = (float) Convert.ToDouble(args[3]);
                    agentMaxSlope = (float) Convert.ToDouble(args[4]);
                }

                NavHelper.BuildNavMesh(agentHeight, agentRadius, agentMaxClimb, agentMaxSlope);

                Sdk.Internals.Game.Message("[Navmesh] Generating with parameters:\n" +
                                       "- agent height: " + agentHeight + "\n" +
                                       "- agent radius: " + agentRadius + "\n" +
                                       "- agent max climb: " + agentMaxClimb + "\n" +
                                       "- agent max slope: " + agentMaxSlope);

                // The navmesh is checked after building, so the message reports the result rather
                // than only the request.
                if (NavHelper.IsNavmeshValid())
                {
                    Sdk.Internals.Game.Message("[Navmesh] Done.");
                }
                else
                {
                    Sdk.Internals.Game.Message("[Navmesh] Failed.");
                }
                return;
            }
            if (command == "savenavmesh")
            {
                // The navmesh file for a map is its name followed by "-nav.txt", resolved through
                // GetMapPath. The load and show commands use the same path.
                if (NavMesh.SaveNavMesh(BelroTo.GetMapPath(SuperKludge.MapName + "-nav.txt")))
                {
                    Sdk.Internals.Game.Message("[Navmesh] saved.");
                }
                else
                {
                    Sdk.Internals.Game.Message("[Navmesh] error saving.");
                }
                return;
            }
            if (command == "loadnavmesh")
            {
                if (NavMesh.LoadNavMesh(BelroTo.GetMapPath(SuperKludge.MapName + "-nav.txt")))
                {
                    Sdk.Internals.Game.Message("[Navmesh] Loaded!");
                }
                else
                {
                    Sdk.Internals.Game.Message("[Navmesh] error loading.");
                }
                return;
            }
            if (command == "shownavmesh")
            {
                // When the current navmesh is not valid, it is loaded from the map's file first.
                // The load result is not checked before the navmesh is shown.
                if (!NavHelper.IsNavmeshValid())
                {
                    NavMesh.LoadNavMesh(BelroTo.GetMapPath(SuperKludge.MapName + "-nav.txt"));
                }

                NavHelper.ShowNavMesh();
                return;
            }
            if (command == "hidenavmesh")
            {
                NavHelper.HideNavMesh();
                return;
            }

            if (command == "host")
            {
                // Defaults are port 41447 and an empty game type. A second argument sets the type
                // and a third sets the port; int.Parse throws if the port is not a number.
                int s_port = 41447;
                string gametype = "";

                if (args.Length > 1)
                {
                    gametype = args[1];
                }

                if (args.Length > 2)
                {
                    s_port = int.Parse(args[2]);
                }

                // The port is stored even in the epic battle branch, which returns before
                // StartMultiplayerServer runs.
                BelroTo.Port = s_port;

                // An epic battle server first takes its battle from the master server, then hosts "epic".
                if (BelroTo.Game is EpicBattle) { EpicBattleServerController.StartServer(); return; }

                BelroTo.StartMultiplayerServer(s_port, gametype);
                return;
            }
            // args[1] is the server key, and args.Length must be at least 2 or the lookup below
            // throws. Settings start at args[2], written as name:value. Only the text before the
            // first ':' is the name, so a value with its own ':' is cut short.
            if (command == "addtoserverlist")
            {
                ServerHostParamsDto serverParams = new ServerHostParamsDto();
                // Names are tested in this order with StartsWith, and unknown names are skipped
                // without notice. A known name with no ':' throws, because the Split result has no
                // second element. A token is not stored in serverParams; it goes to the master
                // server and the server controller.
                for (int i = 2; i < args.Length; i++)
                {
                    var newParam = args[i];

                    if (newParam.StartsWith("lastMap"))
                    {
                        serverParams.LastMap = newParam.Split(':')[1];
                    } else if (newParam.StartsWith("maxPlayers"))
                    {
                        serverParams.MaxPlayers = Int32.Parse(newParam.Split(':')[1]);
                    } else if (newParam.StartsWith("type"))
                    {
                        serverParams.ServerType = (ServerType)Enum.Parse(typeof(ServerType), newParam.Split(':')[1]);
                    } else if (newParam.StartsWith("token"))
                    {
                        var token = newParam.Split(':')[1];
                        My.MasterServer.AuthToken = token;
                        BattlegroundsServerController.UninitAuthToken = token;
                    }
                    else if (newParam.StartsWith("map"))
                    {
                        string newMap = newParam.Split(':')[1];
                        serverParams.Map = newMap;
                    }
                    else if (newParam.StartsWith("host"))
                    {
                        ManualConfig.MyConfig.Host = newParam.Split(':')[1];
                    }
                    else if (newParam.StartsWith("datacenter"))
                    {
                        ManualConfig.MyConfig.Datacenter = newParam.Split(':')[1];
                    }
                }
                // The game's own release version is always sent with the parameters, whatever was
                // given on the line.
                serverParams.GameVersion = Sdk.Internals.Game.ReleaseVersion;
                BattlegroundsServerController.AddToServersList(args[1], serverParams);
            }
            else if (command == "exit")
            {
                BelroTo.Exit();
            }
            else if (command == "restartserver")
            {
                BelroTo.Game.BattlegroundsServerController.RestartServer();
            }
            else if (command == "postbattle")
            {
                BelroTo.Game.BattlegroundsServerController.GoToPostBattle();
            }
            else if (command == "spawnhorse")
            {
                // Nothing happens without a living player agent. Otherwise a horse is spawned at
                // the agent's position and the agent is mounted on it.
                if (Network.MyPlayer.Agent == null || Network.MyPlayer.Agent.IsDead) return;
                HorseAgentData.SpawnHorse(Network.MyPlayer.Agent.Position).Get<HorseAgentData>().Mount(Network.MyPlayer.Agent);
            }
            else if (command == "it") Battlegrounds.Logic.ItemBalancer.Main(args);
            else if (command == "em") My.MainMenu.EpicAction();
            else if (command == "end") { BelroTo.End(); My.MainMenu.MenuAction(); }
            else if (BelroTo.Game is MoviePlayer)
            {
                ((MoviePlayer) BelroTo.Game).Console(args);
            }
            else
            {
                // Reached only when no command matched and the current game is not a MoviePlayer.
                Sdk.Internals.Game.Message("unrecognized command: '"+args[0]+"'");
            }
        }

    }
}
