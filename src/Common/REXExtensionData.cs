/*
 * Reads and writes the versioned header and body of an extension's saved data, either through a
 * binary stream or through a storage header object. Save writes the header with SaveHeader, then
 * the subclass's OnSave output, then a length-prefixed block produced by OnSave with a
 * BinaryFormatter. Load reads the same three parts in that order through LoadHeader and the OnLoad
 * overrides. Header fields loaded here (version, dates, product type, run contexts, regional
 * settings) are exposed afterwards through read-only properties. LastOperationStatus and Mode are
 * shared state that each binary load or save call resets at its start.
 */
using System;
using System.IO;
using System.Reflection;
using REX.Common.Revit.Storage;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using REX.Common.Log;


namespace REX.Common
{
    public class REXExtensionData : REXExtensionObject
    {
        /// <summary>
        /// Result kept in LastOperationStatus; the methods here set OK at the start of a call and
        /// Error, BadExtension or NewExtension on failure.
        /// </summary>
        public enum OperationStatus
        {
            OperationStatusOK = 0,
            OperationStatusError,
            OperationStatusErrorData,
            OperationStatusBadExtension,
            OperationStatusNewExtension,
            OperationStatusDiffrentGeometry,
            OperationStatusDiffrentParams
        }
        /// <summary>
        /// Mode holds the DataModeSet argument of the running binary load or save and is set back
        /// to ModeNone on most of their exit paths.
        /// </summary>
        public enum DataMode
        {
            ModeNone=0,
            ModeFile,
            ModeObject,
            ModeProject,
            ModeJournaling,
        }
        /// <summary>
        /// For Results the binary SaveHeader writes only the two version words; Data also writes
        /// dates, contexts, regional settings and name.
        /// </summary>
        public enum DataType
        {
            Data=0,
            Results,
        }
        /// <summary>
        /// Both times keep the construction time until a header is loaded; the creation time is
        /// also set on the first save.
        /// </summary>
        protected DateTime DateTimeLoaded = DateTime.Now;
        protected DateTime DateTimeCreation = DateTime.Now;
		protected OperationStatus LastOperationStatus;
		protected DataMode ModeVal;
        protected DataType DataTypeVal;
		/// <summary>
		/// Set once the data has been saved or a loaded header says so; SaveHeader uses it to keep
		/// the first creation time.
		/// </summary>
		protected bool DataSerialized;
        
        protected Autodesk.REX.Framework.REXInterfaceType LoadedProductType;
        protected string LoadedRunContext;
        protected REXExtensionContext.REXStandardRunContext LoadedStandardRunContext= REXExtensionContext.REXStandardRunContext.None;
		/// <summary>
		/// VersionCurrent is the data version this extension writes and is not set here;
		/// VersionLoaded is the one read back, with the marker bit removed.
		/// </summary>
		protected long VersionCurrent;
		protected long VersionLoaded;

        /// <summary>
        /// High bit of the 32-bit version word; when set, the word is followed by an internal
        /// header version. Example: VersionCurrent 3 is written as 0x80000003 and read back as 3
        /// after masking.
        /// </summary>
        private long InternalVersionMarker = 0x80000000;
        /// <summary>
        /// Internal layout version of the header itself; 6 is written, and a loaded value above it
        /// is rejected as NewExtension. InternalVersionLoaded decides which fields LoadHeader reads
        /// and whether Load reads the serialized block.
        /// </summary>
        private long InternalVersionCurrent;
        private long InternalVersionLoaded;

		/// <summary>
		/// Regional settings XML from the loaded header; LoadedRegionalSettings parses it lazily
		/// into RegionalSettingsLoaded.
		/// </summary>
		private string RegionalSettingsLoadedXML;
		private Autodesk.REX.Framework.IREXRegionalSettings RegionalSettingsLoaded;

