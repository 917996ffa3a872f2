using System;

namespace REX.Common.Revit.Groups
{
    /// <summary>
    /// GUIDs of the framework's shared-parameter definitions that are checked before any
    /// definition file is read.
    /// </summary>
    public static class RExtensionsCommon
    {
        /// <summary>
        /// The definition "Extensions.Parameters" of the group "Extensions.&lt;version&gt;" in the
        /// framework's file REXParams.&lt;version&gt;.txt: the version kept on ProjectInformation. The
        /// file must carry this GUID for that definition.
        /// </summary>
        public static Guid getREXParameters_Region_CommonId { get; } = new Guid("F019B4D3-BD0D-4535-B95C-912F9482E708");
    }
}
