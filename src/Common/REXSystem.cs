using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Autodesk.REX.Framework;

namespace REX.Common
{
    /// <summary>
    /// This class is the broker to all things the REX API offers. It has variables and functions to
    /// collect information to exchange data to and to and from different types of document formats
    /// and to save and restore results and data. It also houses collection of classes to 
    /// handle common tasks such as units converstion, deminsion management, creation of file and 
    /// folder name, changing captions and much more.
    ///
    /// The system class is the primary interface to all the features available to you from the API. 
    /// All the calculations and user interaction that does something for the user in a module is in 
    /// the REXExtension class that is generated from REXExtensionTemplate.cs. The control class for 
    /// each API data type, manages the interface of the control window. The system class enables you 
    /// to implement solid design, best practices and consistent coding for all your modules, providing
    /// well organized code for easy maintenance.
    ///
    /// The REXSystem provide file handling, printing in 3 different formats and help functionality, 
    /// and it is incorporating system functionality and everything the user in not allowed to change
    /// to ensure customer support. It provide easy to follow pattern for the developer to simplify 
    /// installation and uninstall.
    ///
    /// The class provide file serialization of all needed data and result to persist the graphical 
    /// user interface and allowing the user to save current state an recruit these at a later session.
    /// Also this ensure that different product lines can read their own data and miss-map them to the
    /// proper graphical control.
    /// </summary>
    public class REXSystem : REXExtensionObject
    {
        /// <summary>
        /// Chooses which part is serialized. Data is always written or read before Results, so a
        /// stream holding both must be read back in that order.
        /// </summary>
        public enum DataOperationType : int
        {
            Data = 0,
            Results = 1,
            All = 2
        }

        public enum SystemMesageType : int
        {
            NewerExtensionData = 0,
            Validity = 1
        }

        /// <summary>
        /// IDMask currently returns 1, which equals this value, so About shows "LevelFree" and
        /// GetCaption never adds a level suffix.
        /// </summary>
        public const int FreeVersion = 1;
        /// <summary>
        /// Marks the start of appended data in MergeStrings. Its length is subtracted from the room
        /// left on a line whenever the first piece is appended.
        /// </summary>
        private const string StringDataSeparator = "<@#SEP#@>";

        private REXUnits UnitsRef;
        private REXRegionalSettings RegionalSettingsRef;
        private REXPreferences PreferencesRef;
        private REXManager ManagerRef;

        /// <summary>
        /// This may be null. Level, LevelRSA, Help and About check it first, but other members
        /// dereference it directly.
        /// </summary>
        private Autodesk.REX.Framework.IREXSystem SystemObject;
        /// <summary>
        /// This is the path of the last successful SaveToFile, or "" when there is none.
        /// SaveToTempFile and SaveToFile(Select, SelectIfNoFile) use it to overwrite that file
        /// instead of creating a new one.
        /// </summary>
        private string FullPathData;

        /// <summary>
        /// This is created lazily on the first push. Pop and Clear treat a null stack the same as
        /// an empty one.
        /// </summary>
        private Stack<MemoryStream> DataStack;

        /// <summary>
        /// </summary>
        /// <param name="Ext"></param>
        public REXSystem(REXExtension Ext)
            : base(Ext)
        {
            UnitsRef = new REXUnits(Ext);
            RegionalSettingsRef = new REXRegionalSettings(Ext);
            PreferencesRef = new REXPreferences(Ext);
            ManagerRef = new REXManager(Ext);

            // The wrappers are created first and then bound to the engine objects. The regional
            // settings are bound last because they are reached through the preferences object set
            // just before.
            UnitsRef.UnitsBase = Ext.ThisApplication.Context2.Engine.Units;

            PreferencesRef.PreferencesBase = Ext.ThisApplication.Context2.Engine.Preferences;

            ManagerRef.ManagerBase = Ext.ThisApplication.Context2.Engine.Manager;

            RegionalSettingsRef.RegionalSettingsBase = (IREXRegionalSettings2)PreferencesRef.PreferencesBase2.RegionalSettings;

            SystemObject = Ext.ThisApplication.Context2.Engine.System;

            FullPathData = "";
        }

