/*
 * Pairs a set of rule values with the sound events they select and renders the pair as text. Rule
 * keys go through SoundRules.GetDescriptiveRulePair and are printed as quoted key/value pairs,
 * followed by " => " and the event paths joined by "|". The internal overload also compares each
 * rule with another entry's rules and inserts inline marker sequences for matches, mismatches and
 * validity.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

public struct SoundRuleEntry(List<SoundEvent> soundEvent) {
    public Dictionary<SoundRules.RuleTypes, int> Rule = new Dictionary<SoundRules.RuleTypes, int>();
    public List<SoundEvent> SoundEvent = soundEvent;

    public override string ToString() {
        List<string> paths = new List<string>();
        foreach (SoundEvent sound in SoundEvent) {
            // Every event is queried here, including ones whose Event is null; only the comparing
            // overload skips those.
            sound.Event.getPath(out string path);
            paths.Add(path);
        }

        return string.Join(", ", Rule.Select(SoundRules.GetDescriptiveRulePair).Select((x => $"'{x.Key}':'{x.Value}'"))) +
               " => " +
               string.Join("|", paths);
    }

    /// <summary>
    /// For each rule key that current also has, this adds one marker if the values are equal and
    /// another if they differ, then current's descriptive value in parentheses and a sequence built
    /// from GuiColor.MediumPurple. Keys missing from current get no suffix. valid picks which
    /// marker precedes the path list.
    /// </summary>
    internal string ToString(SoundRuleEntry current, bool valid) {
        List<string> paths = new List<string>();
        foreach (SoundEvent sound in SoundEvent) {
            if (sound.Event == null) {
                continue;
            }

            sound.Event.getPath(out string path);
            paths.Add(path);
        }

        return string.Join(", ", Rule.Select((n) => new { descriptive = SoundRules.GetDescriptiveRulePair(n), values = n })
                                     .Select(x =>
                                                 $"'{x.descriptive.Key}':'{x.descriptive.Value}'" +
                                                 (current.Rule.Keys.Contains(x.values.Key)
                                                      ? $"{(x.values.Value == current.Rule[x.values.Key] ? "\uE0000xFF00FF00\uE000" : "\uE0000xFFFF0000\uE000")}({SoundRules.GetDescriptiveRulePair(current.Rule.First(n => n.Key == x.values.Key)).Value})\uE000{GuiColor.MediumPurple.Value}\uE000"
                                                      : ""))) +
               " => " +
               (valid
                   ? "\uE0000xFF00FF00\uE000"
                   : "\uE0000xFFFF0000\uE000") +
               string.Join("|", paths);
    }
}
