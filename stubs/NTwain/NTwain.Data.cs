// Plain stand-in for the NTwain TWAIN library, which NuGet does not serve here: the data types that
// Scanner, ScannerManager and Cap use. No TWAIN driver is reached through it.
using System;
using System.Reflection;

namespace NTwain.Data
{
    public enum ReturnCode { Success, Failure }

    public enum DataGroups { Image }

    public enum SupportedSize { A4, A3 }

    public enum PixelType { Gray, RGB }

    public enum BoolType { False, True }

    public enum Duplex { None, OnePass, TwoPass }

    public enum XferMech { Native }

    public enum FilterType { None }

    public enum BlankPage { Disable = -2 }

    public enum QuerySupports { None = 0, Get = 1, Set = 2 }

    public enum CapabilityId
    {
        CapXferCount, CapDuplex, CapDuplexEnabled, ICapXferMech, ICapSupportedSizes, ICapPixelType,
        ICapXResolution, ICapYResolution, ICapAutomaticBorderDetection, ICapAutomaticDeskew
    }

    /// <summary>
    /// TWAIN's fixed-point number: a whole part and a fraction in 1/65536.
    /// </summary>
    public struct TWFix32
    {
        public short Whole;
        public ushort Fraction;

        public static explicit operator TWFix32(float value)
        {
            var whole = (short)Math.Floor(value);
            return new TWFix32 { Whole = whole, Fraction = (ushort)Math.Round((value - whole) * 65536.0) };
        }

        public static explicit operator TWFix32(double value)
        {
            return (TWFix32)(float)value;
        }

        public static explicit operator float(TWFix32 value)
        {
            return value.Whole + value.Fraction / 65536f;
        }
    }

    public class TWVersion
    {
        public string Info { get; set; }
    }

    /// <summary>
    /// The application's identity towards the TWAIN manager.
    /// </summary>
    public class TWIdentity
    {
        public static TWIdentity CreateFromAssembly(DataGroups supportedGroups, Assembly assembly)
        {
            return new TWIdentity();
        }
    }
}
