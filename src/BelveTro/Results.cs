/*
 * Keeps the extension's results in one ResultsSerializable object, which the formatter writes and
 * reads whole. After each load the new object gets its back-reference to this container again.
 */
using System.IO;
using System.Runtime.Serialization;
using REX.Common;

namespace REX.BelveTro
{
    // Results container of the extension (the twin of Data); the binary hooks and defaults are the base ones
    internal class Results : REXResults
    {
        internal ResultsSerializable ResultsSerializableRef;

        public Results(REXExtension Ext) : base(Ext)
        {
            VersionCurrent = 1;

            ResultsSerializableRef = new ResultsSerializable();
            ResultsSerializableRef.SetResultsReference(this);
        }

        protected override bool OnSave(ref Stream DataStream, ref IFormatter DataFormater)
        {
            // With no results object nothing is written, yet the save still reports success.
            if (ResultsSerializableRef != null)
                DataFormater.Serialize(DataStream, ResultsSerializableRef);

            return true;
        }

        protected override bool OnLoad(ref Stream DataStream, ref IFormatter DataFormater)
        {
            ResultsSerializableRef = (ResultsSerializable)DataFormater.Deserialize(DataStream);
            ResultsSerializableRef.SetResultsReference(this);

            return true;
        }
    }
}
