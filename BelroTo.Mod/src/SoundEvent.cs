/*
 * Wraps an FMOD event description and loads it either at construction or on the first read of
 * Event. On a dedicated server nothing is loaded or stored, so Event stays null. _path holds only
 * a path that has not been loaded yet.
 */
using FMOD;
using FMOD.Studio;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

/// <summary>
/// Abstracts an FMOD event to have to deal with less complexity
/// </summary>
public class SoundEvent
{
    private EventDescription _event;
    public EventDescription Event
    {
        get
        {
            if (_event == null && _path != null)
            {
                LoadEvent(_path);
            }
            return _event;
        }
    }
    public int Id;

    public SoundChannels ChannelGroup;
    public bool PrivateChannel;
    public int Channel = -1;
    public string _path;

    public SoundEvent(string path, bool preload)
    {
        if (Game.IsDedicatedServer)
        {
            return;
        }
        if (preload)
        {
            LoadEvent(path);
        }
        else
        {
            _path = path;
        }
    }

    private void LoadEvent(string path)
    {
        if (path == null)
        {
            return;
        }
        _event = SoundSystem.GetEvent(path);
        // Clearing the path stops Event from trying again, even when GetEvent returned null.
        _path = null;
    }
}
