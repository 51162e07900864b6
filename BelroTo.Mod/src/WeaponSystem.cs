/*
 * Container for a weapon's stances and animation tables: base movement animations, per-movement
 * action overrides, sound names keyed by integer, and movement actions looked up by string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using Action = System.Action;

namespace BelroTo.Mod;

internal class WeaponSystem
{
    public List<WeaponStance> Stances = [];
    public Dictionary<MovementAction, AgentAction> MovementAnims = [];
    public Dictionary<MovementAction, Dictionary<AgentAction, AgentAction>> OverrideMovement = [];
    public Dictionary<int, string[]> Sounds = [];
    public Dictionary<string, AgentAction> MovementReference = [];
}
