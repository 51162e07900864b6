/*
 * Plain value describing one message field: its name, its CLR type, a bit width (0 unless given),
 * which Mandatory case applies (All by default) and an offset (0 by default).
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public struct NetmsgElement
    {
        public enum Mandatory
        {
            All,
            ToClient,
            ToServer
        }

        public string Name;
        public Type Type;
        public byte Bits;
        public Mandatory Optional;
        public int Offset;

        public NetmsgElement(string name, Type type, byte bits = 0, Mandatory optional = Mandatory.All, int offset = 0)
        {
            Name = name;
            Type = type;
            Bits = bits;
            Optional = optional;
            Offset = offset;
        }
    }
}