        /// <summary>
        /// Property to access current level of the technology the extension is running in
        /// </summary>
        public Autodesk.REX.Framework.REXLevel Level
        {
            get
            {
                if (SystemObject == null)
                {
                    return Autodesk.REX.Framework.REXLevel.Error;
                }

                // The level query depends on the host. Revit asks by ID plus the level name, RSA
                // uses LevelRSA, and any other host reports Error.
                if (ThisExtension.ExtensionContext.Control.LevelType == REXExtensionContext.REXLevelType.Revit)
                {
                    // The key is the ID, a tab, then the extension name. With offset 0 and mask 1
                    // this gives "1\t<name>".
                    return SystemObject.Modules.Level(ID + "\t" + ThisExtension.OnGetExtensionName(REXExtensionNameContext.Level));
                }
                else if (ThisExtension.ExtensionContext.Control.LevelType == REXExtensionContext.REXLevelType.RSA)
                {
                    return LevelRSA;
                }
                
                return Autodesk.REX.Framework.REXLevel.Error;
            }
        }

        /// <summary>
        /// Property to access current level of the RSA technology the extension is running in
        /// </summary>
        public Autodesk.REX.Framework.REXLevel LevelRSA
        {
            get
            {
                if (SystemObject == null)
                {
                    return Autodesk.REX.Framework.REXLevel.Error;
                }

                // RSA keys have the form "@", tab, ID, tab, for example "@\t1\t".
                return SystemObject.Modules.Level("@" + "\t" + ID + "\t");
            }
        }

