using Autodesk.Revit.DB;
using static REX.Common.REXExtensionData;
using static REX.Common.REXSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace REX.Common
{
  /// <summary>
  /// Helper class which simplifies the serialization process.
  /// </summary>
  public class REXSerializationHelper
  {
    /// <summary>
    /// Override method for save data
    /// </summary>
    /// <param name="Data">BinaryWriter</param>
    /// <returns>always true</returns>
    public virtual bool OnSave(ref BinaryWriter Data, DataOperationType Operation, DataMode DataModeSet)
    {
      // Subclasses write their own data here; the base writes nothing and reports success.
      return true;
    }

    /// <summary>
    /// Override method for load data
    /// </summary>
    /// <param name="Data">BinaryReader</param>
    /// <returns>always true</returns>
    public virtual bool OnLoad(ref BinaryReader Data, DataOperationType Operation, DataMode DataModeSet)
    {
      // Subclasses read their data back in the same order it was written by OnSave.
      return true;
    }

    /// <summary>
    /// Save data
    /// NOTE! Convert string to current Encoding(ANSI or UNICODE) if need
    /// Save with NextData index
    /// </summary>
    /// <param name="ToString">Result as String[]</param>
    /// <returns></returns>
    public Boolean SaveToStringEx(ref string[] ToString, DataOperationType Operation)
    {
      return SaveToStringEx(ref ToString, Operation, DataMode.ModeObject);
    }

    /// <summary>
    /// Save data
    /// NOTE! Convert string to current Encoding(ANSI or UNICODE) if need
    /// Save with NextData index
    /// </summary>
    /// <param name="ToString">Result as String[]</param>
    /// <returns></returns>
    public Boolean SaveToStringEx(ref string[] ToString, DataOperationType Operation, DataMode DataModeSet)
    {
      //Create Binary file
      BinaryWriter Data = REXSerialization.CreateBinaryWriter();

      //Save data
      Boolean Res = OnSave(ref Data, Operation, DataModeSet);

      //Get Data from Binary file
      REXSerialization.SaveToString(ref ToString, Data);

      //Close binary file
      Data.Close();

      //Return result
      return Res;
    }

    /// <summary>
    /// Load data
    /// NOTE! Convert string to current Encoding(ANSI or UNICODE) if need
    /// </summary>
    /// <param name="FromString">Data as String[]</param>
    /// <returns></returns>
    public Boolean LoadFromStringEx(ref string[] FromString, DataOperationType Operation)
    {
      return LoadFromStringEx(ref FromString, Operation, DataMode.ModeObject);
    }

    /// <summary>
    /// Load data
    /// NOTE! Convert string to current Encoding(ANSI or UNICODE) if need
    /// </summary>
    /// <param name="FromString">Data as String[]</param>
    /// <returns></returns>
    public Boolean LoadFromStringEx(ref string[] FromString, DataOperationType Operation, DataMode DataModeSet)
    {
      //Create Binary file
      BinaryReader Data = REXSerialization.CreateBinaryReader(ref FromString);
      // A null reader means the chunks could not be turned into a stream, so nothing is loaded.
      if (Data == null)
        return false;

      //Load data
      Boolean Res = OnLoad(ref Data, Operation, DataModeSet);

      //Close binary file
      Data.Close();

      //Return result
      return Res;
    }

    /// <summary>
    /// Save data as a string[], gets all objects data
    /// Save with NextData index
    /// </summary>
    /// <param name="ToString">Result as String[]</param>
    /// <returns>returns true if found data, false else or data not found</returns>
    public Boolean SaveToString(ref string[] ToString, DataOperationType Operation)
    {
      return SaveToString(ref ToString, Operation, DataMode.ModeObject);
    }

    /// <summary>
    /// Save data as a string[], gets all objects data
    /// Save with NextData index
    /// </summary>
    /// <param name="ToString">Result as String[]</param>
    /// <returns>returns true if found data, false else or data not found</returns>
    public Boolean SaveToString(ref string[] ToString, DataOperationType Operation, DataMode DataModeSet)
    {
      // The writer goes to memory so all saved bytes can be Base64 encoded as one block after
      // OnSave returns.
      MemoryStream ms = new MemoryStream();
      BinaryWriter Data = new BinaryWriter(ms);

      //Save data
      Boolean Res = OnSave(ref Data, Operation, DataModeSet);

      //Get Data from Binary file
      List<string> ToStringRes = new List<string>();
      // When OnSave fails the output array is empty rather than holding partial data.
      if (Res)
      {
        //Convert Data from binary to System string 
        char[] strAsChar = new Base64Encoder(ms.ToArray()).GetEncoded();

        //Prepare string & split it in few parts, each of them has 2147483646 characters
        if (strAsChar.Length > 2147483646)
        {
          //Split data by 2147483646 symbols
          int i = 0;
          // Chunks hold 2147483646 characters each; for example 2147483650 characters give one
          // full chunk and a last chunk of 4.
          while (i + 2147483646 < strAsChar.Length)
          {
            ToStringRes.Add(new string(strAsChar, i, 2147483646));
            i += 2147483646;
          }

          //Add last data
          if (i < strAsChar.Length)
            ToStringRes.Add(new string(strAsChar, i, strAsChar.Length - i));
        }
        else
        {
          //Return data
          ToStringRes.Add(new string(strAsChar));
        }
      }

      //Returns as string[]
      ToString = ToStringRes.ToArray();

      //Close binary file
      Data.Close();

      //Return result
      return Res;
    }

    /// <summary>
    /// Load data as a string[], set all objects data
    /// </summary>
    /// <param name="FromString">Data as String[]</param>
    /// <returns>returns true if found data, false else or data not found</returns>
    public Boolean LoadFromString(ref string[] FromString, DataOperationType Operation)
    {
      return LoadFromString(ref FromString, Operation, DataMode.ModeObject);
    }

    /// <summary>
    /// Load data as a string[], set all objects data
    /// </summary>
    /// <param name="FromString">Data as String[]</param>
    /// <returns>returns true if found data, false else or data not found</returns>
    public Boolean LoadFromString(ref string[] FromString, DataOperationType Operation, DataMode DataModeSet)
    {
      //Convert from string[] to System string
      List<char> charSaveStr = new List<char>();
      // Chunks are joined in array order before decoding, so their order must match the order
      // SaveToString produced.
      for (int i = 0; i < FromString.Length; ++i)
      {
        List<char> currStr = new List<char>(FromString[i].ToCharArray());
        charSaveStr.AddRange(currStr);
      }

      //Load data
      // The decoded bytes must follow the layout the matching OnSave wrote, or OnLoad reads
      // misaligned values.
      MemoryStream ms = new MemoryStream(new Base64Decoder(charSaveStr.ToArray()).GetDecoded());
      BinaryReader Data = new BinaryReader(ms);

      //Load data
      Boolean Res = OnLoad(ref Data, Operation, DataModeSet);

      //Close binary file
      Data.Close();

      //Return result
      return Res;
    }
  }
}
