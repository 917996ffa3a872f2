/*
 * Base for the extension's serializable data types: it implements ISerializable with empty
 * constructors and a virtual GetObjectData that derived classes override to choose what gets
 * written.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace REX.Common
{
    [Serializable]
    class REXExtensionDataSerializable : ISerializable
    {
        public REXExtensionDataSerializable()
        {
            
        }

        internal REXExtensionDataSerializable(SerializationInfo info, StreamingContext ctx)
        {
                    
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctx)
        {
           
        }
    }
}