        /// <summary>
        /// Remove all eventual temporary data files created during previous operations
        /// </summary>
        public void RemoveTempFiles()
        {
            // Find the location where to save data files for the current user
            REXEnvironment AppEnv = new REXEnvironment(REXConst.ENG_DedicatedVersionName);
            // Only this extension's numbered "<name>.<n>.rxd" files written by SaveToTempFile
            // match. The plain "<name>.rxd" standard file is kept.
            string[] Files = System.IO.Directory.GetFiles(AppEnv.GetUserLocation(), ThisExtension.OnGetExtensionName(REXExtensionNameContext.FileName) + ".*.rxd");
            if (Files != null)
            {
                foreach (string file in Files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Save data to temporary data file
        /// </summary>
        /// <returns>The full path and file name for the temporary data file</returns>
        public string SaveToTempFile()
        {
            string LoadedPath = FullPathData;

            // Check if there were a loaded file that is not temporary
            // if so overwrite that file
            REXEnvironment AppEnv = new REXEnvironment(REXConst.ENG_DedicatedVersionName);

            // When a file was already saved or loaded, it is overwritten in place. A numbered temp
            // file is created only if there is no such file or the overwrite fails.
            if (LoadedPath != "")
            {
                if (SaveToFile(LoadedPath))
                {
                    return LoadedPath;
                }
            }

            // Look for a name that does not exist for the temporary file number
            int j = 0;
            // Find the location where to save data files for the current user
            String FullPath = AppEnv.GetUserLocation() + "\\" + ThisExtension.OnGetExtensionName(REXExtensionNameContext.FileName) + "." + j.ToString() + ".rxd";

            // The first candidate uses 0, and inside the loop the number is used before it is
            // incremented. If "<name>.0.rxd" exists, the next name tried is still .0, then .1, and
            // so on.
            while (File.Exists(FullPath))
            {
                FullPath = AppEnv.GetUserLocation() + "\\" + ThisExtension.OnGetExtensionName(REXExtensionNameContext.FileName) + "." + j.ToString() + ".rxd";
                j++;
            }

            // Temporary file name was found save to the specified file
            if (!SaveToFile(FullPath, DataOperationType.All))
            {
                FullPath = "";
            }

            // SaveToFile(path) sets FullPathData when it succeeds. Restoring it here means a temp
            // save does not become the file that later saves overwrite.
            FullPathData = LoadedPath;

            return FullPath;
        }

        /// <summary>
        /// Save the data to a file if so specified by Select
        /// </summary>
        /// <param name="Select">If set to true a file name will be asked for and stuff</param>
        /// <returns></returns>
        public bool SaveToFile(bool Select)
        {
            return SaveToFile(Select, false);
        }
        
        /// <summary>
        /// Save the data to a file if so specified by Select
        /// </summary>
        /// <param name="Select">If set to true a file name will be asked for and stuff</param>
        /// <param name="SelectIfNoFile">If set to true and file exist that file will be overwritten else name will be asked for</param>
        /// <returns></returns>
        public bool SaveToFile(bool Select, bool SelectIfNoFile)
        {
            #region Get Full Path
            // Check if a file should be opened or if the user should select the file
            string FullPath = "";

            // With SelectIfNoFile set, the Select argument is replaced: the dialog opens only when
            // nothing has been saved yet, and otherwise the known file is overwritten silently.
            if (SelectIfNoFile)
            {
                if (FullPathData == "")
                {
                    Select = true;
                }
                else
                {
                    FullPath = FullPathData;
                    Select = false;
                }
            }

            // Find the location where to open data files for the current user
            REXEnvironment AppEnv = new REXEnvironment(REXConst.ENG_DedicatedVersionName);

            if (Select)
            {
                SaveFileDialog SaveFileDlg = new SaveFileDialog();

                SaveFileDlg.Filter = SystemObject.Resources.Text("REXFileFilter");
                SaveFileDlg.InitialDirectory = AppEnv.GetDocumentsLocation();
                SaveFileDlg.FileName = ThisExtension.OnGetText("REX_ModuleDescription");

                int i = 1;
                // This suggests a name that is not taken, for example "Desc", then "Desc 1", "Desc
                // 2", and so on. It only checks the initial folder.
                while ((File.Exists(Path.Combine(SaveFileDlg.InitialDirectory, SaveFileDlg.FileName + ".rxd"))))
                {
                    SaveFileDlg.FileName = ThisExtension.OnGetText("REX_ModuleDescription") + " " + i.ToString();
                    i = i + 1;
                }

                if (SaveFileDlg.ShowDialog(ThisExtension.GetControl()) == DialogResult.OK)
                {
                    FullPath = SaveFileDlg.FileName;

                    String FullPathFolder = Path.GetDirectoryName(FullPath);
                    // The chosen folder is stored without a trailing backslash so the next dialog
                    // opens there.
                    if (FullPathFolder.EndsWith("\\"))
                    {
                        FullPathFolder = FullPathFolder.Remove(FullPathFolder.Length - 1);
                    }

                    AppEnv.SetDocumentsLocation(FullPathFolder);
                }
                else
                {
                    return false;
                }
            }
            else if (FullPath == "")
            {
                // Standard file location
                FullPath = AppEnv.GetUserLocation() + "\\" + ThisExtension.OnGetExtensionName(REXExtensionNameContext.FileName) + ".rxd";
            }
            #endregion

            #region Save
            bool Ok = SaveToFile(FullPath);
            #endregion

            #region Identify Window with the right file name
            if (ThisContext.Control.ControlMode != REXControlMode.HiddenMode)
            {
                if (Ok)
                {
                    // The caption is changed only when the user picked the file in the dialog.
                    // Silent overwrites and standard-location saves keep the current title.
                    if (Select)
                    {
                        if (FullPath != "" && FullPath != null)
                        {
                            String s = ThisExtension.GetForm().Text;

                            // This strips an earlier " - [file]" suffix before adding the new one.
                            int i = s.IndexOf(" - [");

                            if (i > 0)
                            {
                                s = s.Substring(0, i);
                            }

                            s = s + " - [" + Path.GetFileName(FullPath) + "]";

                            ThisExtension.GetForm().Text = s;
                        }
                    }
                }
            }
            #endregion

            return Ok;
        }

        /// <summary>
        /// Load the data from a file if so specified by Select
        /// </summary>
        /// <param name="Select">If set to true a file name will be asked for and stuff</param>
        /// <returns></returns>
        public bool LoadFromFile(bool Select)
        {
            string FullPath;

            // Find the location where to open data files for the current user
            REXEnvironment AppEnv = new REXEnvironment(REXConst.ENG_DedicatedVersionName);

            if (Select)
            {

                OpenFileDialog OpenFileDlg = new OpenFileDialog();

                OpenFileDlg.Filter = SystemObject.Resources.Text("REXFileFilter");
                OpenFileDlg.InitialDirectory = AppEnv.GetDocumentsLocation();

                if (OpenFileDlg.ShowDialog(ThisExtension.GetControl()) == DialogResult.OK)
                {
                    FullPath = OpenFileDlg.FileName;

                    String FullPathFolder = Path.GetDirectoryName(FullPath);
                    if (FullPathFolder.EndsWith("\\"))
                    {
                        FullPathFolder = FullPathFolder.Remove(FullPathFolder.Length - 1);
                    }

                    AppEnv.SetDocumentsLocation(FullPathFolder);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Standard file location
                FullPath = AppEnv.GetUserLocation() + "\\" + ThisExtension.OnGetExtensionName(REXExtensionNameContext.FileName) + ".rxd";
            }

            return LoadFromFile(FullPath);
        }

        /// <summary>
        /// Save the data using a binary writer
        /// </summary>
        /// <param name="FullPath"></param>
        /// <returns></returns>
        public bool SaveToFile(string FullPath)
        {
            return SaveToFile(FullPath, DataOperationType.All);
        }

        /// <summary>
        /// Save the data and results using a binary writer
        /// </summary>
        /// <param name="FullPath"></param>
        /// <param name="Operation">Sets what data will be saved, data, resuts or both all</param>
        /// <returns></returns>
        public bool SaveToFile(string FullPath, DataOperationType Operation)
        {
            if (FullPath == "")
            {
                return false;
            }
            
            // The extension can veto the save. In that case no file is created or truncated.
            if (!ThisExtension.OnDataSave())
            {
                return false;
            }

            BinaryWriter BinWriter = null;

            try
            {
                // FileMode.Create truncates an existing file. Only opening the file is guarded,
                // and the message box shows the exception text.
                BinWriter = new BinaryWriter(File.Open(FullPath, FileMode.Create));
            }
            catch (Exception ex)
            {
                ThisExtension.ShowMessageBox(ex.Message);
                return false;
            }

            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Save(ref BinWriter, REXExtensionData.DataMode.ModeFile);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Save(ref BinWriter, REXExtensionData.DataMode.ModeFile);
                }
            }

            // The file is closed whatever the Save calls returned, so a failed save leaves a
            // partly written file on disk.
            BinWriter.Close();

            if (Ok)
            {
                FullPathData = FullPath;
            }

            // The extension is notified of the outcome on both success and failure, but not on an
            // empty path, a veto, or an open error.
            ThisExtension.OnDataSaved(Ok);

            return Ok;
        }

        /// <summary>
        /// Load the data using a binary writer
        /// </summary>
        /// <param name="FullPath"></param>
        /// <returns></returns>
        public bool LoadFromFile(string FullPath)
        {
            return LoadFromFile(FullPath, DataOperationType.All);
        }

        /// <summary>
        /// Load the data and results using a binary writer
        /// </summary>
        /// <param name="FullPath"></param>
        /// <param name="Operation">Sets what data will be loaded, data, resuts or both all</param>
        /// <returns></returns>
        public bool LoadFromFile(string FullPath, DataOperationType Operation)
        {
            if (FullPath == "")
            {
                return false;
            }

            // A missing file fails quietly with false and no message, unlike a save.
            if (File.Exists(FullPath) == false)
            {
                return false;
            }
            
            if (!ThisExtension.OnDataLoad())
            {
                return false;
            }

            // This opens the file read-only. The Data and Results load calls must consume the
            // stream in the same order that SaveToFile wrote it.
            BinaryReader BinReader = new BinaryReader(File.Open(FullPath, FileMode.Open, FileAccess.Read));
            bool Ok = true;

            try
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
                {
                    Ok = ThisExtension.GetData().Load(ref BinReader, REXExtensionData.DataMode.ModeFile);
                }

                if (Ok)
                {
                    if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                    {
                        Ok = ThisExtension.GetResults().Load(ref BinReader, REXExtensionData.DataMode.ModeFile);
                    }
                }
            }
            finally
            {
                BinReader.Close();
            }

            // This runs after every load attempt that got past OnDataLoad, passing whether it
            // succeeded.
            ThisExtension.OnDataLoaded(Ok);

            return Ok;
        }

        // http://www.codeproject.com/KB/string/string_concatenation.aspx
        public bool MergeStrings(ref string[] AddString, ref string[] ToString)
        {
            // An empty AddString returns false before ToString is touched.
            if (AddString.Length == 0)
            {
                return false;
            }

            List<string> tmpArray = new List<string>();

            if (ToString != null)
            {
                // Copying stops at the first empty entry, so anything after an empty line in
                // ToString is dropped.
                foreach (string s in ToString)
                {
                    if (s == "")
                    {
                        break;
                    }

                    tmpArray.Add(s);
                }
            }

            // With no line to append to, the data starts a line of its own.
            if (tmpArray.Count == 0)
            {
                tmpArray.Add("");
            }

            int StringLength = 0;
            // Each line is capped at int.MaxValue - 1 characters. Before the first piece, the
            // separator is placed in front of the appended data so a reader can find where it
            // begins.
            for (int i = 0; i < AddString.Length; i++)
            {
                // String end with a little less part of maximum line length with data separator
                // this is to indicate data for next line has to be fetch
                if (tmpArray[tmpArray.Count - 1].Length < (i == 0 ? int.MaxValue - 1 - StringDataSeparator.Length : int.MaxValue - 1))
                {
                    StringLength = int.MaxValue - 1 - tmpArray[tmpArray.Count - 1].Length - (i == 0 ? StringDataSeparator.Length : 0);

                    if (AddString[i].Length < StringLength)
                    {
                        tmpArray[tmpArray.Count - 1] = tmpArray[tmpArray.Count - 1] + (i==0 ? StringDataSeparator : "") + AddString[i];
                    }
                    else
                    {
                        tmpArray[tmpArray.Count - 1] = tmpArray[tmpArray.Count - 1] + (i == 0 ? StringDataSeparator : "") + AddString[i].Substring(0, StringLength);
                        // Once the line is full, i-- repeats the same piece so that the rest goes
                        // through the new-line branch.
                        i--;
                    }
                }
                else // Make a new line and start over
                {
                    if (i == 0)
                    {
                        StringLength = int.MaxValue - 1 - StringDataSeparator.Length;
                        tmpArray.Add(StringDataSeparator + AddString[i].Substring(0, AddString[i].Length - StringDataSeparator.Length));
                    }
                    else
                    {
                        tmpArray.Add(AddString[i].Substring(StringLength, (AddString[i].Length - StringLength)));
                    }
                }
            }

            // The caller's reference is replaced with the merged lines.
            ToString = tmpArray.ToArray();

            return true;
        }

        /// <summary>
        /// Save the data and results to a string array using memory stream + Base64.
        /// This function is special because this function can handle replacing the 
        /// data with no previously data or replace sorted and not sorted data.
        /// </summary>
        /// <param name="ToString"></param>
        /// <param name="Operation">Sets what data will be saved, data, resuts or both all</param>
        /// <returns></returns>
        public bool SaveToStringEx(ref string[] ToString, DataOperationType Operation)
        {
            return SaveToStringEx(ref ToString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// Save the data and results to a string array using memory stream + Base64.
        /// This function is special because this function can handle replacing the 
        /// data with no previously data or replace sorted and not sorted data.
        /// </summary>
        /// <param name="ToString"></param>
        /// <param name="Operation">Sets what data will be saved, data, resuts or both all</param>
        /// <returns></returns>
        public bool SaveToStringEx(ref string[] ToString, DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            // Writer creation and conversion to strings are handled by REXSerialization.
            // ModeObject is passed by the shorter overload.
            BinaryWriter BinWriter = REXSerialization.CreateBinaryWriter();
            
            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Save(ref BinWriter, DataModeSet);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Save(ref BinWriter, DataModeSet);
                }
            }
            
            // The strings are produced even when a Save call failed, so the caller must check the
            // returned flag.
            REXSerialization.SaveToString(ref ToString, BinWriter);
            BinWriter.Close();

            return Ok;
        }

        /// <summary>
        /// load the data and results from a string array using memory stream + Base64.
        /// This function is special because this function can handle replacing the 
        /// data with no previously data or replace sorted and not sorted data.
        /// </summary>ø
        /// <param name="FromString"></param>
        /// <param name="Operation">Sets what data will be loaded, data, resuts or both all</param>
        /// <returns></returns>
        public bool LoadFromStringEx(ref string[] FromString, DataOperationType Operation)
        {
            return LoadFromStringEx(ref FromString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// load the data and results from a string array using memory stream + Base64.
        /// This function is special because this function can handle replacing the 
        /// data with no previously data or replace sorted and not sorted data.
        /// </summary>ø
        /// <param name="FromString"></param>
        /// <param name="Operation">Sets what data will be loaded, data, resuts or both all</param>
        /// <returns></returns>
        public bool LoadFromStringEx(ref string[] FromString, DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            BinaryReader BinReader = REXSerialization.CreateBinaryReader(ref FromString);
            // A null reader, meaning the strings could not be turned into a stream, returns false
            // before any data is touched.
            if (BinReader == null)
            {
                return false;
            }
                        
            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Load(ref BinReader, DataModeSet);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Load(ref BinReader, DataModeSet);
                }
            }

            BinReader.Close();

            return Ok;
        }

        /// <summary>
        /// load the data and results from a string array using memory stream + Base64.
        /// This function is special because this function can handle replacing the 
        /// data with no previously data or replace sorted and not sorted data.
        /// </summary>ø
        /// <param name="FromString"></param>
        /// <param name="Operation">Sets what data will be loaded, data, resuts or both all</param>
        /// <returns></returns>
        public bool CheckExtensionModuleDataEx(ref string[] FromString, DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            BinaryReader BinReader = REXSerialization.CreateBinaryReader(ref FromString);
            
            if (BinReader == null)
            {
                return false;
            }
            
            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                // Only headers are read, with the final true, so the data can be checked for
                // compatibility without loading it.
                Ok = ThisExtension.GetData().LoadHeader(ref BinReader, DataModeSet, true);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().LoadHeader(ref BinReader, DataModeSet, true);
                }
            }

