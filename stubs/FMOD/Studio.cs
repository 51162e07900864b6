// Stand-in for the FMOD Studio API (not served by any registry): a sound device that plays
// nothing. Banks are binary art that is not authored, so loading a bank only registers its path,
// and any event path gives a description whose getPath returns that path. Instances keep what the
// code reads back: playback state (started ones play until stopped), volume, parameter values.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum INITFLAGS
    {
        NORMAL = 0x0,
        LIVEUPDATE = 0x1
    }

    public enum LOAD_BANK_FLAGS
    {
        NORMAL = 0x0
    }

    public enum STOP_MODE
    {
        IMMEDIATE,
        ALLOWFADEOUT
    }

    public enum PLAYBACK_STATE
    {
        STOPPED,
        STARTING,
        PLAYING,
        SUSTAINING,
        STOPPING
    }

    public enum EVENT_PROPERTY
    {
        CHANNELPRIORITY
    }

    public struct _3D_ATTRIBUTES
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    public struct CPU_USAGE
    {
        public float dspUsage;
        public float studioUsage;
    }

    public class System
    {
        private readonly FMOD.System _lowLevel = new FMOD.System();
        private readonly Dictionary<string, Bank> _banks = new Dictionary<string, Bank>();
        private readonly Dictionary<string, EventDescription> _events = new Dictionary<string, EventDescription>();

        private System()
        {
        }

        public static RESULT create(out System studiosystem)
        {
            studiosystem = new System();
            return RESULT.OK;
        }

        public RESULT initialize(int maxchannels, INITFLAGS studioFlags, FMOD.INITFLAGS flags, IntPtr extradriverdata)
        {
            _lowLevel.Flags = flags;
            return RESULT.OK;
        }

        public RESULT getLowLevelSystem(out FMOD.System system)
        {
            system = _lowLevel;
            return RESULT.OK;
        }

        public RESULT loadBankFile(string name, LOAD_BANK_FLAGS flags, out Bank bank)
        {
            if (!_banks.TryGetValue(name, out bank))
            {
                bank = new Bank();
                _banks.Add(name, bank);
            }
            return RESULT.OK;
        }

        public RESULT getEvent(string path, out EventDescription _event)
        {
            if (path == null)
            {
                _event = null;
                return RESULT.ERR_INVALID_PARAM;
            }
            if (!_events.TryGetValue(path, out _event))
            {
                _event = new EventDescription(this, path);
                _events.Add(path, _event);
            }
            return RESULT.OK;
        }

        public RESULT setListenerAttributes(int listener, _3D_ATTRIBUTES attributes)
        {
            return RESULT.OK;
        }

        public RESULT getCPUUsage(out CPU_USAGE usage)
        {
            // Nothing is mixed or streamed, so no time is spent.
            usage = default(CPU_USAGE);
            return RESULT.OK;
        }

        /// <summary>
        /// State changes of this stand-in take effect when called, so there is nothing to process.
        /// </summary>
        public RESULT update()
        {
            return RESULT.OK;
        }

        public RESULT release()
        {
            _banks.Clear();
            _events.Clear();
            return RESULT.OK;
        }

        internal bool SilentBecomesVirtual
        {
            get { return (_lowLevel.Flags & FMOD.INITFLAGS.VOL0_BECOMES_VIRTUAL) != 0; }
        }
    }

    public class Bank
    {
        internal Bank()
        {
        }
    }

    public class EventDescription
    {
        private readonly System _system;
        private readonly string _path;
        private readonly List<EventInstance> _instances = new List<EventInstance>();

        internal EventDescription(System system, string path)
        {
            _system = system;
            _path = path;
        }

        internal System StudioSystem
        {
            get { return _system; }
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance(this);
            _instances.Add(instance);
            return RESULT.OK;
        }

        public RESULT getPath(out string path)
        {
            path = _path;
            return RESULT.OK;
        }

        public RESULT getInstanceList(out EventInstance[] array)
        {
            array = _instances.ToArray();
            return RESULT.OK;
        }

        /// <summary>
        /// The event's content is not known, so no event ends by itself: each plays until stopped.
        /// </summary>
        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = false;
            return RESULT.OK;
        }

        internal void Remove(EventInstance instance)
        {
            _instances.Remove(instance);
        }
    }

    public class EventInstance
    {
        private readonly EventDescription _description;
        private readonly Dictionary<string, ParameterInstance> _parameters = new Dictionary<string, ParameterInstance>();
        private PLAYBACK_STATE _state = PLAYBACK_STATE.STOPPED;
        private float _volume = 1f;
        private bool _released;

        internal EventInstance(EventDescription description)
        {
            _description = description;
        }

        public RESULT start()
        {
            _state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        /// <summary>
        /// Nothing sounds, so a fade-out ends at once like an immediate stop. A released instance
        /// is destroyed once stopped.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            _state = PLAYBACK_STATE.STOPPED;
            if (_released)
            {
                _description.Remove(this);
            }
            return RESULT.OK;
        }

        /// <summary>
        /// The instance is destroyed when it stops, at once if it is not playing.
        /// </summary>
        public RESULT release()
        {
            _released = true;
            if (_state == PLAYBACK_STATE.STOPPED)
            {
                _description.Remove(this);
            }
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = _state;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            _volume = volume;
            return RESULT.OK;
        }

        public RESULT isVirtual(out bool virtualState)
        {
            virtualState = _state == PLAYBACK_STATE.PLAYING && _volume == 0f && _description.StudioSystem.SilentBecomesVirtual;
            return RESULT.OK;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            return RESULT.OK;
        }

        public RESULT set3DAttributes(_3D_ATTRIBUTES attributes)
        {
            return RESULT.OK;
        }

        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            if (name == null)
            {
                instance = null;
                return RESULT.ERR_INVALID_PARAM;
            }
            if (!_parameters.TryGetValue(name, out instance))
            {
                instance = new ParameterInstance();
                _parameters.Add(name, instance);
            }
            return RESULT.OK;
        }
    }

    public class ParameterInstance
    {
        private float _value;

        internal ParameterInstance()
        {
        }

        public RESULT setValue(float value)
        {
            _value = value;
            return RESULT.OK;
        }
    }
}