        public REXExtensionData(REXExtension Ext)
            : base(Ext)
		{
			this.LastOperationStatus = OperationStatus.OperationStatusOK;
			this.ModeVal = DataMode.ModeNone;
            this.InternalVersionCurrent = 6;
            this.InternalVersionLoaded = 0;
        }
		/// <summary>
		/// Lets the subclass fill default values for the units system of the current engine.
		/// </summary>
		public void SetDefaults()
		{
			this.OnSetDefaults(this.ThisContext.Engine.Units.UnitsSystem);
		}
        public bool LoadHeader(ref BinaryReader Data, DataMode DataModeSet)
        {
            return(LoadHeader(ref Data, DataModeSet, false));
        }
        /// <summary>
        /// When true, Save and Load skip the header and handle only the body.
        /// </summary>
        public bool NoHeader { get; set; }
        /// <summary>
        /// Returns true when the header is accepted. With CheckExtensionsModuleData set, a Data
        /// header of internal version 5 or 6 returns early: version 6 gives the saved
        /// extension-match flag and version 5 gives true, without the internal version check. A
        /// legacy header returns false when the running extension is not the serialized one.
        /// </summary>
        public bool LoadHeader(ref BinaryReader Data, DataMode DataModeSet,bool CheckExtensionsModuleData)
		{
			this.Mode = DataModeSet;
			this.LastOperationStatus=OperationStatus.OperationStatusOK;
			if(Data==null)
			{
				this.Mode = DataMode.ModeNone;
				return false;
			}
			try
			{
				// True when the running extension's own name equals the name it serializes under;
				// only then is the data version compared with VersionCurrent.
				bool Same = this.ThisContext.Extension.Name == this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization);
				string SavedName;
				long Ticks;
				bool DataSerializedTest;

				// Old headers start directly with the data version; new ones have the marker bit
				// set on it.
				this.VersionLoaded = Data.ReadInt32();

				if ((this.VersionLoaded & this.InternalVersionMarker) != 0)
				{
					SavedName = "";

					// The int casts keep the 32-bit value; ~marker is 0x7FFFFFFF, so only the flag
					// bit is cleared.
					this.VersionLoaded = (int)this.VersionLoaded & ~(int)this.InternalVersionMarker;
					this.InternalVersionLoaded = Data.ReadInt32();

					// Versions 5 and 6 store the full field set in the same order SaveHeader
					// writes it; lower versions use the older layout in the else branch.
					if (this.InternalVersionLoaded > 4)
					{
						if (this.DataTypeVal == DataType.Data)
						{
							// Times are stored as UTC DateTime.ToBinary values and converted back
							// to local time.
							Ticks = Data.ReadInt64();
							this.DateTimeLoaded = DateTime.FromBinary(Ticks).ToLocalTime();
							this.DataSerialized = Data.ReadBoolean();
							Ticks = Data.ReadInt64();
							this.DateTimeCreation = DateTime.FromBinary(Ticks).ToLocalTime();
							this.LoadedProductType = (Autodesk.REX.Framework.REXInterfaceType) Data.ReadInt32();
							this.LoadedStandardRunContext = (REXExtensionContext.REXStandardRunContext)Data.ReadInt32();
							this.LoadedRunContext = Data.ReadString();
							bool regional = Data.ReadBoolean();
							if(regional)
								this.RegionalSettingsLoadedXML = Data.ReadString();

							// A header saved under another serialization name fails with
							// BadExtension before any body is read.
							SavedName = Data.ReadString();
							if (this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization) != SavedName)
							{
								this.LastOperationStatus = OperationStatus.OperationStatusBadExtension;
								this.Mode = DataMode.ModeNone;
								return false;
							}
							if (this.InternalVersionLoaded > 5)
							{
								// This is the extension-match flag that SaveHeader writes last.
								DataSerializedTest = Data.ReadBoolean();


								if (CheckExtensionsModuleData)
									return (DataSerializedTest);

							}
							else
							{
								if (CheckExtensionsModuleData)
									return (true);
							}
						}
					}
					else
					{

						// Older layouts add fields step by step: version 3 adds the serialized
						// flag and creation time, and version 4 adds the product and run contexts.
						// Versions 1 and 2 hold only the save time and name.
						Ticks = Data.ReadInt64();
						this.DateTimeLoaded = DateTime.FromBinary(Ticks).ToLocalTime();
						if (this.InternalVersionLoaded > 2)
						{
							this.DataSerialized = Data.ReadBoolean();
							Ticks = Data.ReadInt64();
							this.DateTimeCreation = DateTime.FromBinary(Ticks).ToLocalTime();
						}

						if (this.InternalVersionLoaded > 3)
						{
							this.LoadedProductType = (Autodesk.REX.Framework.REXInterfaceType) Data.ReadInt32();
							this.LoadedStandardRunContext = (REXExtensionContext.REXStandardRunContext)Data.ReadInt32();
							this.LoadedRunContext = Data.ReadString();
						}

						SavedName = Data.ReadString();
						if (this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization) != SavedName)
						{
							this.LastOperationStatus = OperationStatus.OperationStatusBadExtension;
							this.Mode = DataMode.ModeNone;
							return false;
						}

					}
					// Headers written by a newer internal layout are rejected rather than misread.
					if (this.InternalVersionLoaded > this.InternalVersionCurrent)
					{
						this.LastOperationStatus = OperationStatus.OperationStatusNewExtension;
						this.Mode = DataMode.ModeNone;
						return false;
					}
				}
				else
				{
					// Legacy headers carry no name, so module data checks accept them only when
					// the running extension is the serialized one.
					if (CheckExtensionsModuleData && !Same)
						return (false);
				}

