using System;

namespace REX.Common
{
    /// <summary>
    /// One shared parameter of the framework: its kind, its definition name ("Extensions." + Name)
    /// and the GUID taken from the definition file.
    /// </summary>
    public class REXParameter
    {
        public enum ParameterType
        {
            Id,
            Extension,
            Data,
            Data1,
            Data2,
            Data3,
            Data4,
            Group,
            Position,
            Extensions,
            Buffer,
            Buffer1,
            Buffer2,
            Buffer3,
            Buffer4,
            Buffer5,
            Buffer6,
            Buffer7,
            Buffer8,
            Buffer9,
            Tag,
            ViewId,
            Parameters,
            New
        }

        public enum ParameterState
        {
            Ok,
            Copied,
            Other,
            Missing,
            Invalid
        }

        public REXParameter(ParameterType type)
        {
            this.Type = type;
        }

        public ParameterType Type { get; private set; }

        public string Name { get { return this.Type.ToString(); } }

        /// <summary>
        /// Guid.Empty until the definition file assigns it.
        /// </summary>
        public Guid Id { get; set; }
    }
}
