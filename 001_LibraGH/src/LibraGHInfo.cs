/*
 * Supplies the assembly-level metadata that Grasshopper reads for the plugin: its name, version
 * string, description, author fields and a fixed identifier.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace LibraGH
{
    public class LibraGHInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "LibraGH";
            }
        }
        public override string Version
        {
            get
            {
                return "version 1.3.7";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                // Returning null gives the assembly no icon of its own.
                return null;
            }
        }

        public override string Description
        {
            get
            {
                return "The implementation of a grammar for the generation of structural topologies";
            }
        }
        public override Guid Id
        {
            get
            {
                // This GUID identifies the whole assembly to Grasshopper, separate from each
                // component's ComponentGuid, and must stay fixed.
                return new Guid("b7588e62-67bf-4f6a-a0ba-9ec50fdbc9a0");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "Jane Doe";
            }
        }
        public override string AuthorContact
        {
            get
            {
                return "jane.doe@author.example";
            }
        }
    }
}
