// Stand-in for the FMOD low-level API (not served by any registry): a sound device that plays
// nothing. Every call answers RESULT.OK and keeps the values set on it; the master group meters
// silence on a stereo output.
using System;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_PARAM
    }

    [Flags]
    public enum INITFLAGS
    {
        _3D_RIGHTHANDED = 0x1,
        CHANNEL_LOWPASS = 0x2,
        CHANNEL_DISTANCEFILTER = 0x4,
        VOL0_BECOMES_VIRTUAL = 0x8,
        GEOMETRY_USECLOSEST = 0x10
    }

    public enum DEBUG_FLAGS
    {
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public static class Error
    {
        public static string String(RESULT errcode)
        {
            switch (errcode)
            {
                case RESULT.OK:
                    return "No errors.";
                case RESULT.ERR_INVALID_PARAM:
                    return "An invalid parameter was passed to this function.";
                default:
                    return errcode.ToString();
            }
        }
    }

    public static class Memory
    {
        /// <summary>
        /// The stand-in allocates no native memory, so both counts are zero.
        /// </summary>
        public static RESULT GetStats(out int currentalloced, out int maxalloced)
        {
            currentalloced = 0;
            maxalloced = 0;
            return RESULT.OK;
        }
    }

    public class System
    {
        private readonly ChannelGroup _master = new ChannelGroup();

        internal System()
        {
        }

        internal INITFLAGS Flags { get; set; }

        public RESULT getMasterChannelGroup(out ChannelGroup channelgroup)
        {
            channelgroup = _master;
            return RESULT.OK;
        }

        public RESULT set3DSettings(float dopplerscale, float distancefactor, float rolloffscale)
        {
            return RESULT.OK;
        }
    }

    public class ChannelGroup
    {
        private readonly DSP _head = new DSP();
        private float _volume = 1f;

        internal ChannelGroup()
        {
        }

        /// <summary>
        /// Index 0 is the head of the group's DSP chain, the only unit of this stand-in.
        /// </summary>
        public RESULT getDSP(int index, out DSP dsp)
        {
            if (index != 0)
            {
                dsp = null;
                return RESULT.ERR_INVALID_PARAM;
            }
            dsp = _head;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            _volume = volume;
            return RESULT.OK;
        }

        public RESULT set3DConeSettings(float insideconeangle, float outsideconeangle, float outsidevolume)
        {
            return RESULT.OK;
        }

        public RESULT set3DSpread(float angle)
        {
            return RESULT.OK;
        }
    }

    public class DSP
    {
        private const int OutputChannels = 2;

        internal DSP()
        {
        }

        /// <summary>
        /// Nothing is mixed, so both meters read silence on every output channel.
        /// </summary>
        public RESULT getMeteringInfo(DSP_METERING_INFO inputInfo, DSP_METERING_INFO outputInfo)
        {
            foreach (DSP_METERING_INFO info in new[] { inputInfo, outputInfo })
            {
                if (info != null)
                {
                    info.numchannels = OutputChannels;
                    info.rmslevel = new float[OutputChannels];
                }
            }
            return RESULT.OK;
        }
    }

    public class DSP_METERING_INFO
    {
        public int numchannels;
        public float[] rmslevel = new float[0];
    }
}
