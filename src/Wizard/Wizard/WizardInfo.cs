/*
 * Supplies the assembly metadata that Grasshopper reads to name, describe and identify the plugin,
 * with no icon.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace GhPotraceComponent
{
    public class NorriNexInfo : GH_AssemblyInfo
    {
        public override string Name => "WizardPlugin";

        public override Bitmap Icon => null;

        public override string Description => "Wizard plugin Created by Alex Example 2025";

        /// <summary>
        /// A new Guid is built on each access, but always from the same literal, so the identifier
        /// stays constant.
        /// </summary>
        public override Guid Id => new Guid("A72E248E-2821-4E98-B192-846F2FD6CB9D");

        public override string AuthorName => "Alex Example";

        public override string AuthorContact => "alex.example@mail.example";

        public override string Version => "1.5.9";
    }

}