				// Example: VersionCurrent 3 and a loaded version 4 fail with NewExtension; a
				// loaded version 2 passes.
				if (Same && (this.VersionLoaded) > this.VersionCurrent)
				{
					this.LastOperationStatus = OperationStatus.OperationStatusNewExtension;
					this.Mode = DataMode.ModeNone;
					return false;
				}
				this.Mode = DataMode.ModeNone;
				return true;
			}
			catch (Exception e)
			{
                // Exceptions such as reading past the end of the stream end here with status Error
                // and the exception logged as critical.
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.CRITICAL, "Load exception. \nAssembly name: " + this.GetType().Assembly.GetName().Name, e);
                this.LastOperationStatus = OperationStatus.OperationStatusError;
				this.Mode = DataMode.ModeNone;
				return false;
			}
		}
		/// <summary>
		/// Field order written here must match what LoadHeader reads for internal version 6.
		/// </summary>
		public bool SaveHeader(ref BinaryWriter Data, DataMode DataModeSet)
		{
			this.Mode = DataModeSet;
			this.LastOperationStatus=OperationStatus.OperationStatusOK;
			if(Data==null)
			{
				this.Mode = DataMode.ModeNone;
				return false;
			}

			try
			{
				bool Same=this.ThisContext.Extension.Name == this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization);
				// Truncating to Int32 keeps the low 32 bits, so the marker lands on the sign bit.
				Data.Write((Int32)(this.VersionCurrent| this.InternalVersionMarker));
				Data.Write((Int32)this.InternalVersionCurrent);
				if (this.DataTypeVal == DataType.Data)
				{
					// The save moment comes first, followed by a serialized flag that is always
					// written as true.
					Data.Write(DateTime.Now.ToUniversalTime().ToBinary());
					Data.Write(true);
					// Creation time is fixed at the first save of this object and reused after
					// that, including after a header load that set DataSerialized.
					if (!this.DataSerialized)
					{
						this.DateTimeCreation = DateTime.Now;
					}
					Data.Write(this.DateTimeCreation.ToUniversalTime().ToBinary());
					this.DataSerialized = true;

					Data.Write((Int32)this.ThisContext.Product.Type);

					Data.Write((Int32)this.ThisExtension.ExtensionContext.Control.StandardRunContext);
					Data.Write(this.ThisExtension.ExtensionContext.Control.RunContext);

					// The written flag tells LoadHeader whether an XML string follows.
					Data.Write(this.ThisExtension.ExtensionContext.Control.RegionalSettingsSupport);
					if (this.ThisExtension.ExtensionContext.Control.RegionalSettingsSupport)
					{
						string s = "";
						((Autodesk.REX.Framework.IREXRegionalSettings)this.ThisExtension.System.RegionalSettings.RegionalSettingsBase).Save(ref s);
						Data.Write(s);
					}


					Data.Write(this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization));
					// LoadHeader reads this back as the module-data check result for internal
					// version 6.
					Data.Write(Same);
				}
				return true;
			}
			catch (Exception e)
			{
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.CRITICAL, "Save exception. \nAssembly name: " + this.GetType().Assembly.GetName().Name, e);
                this.LastOperationStatus = OperationStatus.OperationStatusError;
				this.Mode = DataMode.ModeNone;
				return false;
			}
		}
		/// <summary>
		/// Maps null to an empty string, so header string fields set through it hold "" rather than
		/// null.
		/// </summary>
		private String EmptyIfNull(string s)
		{
			if (!string.IsNullOrEmpty(s))
				return s;
			else
				return "";
		}
        /// <summary>
        /// Fills a storage header object instead of a stream; dates are stored as UTC OLE
        /// Automation values and the internal version matches the binary layout. Unlike the binary
        /// SaveHeader, it writes the same fields for any DataType and does not change Mode or
        /// status.
        /// </summary>
        public void SaveHeader(REXStorageExtensionHeader header)
        {
            header.Version = (int)VersionCurrent;

            header.DateTimeSave = DateTime.Now.ToUniversalTime().ToOADate();
            if (!this.DataSerialized)
            {
                this.DateTimeCreation = DateTime.Now;
                this.DataSerialized = true;
            }

            header.EnableDynamicUpdate = EnableDynamicUpdate;
            header.DataSerialized = DataSerialized;
            header.DateTimeCreation = DateTimeCreation.ToUniversalTime().ToOADate();
            header.InternalVersion = (int)InternalVersionCurrent;
            header.InterfaceType = (int)this.ThisContext.Product.Type;
            header.Name = EmptyIfNull(this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization));
            header.Guid = EmptyIfNull(this.ThisApplication.GetUniqueId().ToString());
            header.RunContext = EmptyIfNull(this.ThisExtension.ExtensionContext.Control.RunContext);
            header.StandardRunContext = (int)this.ThisExtension.ExtensionContext.Control.StandardRunContext;
            header.IsRegionalSettings = this.ThisExtension.ExtensionContext.Control.RegionalSettingsSupport;
            if (this.ThisExtension.ExtensionContext.Control.RegionalSettingsSupport)
            {
                string s = "";
                ((Autodesk.REX.Framework.IREXRegionalSettings)this.ThisExtension.System.RegionalSettings.RegionalSettingsBase).Save(ref s);
                header.RegionalSettingsXML = EmptyIfNull(s);
            }


        }
        /// <summary>
        /// Copies the header fields back into this object without name or version checks and
        /// without touching status. Name and Guid are written into the header from the current
        /// extension and application rather than read from it.
        /// </summary>
        public void LoadHeader(REXStorageExtensionHeader header)
        {
            DateTimeLoaded = DateTime.FromOADate(header.DateTimeSave).ToLocalTime();
            VersionLoaded = header.Version;
            InternalVersionLoaded = header.InternalVersion;
            DataSerialized = header.DataSerialized;
            EnableDynamicUpdate = header.EnableDynamicUpdate;
            DateTimeCreation = DateTime.FromOADate(header.DateTimeCreation).ToLocalTime();

            LoadedProductType = (Autodesk.REX.Framework.REXInterfaceType)header.InterfaceType;
            header.Name = this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization);
            header.Guid = (this.ThisApplication.GetUniqueId().ToString());
            LoadedRunContext = header.RunContext;
            LoadedStandardRunContext = (REXExtensionContext.REXStandardRunContext)header.StandardRunContext;
            // The XML is kept only when the header says regional settings were saved; otherwise
            // the previous value stays.
            if (header.IsRegionalSettings)
            {
                RegionalSettingsLoadedXML = header.RegionalSettingsXML;
            }

        }
		/// <summary>
		/// Writes the header (unless NoHeader), the subclass's direct binary output, then an Int64
		/// length and the bytes of the formatter-serialized block; the length is written even when
		/// it is 0.
		/// </summary>
		public bool Save(ref BinaryWriter Data, DataMode DataModeSet)
		{
			if (!NoHeader)
			{
				if (!SaveHeader(ref Data, DataModeSet))
					return (false);
			}
            this.Mode = DataModeSet;
			this.LastOperationStatus=OperationStatus.OperationStatusOK;
			try
			{
				bool Ok;
				IFormatter Formatter;
				Stream TestStream;
				Ok =this.OnSave(ref Data);
				Formatter = new BinaryFormatter();
				TestStream = new MemoryStream();
				// &= runs both OnSave overloads and returns false if either reports false.
				Ok &= this.OnSave(ref TestStream,ref Formatter);
				Data.Write(TestStream.Length);
				if(TestStream.Length>0)
					Data.Write(((MemoryStream)TestStream).GetBuffer(),0,(int)TestStream.Length);
				this.Mode = DataMode.ModeNone;
				return Ok;
			}
			catch (Exception e)
			{
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.CRITICAL, "Save exception. \nAssembly name: " + this.GetType().Assembly.GetName().Name, e);
                this.LastOperationStatus = OperationStatus.OperationStatusError;
				this.Mode = DataMode.ModeNone;
				return false;
			}
		}
		/// <summary>
		/// Reads in the same order as Save. When NoHeader skips LoadHeader, InternalVersionLoaded
		/// keeps its earlier value, which is 0 from the constructor unless a header was loaded.
		/// </summary>
		public bool Load(ref BinaryReader Data, DataMode DataModeSet)
		{
			if (!NoHeader)
			{

				if (!LoadHeader(ref Data, DataModeSet))
					return (false);
			}
            this.Mode = DataModeSet;
			this.LastOperationStatus = OperationStatus.OperationStatusOK;
			try
			{
				bool Ok;
				long Length;
				IFormatter Formatter;
				Stream TestStream;
				byte[] Buffer;

				Ok = this.OnLoad(ref Data);
				// The length-prefixed block is read only for internal version 2 and above; for 0
				// or 1 the body ends after OnLoad(BinaryReader).
				if (this.InternalVersionLoaded > 1)
				{
					Length = Data.ReadInt64();
					if (Length > 0)
					{
						Buffer = Data.ReadBytes((int)Length);
						Formatter = new BinaryFormatter();
						// The binder is given the assembly of the concrete subclass.
						Formatter.Binder = new Parameters.REXBlobBinder(this.GetType().Assembly);
						TestStream = new MemoryStream(Buffer, 0, (int)Length);
						Ok &= this.OnLoad(ref TestStream, ref Formatter);
					}
				}
				this.Mode = DataMode.ModeNone;
				return Ok;
			}
			catch (Exception e)
			{
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.CRITICAL, "Load exception. \nAssembly name: " + this.GetType().Assembly.GetName().Name, e);
                this.LastOperationStatus = OperationStatus.OperationStatusError;
				this.Mode = DataMode.ModeNone;
				return false;
			}
		}
		/// <summary>
		/// Overridable hooks for subclasses; the defaults do nothing and report success, so a
		/// subclass overrides only the parts it stores.
		/// </summary>
		protected virtual void OnSetDefaults(Autodesk.REX.Framework.REXUnitsSystemType UnitsSystem)
		{}
		protected virtual bool OnSave(ref BinaryWriter Data)
		{return(true);}
		protected virtual bool OnLoad(ref BinaryReader Data)
		{return(true);}
		protected virtual bool OnSave(ref Stream DataStream,ref IFormatter DataFormater)
		{return(true);}
		protected virtual bool OnLoad(ref Stream DataStream,ref IFormatter DataFormater)
		{return(true);}
		public OperationStatus Status
        {
            set { this.LastOperationStatus = value; }
            get { return this.LastOperationStatus; }
        }

        /// <summary>
        /// Compares dates only; see the overload.
        /// </summary>
        public int CompareData(REXExtensionData Data)
        {
            return(CompareData(Data, true));
        }
        /// <summary>
        /// Returns +1 when this data is older than the argument and -1 when newer, checking the
        /// loaded version first when CompareOnlyDateTime is false. Example: loaded times of 10:00
        /// here and 11:00 in Data give +1, so ordering by this result puts newer data first.
        /// </summary>
        public int CompareData(REXExtensionData Data,bool CompareOnlyDateTime)
        {
            if (!CompareOnlyDateTime)
            {
                if (this.VersionData < Data.VersionData)
                    return (+1);
                if (this.VersionData > Data.VersionData)
                    return (-1);
            }
            if (this.DateTimeData < Data.DateTimeData)
                return (+1);
            if (this.DateTimeData > Data.DateTimeData)
                return (-1);
            return (0);
        }

		public DataMode Mode
		{
			 set { this.ModeVal = value; }
			get { return(this.ModeVal); }
		}
        public long Version
        {
            get { return (this.VersionCurrent); }
        }
        public long VersionData
        {
            get { return (this.VersionLoaded); }
        }
        public DateTime DateTimeData
        {
            get { return (this.DateTimeLoaded); }
        }
        public DateTime DateTimeDataCreation
        {
            get { return (this.DateTimeCreation); }
        }
		public bool EnableDynamicUpdate { set; get; }
        /// <summary>
        /// On first access, builds a new settings instance from the current regional settings,
        /// loads the saved XML into it and caches it. Later calls return the cached instance; the
        /// result is null when no XML was loaded.
        /// </summary>
        public Autodesk.REX.Framework.IREXRegionalSettings LoadedRegionalSettings
        {
            get
            {
                if ((this.RegionalSettingsLoaded == null) && (!string.IsNullOrEmpty(this.RegionalSettingsLoadedXML)))
                {
                    this.RegionalSettingsLoaded = ((Autodesk.REX.Framework.IREXRegionalSettings)this.ThisExtension.System.RegionalSettings.RegionalSettingsBase).NewInstance;
                    this.RegionalSettingsLoaded.Load(ref this.RegionalSettingsLoadedXML);
                }
                return (this.RegionalSettingsLoaded);
            }
        }
        public Autodesk.REX.Framework.REXInterfaceType ProductType
        {
            get { return (this.LoadedProductType); }
        }
        public string RunContext
        {
            get { return (this.LoadedRunContext); }
        }
        public REXExtensionContext.REXStandardRunContext StandardRunContext
        {
            get { return (this.LoadedStandardRunContext); }
        }

    }

}
