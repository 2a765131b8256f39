// Stand-in for Grasshopper's Data Dam: passes its data on once its delay has run out after the data changed.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Components
{
    public class GH_DataDamComponent : GH_Component
    {
        public enum BufferMode { Manual, StartTimer }

        private List<IGH_Goo> _released = new List<IGH_Goo>();
        private bool _waiting;
        private bool _release;

        public GH_DataDamComponent() : base("Data Dam", "Dam", "Delay data on its way through the document", "Params", "Util") { }

        public override Guid ComponentGuid => new Guid("f3230ecb-3631-4d6f-86f2-ef4b2ed37f45");
        public TimeSpan Delay { get; set; } = TimeSpan.Zero;
        public BufferMode Mode { get; set; } = BufferMode.Manual;

        protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddGenericParameter("Data A", "A", "Data to buffer", GH_ParamAccess.list);
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Data A", "A", "Buffered data", GH_ParamAccess.list);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var data = new List<IGH_Goo>();
            DA.GetDataList(0, data);
            if (_release || Mode != BufferMode.StartTimer || Delay <= TimeSpan.Zero)
            {
                _released = data;
                _release = false;
            }
            else if (!_waiting)
            {
                _waiting = true;
                OnPingDocument()?.ScheduleSolution((int)Delay.TotalMilliseconds, doc =>
                {
                    _waiting = false;
                    _release = true;
                    ExpireSolution(false);
                });
            }
            DA.SetDataList(0, _released);
        }
    }
}