            BinReader.Close();
            
            return Ok;
        }

        /// <summary>
        /// Save the data and results to a string array using memory stream + Base64
        /// </summary>
        /// <param name="ToString"></param>
        /// <param name="Operation">Sets what data will be saved, data, resuts or both all</param>
        /// <returns></returns>
        public bool SaveToString(ref string[] ToString, DataOperationType Operation)
        {
            return SaveToString(ref ToString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// Save the data and results to a string array using memory stream + Base64
        /// </summary>
        /// <param name="ToString"></param>
        /// <param name="Operation">Sets what data will be saved, data, resuts or both all</param>
        /// <returns></returns>
        public bool SaveToString(ref string[] ToString, DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            MemoryStream MemStr = new MemoryStream();
            BinaryWriter BinWriter = new BinaryWriter(MemStr);

            bool Ok = true;
            
            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Save(ref BinWriter, DataModeSet);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Save(ref BinWriter, DataModeSet);
                }
            }

            List<string> tmpArray = new List<string>();

            // On failure the output becomes an empty array rather than partial data.
            if (Ok)
            {
                Base64Encoder Encoder = new Base64Encoder(MemStr.ToArray());
                
                char[] EncodedChars = Encoder.GetEncoded();
                // A char array cannot be longer than int.MaxValue, so in practice the whole
                // encoding goes into a single string.
                if (EncodedChars.Length > int.MaxValue - 1)
                {
                    int i = 0;
                    for (i = 0; i + (int.MaxValue - 1) < EncodedChars.Length; i += int.MaxValue - 1)
                    {
                        tmpArray.Add(new string(EncodedChars, i, int.MaxValue - 1));
                    }
                    if (i < EncodedChars.Length)
                    {
                        tmpArray.Add(new string(EncodedChars, i, EncodedChars.Length - i));
                    }
                }
                else
                {
                    tmpArray.Add(new string(EncodedChars));
                }
            }

            ToString = tmpArray.ToArray();

            BinWriter.Close();

            return Ok;
        }
        
