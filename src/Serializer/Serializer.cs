/*
 * Declares the vocabulary for describing binary layouts. The q enum names each encoding kind:
 * bytes, bit runs, multi-byte integers, dates, nullable values, nested structs and byte runs. The
 * w and enAttribute property attributes attach an encoding and its parameters to a property.
 */
using System;

namespace Serializer
{
    public enum q
    {
        BooleanBit,
        BooleanByte,
        Byte,
        Integer2,
        Bits4,
        DateTime01012001,
        Double,
        NullableDateTime01012001,
        Integer3,
        Integer4,
        ReservedBytes,
        Struct,
        Bytes,
        Length2AndBytes,
        NullableDouble,
        NullableInt,
        Bits2,
        Bits1,
        Float,
        NullableFloat,
        Bits3,
        Bits6,
    }

    public struct templ
    {
        public q q;
        public uint i;
    }

    [AttributeUsage(System.AttributeTargets.Property)]
    public class w : System.Attribute
    {
        public q q;
        public uint def;

        /// <summary>
        /// defx defaults to 0, so [w(q.Byte)] gets def 0, while ReservedBytes and counted Bytes
        /// pass their count here.
        /// </summary>
        public w(q nq, uint defx = 0)
        {
            this.q = nq;
            def = defx;
        }
    }

    public delegate byte[] CustomDef(byte[] val);

    public enum enLength
    {
        length1,
        length2,
        bytesN
    }

    public delegate byte[] CustomWayForSerializeArray();

    [AttributeUsage(System.AttributeTargets.Property)]
    public class enAttribute : System.Attribute
    {
        public enLength enLengthz;
        public CustomWayForSerializeArray CustomWayForSerializeArrayz;
        public int nDeserializationTime;
    }
}
