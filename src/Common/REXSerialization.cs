using System;
using System.Collections.Generic;
using System.IO;

namespace REX.Common
{
    /// <summary>
    /// Turns the bytes under a BinaryWriter into Base64 strings and back.
    /// </summary>
    public class REXSerialization
    {
        public static BinaryWriter CreateBinaryWriter()
        {
            return new BinaryWriter(new MemoryStream());
        }

        /// <summary>
        /// Encodes the whole stream under the writer, from its start, into one string.
        /// </summary>
        public static bool SaveToString(ref string[] Strings, BinaryWriter Writer)
        {
            Writer.Flush();
            MemoryStream Mem = new MemoryStream();
            Writer.BaseStream.Position = 0;
            Writer.BaseStream.CopyTo(Mem);
            Strings = new string[] { new string(new Base64Encoder(Mem.ToArray()).GetEncoded()) };
            return true;
        }

        /// <summary>
        /// Joins the strings in order and decodes them; null when they are not Base64.
        /// </summary>
        public static BinaryReader CreateBinaryReader(ref string[] Strings)
        {
            try
            {
                return new BinaryReader(new MemoryStream(new Base64Decoder(string.Concat(Strings).ToCharArray()).GetDecoded()));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static bool SaveToString(ref string[] Strings, ref Dictionary<int, string> Values)
        {
            BinaryWriter Writer = CreateBinaryWriter();
            Writer.Write(Values.Count);
            foreach (KeyValuePair<int, string> Pair in Values)
            {
                Writer.Write(Pair.Key);
                Writer.Write(Pair.Value);
            }
            return SaveToString(ref Strings, Writer);
        }

        /// <summary>
        /// Adds the stored pairs to Values; false when the strings do not hold a map.
        /// </summary>
        public static bool LoadFromString(ref string[] Strings, ref Dictionary<int, string> Values)
        {
            BinaryReader Reader = CreateBinaryReader(ref Strings);
            if (Reader == null)
                return false;

            try
            {
                for (int i = Reader.ReadInt32(); i > 0; i--)
                {
                    Values[Reader.ReadInt32()] = Reader.ReadString();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class Base64Encoder
    {
        private byte[] Source;

        public Base64Encoder(byte[] Input)
        {
            Source = Input;
        }

        public char[] GetEncoded()
        {
            return Convert.ToBase64String(Source).ToCharArray();
        }
    }

    /// <summary>
    /// GetDecoded throws FormatException on text that is not Base64.
    /// </summary>
    public class Base64Decoder
    {
        private char[] Source;

        public Base64Decoder(char[] Input)
        {
            Source = Input;
        }

        public byte[] GetDecoded()
        {
            return Convert.FromBase64CharArray(Source, 0, Source.Length);
        }
    }
}
