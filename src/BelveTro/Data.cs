#region Using directives
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.REX.Framework;

using REX.Common;
using REX.Common.Serialization;

using Autodesk.Revit.Attributes;

#endregion

namespace REX.BelveTro
{
    /// <summary>
    /// Serializes no fields of its own; both the deserializing constructor and GetObjectData are
    /// empty.
    /// </summary>
    [Serializable]
    class DataSerializable : REXExtensionDataSerializable
    {
        private Data DataRef = null;

        #region Constructor region

        public DataSerializable()
            : base()
		{
		}

		protected DataSerializable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctx)
            : base()
		{
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctx)
		{
		}

        #endregion


        #region Custom methods

        /// <summary>
        /// SetDataReference method
        /// </summary>
        /// <param name="data">Data object</param>
        public void SetDataReference(Data data)
        {
            DataRef = data;
        }

        #endregion
    }

    /// <summary>
    /// Data class
    /// </summary>
    internal partial class Data : REXData
    {
        /// <summary>
        /// The host application handle, taken from the extension when the data is created, is
        /// kept out of serialization. VersionNumber and VersionBuild throw when the extension has no host application.
        /// </summary>
        [REXDisableSerialization()]
        private Autodesk.Revit.ApplicationServices.Application ApplicationRef = null;

        /// <value>Get Revit application version</value>
        /// <seealso cref="T:REX.BelveTro.Data" />
        public String VersionNumber
        {
            get
            {
                return ApplicationRef.VersionNumber;
            }
        }

        /// <value>Get Revit application version build</value>
        /// <seealso cref="T:REX.BelveTro.Data" />
        public String VersionBuild
        {
            get
            {
                return ApplicationRef.VersionBuild;
            }
        }

        /// <seealso cref="T:REX.BelveTro.Data" />
        public MyPiece MyPiece
        {
            get
            {
                return MyPiecei;
            }
        }

        /// <summary>
        /// Kept out of serialization; MyPiece only reads MyPiecei back.
        /// </summary>
        [REXDisableSerialization()]
        private MyPiece _MyPieceRef;

        /// <seealso cref="T:REX.BelveTro.Data" />
        public MyPiece MyPiecei
        {
            get
            {
                return _MyPieceRef;
            }

            set
            {
                _MyPieceRef = value;
            }
        }
    }

    public class MyPiece
    {
    }
}