        /// <summary>
        /// Load the data and results from a string array using memory stream + Base64
        /// </summary>
        /// <param name="FromString"></param>
        /// <param name="Operation">Sets what data will be loaded, data, resuts or both all</param>
        /// <returns></returns>
        public bool LoadFromString(ref string[] FromString, DataOperationType Operation)
        {
            return LoadFromString(ref FromString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// Load the data and results from a string array using memory stream + Base64
        /// </summary>
        /// <param name="FromString"></param>
        /// <param name="Operation">Sets what data will be loaded, data, resuts or both all</param>
        /// <returns></returns>
        public bool LoadFromString(ref string[] FromString, DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            // The total computed here is not used by the decoding below.
            int ln = 0;
            int i;
            for (i = 0; i < FromString.Length; i++)
            {
                ln = ln + FromString[i].Length;
            }
            
            List<char> tmpArray = new List<char>();

            // All strings are joined in order before decoding, so the split points do not matter.
            // This reverses the splitting done in SaveToString.
            for (i = 0; i < FromString.Length; i++)
            {
                tmpArray.AddRange(new List<char>(FromString[i]));
            }

            Base64Decoder Decoder = new Base64Decoder(tmpArray.ToArray());
            
            MemoryStream MemStr = new MemoryStream(Decoder.GetDecoded());
            BinaryReader BinReader = new BinaryReader(MemStr);

            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Load(ref BinReader, DataModeSet);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Load(ref BinReader, DataModeSet);
                }
            }

            BinReader.Close();

            return Ok;
        }

