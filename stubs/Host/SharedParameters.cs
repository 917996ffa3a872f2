// Stands in for the host CAD application's shared-parameter definition files.
// A definition file is a plain text file, one entry a line, fields separated by a TAB:
//   GROUP<TAB>name                       a group
//   PARAM<TAB>guid<TAB>name<TAB>group    a definition in a group declared on an earlier line
// Blank lines and lines starting with '#' are skipped. Any other line, a bad GUID or a group not
// declared before makes the file unreadable. The GUIDs come from the file, so they are the same
// on every open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.Revit.DB
{
    public class DefinitionFile
    {
        public DefinitionGroupCollection Groups { get; } = new DefinitionGroupCollection();

        // Null when the file is missing or unreadable.
        internal static DefinitionFile Read(string path)
        {
            try
            {
                DefinitionFile file = new DefinitionFile();
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] f = line.Split('\t');
                    if (f[0] == "GROUP")
                        file.Groups.List.Add(new DefinitionGroup(f[1]));
                    else if (f[0] == "PARAM")
                        file.Groups.List.Find(g => g.Name == f[3]).Definitions.List.Add(new ExternalDefinition(f[2], new Guid(f[1])));
                    else if (line.Trim() != "" && !line.StartsWith("#"))
                        return null;
                }
                return file;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class DefinitionGroupCollection : HostCollection<DefinitionGroup>
    {
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public DefinitionCollection Definitions { get; } = new DefinitionCollection();
    }

    public class DefinitionCollection : HostCollection<ExternalDefinition>
    {
    }

    public class ExternalDefinition
    {
        internal ExternalDefinition(string name, Guid guid)
        {
            Name = name;
            GUID = guid;
        }

        public string Name { get; }
        public Guid GUID { get; }
    }
}
