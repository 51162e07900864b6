/*
 * Declares a notification callback with a title, a message and an optional onClosed action that
 * defaults to null.
 */
using System;
namespace BelroTo.Mod.Systems.BattleScheduler
{
    public delegate void NotificationDelegate(string title, string message, Action onClosed = null);
}
