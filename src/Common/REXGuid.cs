/*
 * Builds GUIDs whose first eight-hex-digit group carries data while the other groups come from
 * another GUID: NewGuid zeroes that group, SetDataToGuid packs four numeric fields into it, and
 * GetDataFromGuid reads them back from the same positions.
 */
using System;
using REX.Common.Revit.Storage;

namespace REX.Common
{
    public static class REXGuid
    {
        public const long BaseGuid = 0;
        public const long ExtensibleStorageGuid = 1;

        public static Guid NewGuid()
        {
            return NewGuid(Guid.NewGuid());
        }

        public static Guid NewGuid(Guid guid)
        {
            // Substring(9) drops the first group and its hyphen from the default 8-4-4-4-12 text
            // form, so the result keeps the other groups and starts with eight zeros.
            return new Guid("00000000" + "-" + guid.ToString().Substring(9));
        }

        public static Guid SetDataToGuid(Guid guid, long type, long majorInfo, long minorInfo, long version)
        {
            if (type > 0xF)
            {
                throw new Exception("type has to be smaller than 16");
            }
            if (majorInfo > 0xFF)
            {
                throw new Exception("majorInfo has to be smaller than 256");
            }
            if (minorInfo > 0xFF)
            {
                throw new Exception("minorInfo has to be smaller than 256");
            }
            if (version > 0xFFF)
            {
                throw new Exception("version has to be smaller than 4095");
            }

            // The widths 1+2+2+3 exactly fill the eight hex digits of the first group; for example
            // type 1, majorInfo 10, minorInfo 2, version 5 give "10A02005".
            string st1 = string.Format("{0:X1}", type);
            string st2 = string.Format("{0:X2}", majorInfo);
            string st3 = string.Format("{0:X2}", minorInfo);
            string st4 = string.Format("{0:X3}", version);

            return new Guid(st1 + st2 + st3 + st4 + "-" + guid.ToString().Substring(9));
        }
        public static void GetDataFromGuid(Guid guid, out long type, out long majorInfo, out long minorInfo, out long version)
        {
            // Reads the digit positions SetDataToGuid writes; a GUID from NewGuid decodes to all
            // zeros.
            string stGuid = guid.ToString();
            string st1 = stGuid.Substring(0, 1);
            string st2 = stGuid.Substring(1, 2);
            string st3 = stGuid.Substring(3, 2);
            string st4 = stGuid.Substring(5, 3);

            type = Convert.ToInt64(st1, 16);
            majorInfo = Convert.ToInt64(st2, 16);
            minorInfo = Convert.ToInt64(st3, 16);
            version = Convert.ToInt64(st4, 16);
        }
    }
}
