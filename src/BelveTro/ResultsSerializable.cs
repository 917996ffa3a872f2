/*
 * Serializable wrapper that holds a reference to a Results object supplied through
 * SetResultsReference. Its deserialization constructor reads nothing and GetObjectData writes
 * nothing, so serializing it stores none of that reference.
 */
using System;
using System.Runtime.Serialization;

namespace REX.BelveTro
{
    [Serializable]
    class ResultsSerializable : REX.Common.REXExtensionDataSerializable
    {
        /// <summary>
        /// Results reference.
        /// </summary>
        private Results ResultsRef;

        #region Constructors

        public ResultsSerializable()
        {
        }

        protected ResultsSerializable(SerializationInfo info, StreamingContext ctx) 
        {
        }

        #endregion Constructors

        public override void GetObjectData(SerializationInfo info, StreamingContext ctx)
        {
        }

        #region Access to Machine internals
        /// <summary>
        /// This is the only place the reference gets set; both constructors leave it null.
        /// </summary>
        internal void SetResultsReference(Results results)
        {
            ResultsRef = results;
        }

        #endregion Access to Machine internals
    }
}
