/*
 * Extension data of the Data type, which carries the full saved header.
 */
namespace REX.Common
{
    public class REXData : REXExtensionData 
    {
        public REXData (REXExtension Ext) : base(Ext)
        {
            DataTypeVal = DataType.Data;
        }
    }
}