        public bool CheckExtensionModuleData(ref string[] FromString, DataOperationType Operation)
        {
            return CheckExtensionModuleData(ref FromString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        public bool CheckExtensionModuleData(ref string[] FromString, DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            int ln = 0;
            int i;
            for (i = 0; i < FromString.Length; i++)
            {
                ln = ln + FromString[i].Length;
            }
            
            List<char> tmpArray = new List<char>();

            for (i = 0; i < FromString.Length; i++)
            {
                tmpArray.AddRange(new List<char>(FromString[i]));
            }

            Base64Decoder Decoder = new Base64Decoder(tmpArray.ToArray());

            MemoryStream MemStr = new MemoryStream(Decoder.GetDecoded());
            BinaryReader BinReader = new BinaryReader(MemStr);

            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().LoadHeader(ref BinReader, DataModeSet, true);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().LoadHeader(ref BinReader, DataModeSet, true);
                }
            }

            BinReader.Close();

            return Ok;
        }

        /// <summary>
        /// This function is experimental
        /// </summary>
        /// <param name="Operation"></param>
        /// <returns></returns>
        public bool DataStackPush(DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            MemoryStream MemStr = new MemoryStream();
            BinaryWriter BinWriter = new BinaryWriter(MemStr);

            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Save(ref BinWriter, DataModeSet);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Save(ref BinWriter, DataModeSet);
                }
            }

            BinWriter.Close();

            // The snapshot is pushed even when a Save call failed, so a later pop can restore
            // incomplete data.
            if (DataStack == null)
            {
                DataStack = new Stack<MemoryStream>();
            }

            // Closing the writer also closes MemStr. The buffer is still readable through
            // GetBuffer in DataStackPop.
            DataStack.Push(MemStr);

            return Ok;
        }

        /// <summary>
        /// This function is experimental
        /// </summary>
        /// <param name="Operation"></param>
        public bool DataStackPop(DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            if (DataStack == null)
            {
                return false;
            }

            if (DataStack.Count == 0)
            {
                return false;
            }

            // GetBuffer returns the whole internal buffer, which can have unused zero bytes after
            // the written data. The load calls read only what they expect.
            MemoryStream MemStr = new MemoryStream(DataStack.Pop().GetBuffer());
            BinaryReader BinReader = new BinaryReader(MemStr);

            BinReader.BaseStream.Seek(0, SeekOrigin.Begin);
            if (BinReader == null)
            {
                return false;
            }

            bool Ok = true;

            if (Operation == DataOperationType.All || Operation == DataOperationType.Data)
            {
                Ok = ThisExtension.GetData().Load(ref BinReader, DataModeSet);
            }

            if (Ok)
            {
                if (Operation == DataOperationType.All || Operation == DataOperationType.Results)
                {
                    Ok = ThisExtension.GetResults().Load(ref BinReader, DataModeSet);
                }
            }

            BinReader.Close();

            return Ok;
        }

        /// <summary>
        /// This function is experimental
        /// </summary>
        public void DataStackClear()
        {
            if (DataStack == null)
            {
                return;
            }

            DataStack.Clear();
        }

        /// <summary>
        /// </summary>
        /// <param name="Message"></param>
        /// <returns></returns>
        public string SystemMessage(SystemMesageType Message)
        {
            if (Message == SystemMesageType.NewerExtensionData)
            {
                return SystemObject.Resources.Text("REXMessageNewerExtensionData");
            }
            else if (Message == SystemMesageType.Validity)
            {
                return SystemObject.Resources.Text("REXMessageValidity");
            }

            return "";
        }

        /// <summary>
        /// Open the help file for this extension and display stanard topic.
        /// </summary>
        public void Help()
        {
            // -1 selects the first help topic.
            Help(-1);
        }

        /// <summary>
        /// Open the help file for this extension and display topic described by context id.
        /// A context value less than 0 will display the first help topic
        /// </summary>
        /// <param name="Context"></param>
        public void Help(long Context)
        {
            if (SystemObject == null)
            {
                return;
            }

            SystemObject.Modules.Help(ThisExtension.OnGetExtensionName(REXExtensionNameContext.Help), Context);
        }

        /// <summary>
        /// Open the about dialog (example AboutPanel.cs) for this extension.
        /// </summary>
        public void About()
        {
            if (SystemObject == null)
            {
                return;
            }

            string Description = ThisExtension.OnGetText("REX_ModuleDescription");
            if (Description == "" || Description == null)
            {
                Description = ThisExtension.OnGetExtensionName(REXExtensionNameContext.About);
            }

            string Level = ThisExtension.System.Level.ToString();
            // The level shown is replaced by a fixed text for the free product.
            if (IDMask == FreeVersion)
            {
                Level = "LevelFree";
            }

            // The About parameter is a tab-separated list of name, level, description, assembly
            // version, and then optionally the parent window handle and the owner. Fields that are
            // skipped shift the later ones.
            string Param = ThisExtension.OnGetExtensionName(REXExtensionNameContext.About);

            // Level
            Param = Param + "\t" + Level;

            // Description
            Param = Param + "\t" + Description;

            // Version Nummer
            Param = Param + "\t" + REXVersionSupport.GetAssemblyVersion(ThisExtension.GetType());

            // Window Handle
            IWin32Window AboutWindowHandle = ThisExtension.GetWindowForParent();
            if (AboutWindowHandle != null)
            {
                Param = Param + "\t" + AboutWindowHandle.Handle.ToString();
            }

            // Owner
            if (ThisExtension.ExtensionContext.Control.StandardOwner != REXExtensionContext.REXStandardOwner.None)
            {
                if (ThisExtension.ExtensionContext.Control.StandardOwner == REXExtensionContext.REXStandardOwner.RSA)
                {
                    // For the RSA owner an empty field is appended, so the string ends with a
                    // trailing tab.
                    Param = Param + "\t" + "";
                }
                else if (ThisExtension.ExtensionContext.Control.StandardOwner == REXExtensionContext.REXStandardOwner.Other && !string.IsNullOrEmpty(ThisExtension.ExtensionContext.Control.Owner))
                {
                    Param = Param + "\t" + ThisExtension.ExtensionContext.Control.Owner;
                }
            }

            SystemObject.Modules.About(Param);
        }

        /// <summary>
        /// </summary>
        /// <returns></returns>
        public string UserFolder()
        {
            REXEnvironment Env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);
            return Env.GetUserLocation();
        }

        /// <summary>
        /// </summary>
        /// <param name="Caption"></param>
        /// <returns></returns>
        public string GetCaption(string Caption)
        {
            string Name = ThisExtension.OnGetText("REX_ModuleDescription");

            if (Name == "" || Name == null)
            {
                Name = ThisExtension.OnGetExtensionName(REXExtensionNameContext.Name);
            }

            string LevelName = "";
            // The level suffix is added only for non-free builds whose level is not HD, for
            // example "Name - Caption (low level text)".
            if (IDMask != FreeVersion)
            {
                if (Level != Autodesk.REX.Framework.REXLevel.HD)
                {
                    LevelName = SystemBase.Resources.Text("REXLevelLow");
                }
            }

            string FullCaption = "";
            // A null or empty caption gives only the module name, with no " - ".
            if (Caption != null && Caption != "")
            {
                FullCaption = Name + " - " + Caption;
            }
            else
            {
                FullCaption = Name;
            }

            if (LevelName != "")
            {
                FullCaption = FullCaption + " (" + LevelName + ")";
            }

            return FullCaption;
        }

        /// <summary>
        /// </summary>
        public void SetCaption()
        {
            SetCaption("");
        }

        /// <summary>
        /// </summary>
        /// <param name="Caption"></param>
        public void SetCaption(string Caption)
        {
            if (ThisExtension.GetForm() != null)
            {
                ThisExtension.GetForm().Text = GetCaption(Caption);
            }
        }

        /// <summary>
        /// This function will not append the "Level:" part of Caption. Handy for setting 
        /// Caption when using the ModeCaptionNotGeneratedId property
        /// </summary>
        /// <param name="Caption"></param>
        public void SetCaptionFull(string Caption)
        {
            if (ThisExtension.GetForm() != null)
            {
                ThisExtension.GetForm().Text = Caption;
            }
        }

        /// <summary>
        /// </summary>
        public REXUnits Units
        {
            get
            {
                return UnitsRef;
            }
        }

        /// <summary>
        /// </summary>
        public REXPreferences Preferences
        {
            get
            {
                return PreferencesRef;
            }
        }

        /// <summary>
        /// </summary>
        public REXManager Manager
        {
            get
            {
                return ManagerRef;
            }
        }

        /// <summary>
        /// </summary>
        public REXRegionalSettings RegionalSettings
        {
            get
            {
                return RegionalSettingsRef;
            }
        }

        /// <summary>
        /// </summary>
        public Autodesk.REX.Framework.IREXSystem SystemBase
        {
            get
            {
                return SystemObject;
            }
        }

        /// <summary>
        /// </summary>
        public Autodesk.REX.Framework.IREXSystemErrors3 Errors
        {
            get
            {
                return (IREXSystemErrors3)SystemObject.Errors;
            }
        }

        /// <summary>
        /// Default progress window
        /// </summary>
        public Autodesk.REX.Framework.IREXProgress Progress
        {
            get
            {
                return SystemObject.Tools.Progress;
            }
        }

        /// <summary>
        /// Task progress window
        /// </summary>
        public Autodesk.REX.Framework.IREXProgress ProgressTask
        {
            get
            {
                return SystemObject.Tools.ProgressTask;
            }
        }

        /// <summary>
        /// </summary>
        /// <returns></returns>
        private long Ext4RevitId(long offset, long id)
        {
            // Offset and id are packed with id in the low byte. Offset 2 and id 5 give 517, and
            // the current 0 and 1 give 1.
            return offset * 256 + id;
        }

        /// <summary>
        /// Identify the current product mask
        /// </summary>
        private long IDMask
        {
            get
            {
                // This is a fixed product mask. Its value makes every build the free version (see
                // FreeVersion).
                return 1;
            }
        }

        /// <summary>
        /// Identify the current product offset
        /// </summary>
        private long IDOffset
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Make the ID number from actual mask and offset
        /// </summary>
        private string ID
        {
            get
            {
                return Ext4RevitId(IDOffset, IDMask).ToString();
            }
        }
    }
}
