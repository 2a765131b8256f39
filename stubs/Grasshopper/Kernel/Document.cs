// Stand-in for Grasshopper's document: its objects, solving in dependency order, expiring and scheduled solutions.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public enum GH_ProcessStep { Prepare, PreProcess, Process, PostProcess }

    public class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(GH_Document document, IEnumerable<IGH_DocumentObject> objects)
        {
            Document = document;
            Objects = objects.ToList();
        }

        public GH_Document Document { get; }
        public IList<IGH_DocumentObject> Objects { get; }
    }

    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document) { Document = document; }

        public GH_Document Document { get; }
    }

    public class GH_AttributesChangedEventArgs : EventArgs { }

    public class GH_Document
    {
        public delegate void SolutionStartEventHandler(object sender, GH_SolutionEventArgs e);

        /// <summary>Raised as each solution starts.</summary>
        public event SolutionStartEventHandler SolutionStart;

        /// <summary>When false, no document solves (the editor's lock-solver switch).</summary>
        public static bool EnableSolutions { get; set; } = true;

        public delegate void GH_ScheduleDelegate(GH_Document doc);
        public delegate void ObjectsAddedEventHandler(object sender, GH_DocObjectEventArgs e);
        public delegate void ObjectsDeletedEventHandler(object sender, GH_DocObjectEventArgs e);

        public event ObjectsAddedEventHandler ObjectsAdded;
        public event ObjectsDeletedEventHandler ObjectsDeleted;

        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private readonly List<KeyValuePair<DateTime, GH_ScheduleDelegate>> _schedules = new List<KeyValuePair<DateTime, GH_ScheduleDelegate>>();
        private bool _solveAgain;

        public Guid DocumentID { get; } = Guid.NewGuid();
        public List<IGH_DocumentObject> Objects => _objects;
        public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.Prepare;
        public GH_UndoUtil UndoUtil { get; } = new GH_UndoUtil();
        public bool Enabled { get; set; } = true;

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, _objects.Count);

        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            _objects.Insert(Math.Min(Math.Max(index, 0), _objects.Count), obj);
            if (obj is GH_DocumentObject d) d.m_document = this;
            obj.Attributes?.PerformLayout();
            obj.AddedToDocument(this);
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            obj.RemovedFromDocument(this);
            if (obj is GH_DocumentObject d) d.m_document = null;
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (var obj in _objects)
            {
                if (obj.InstanceGuid == id) return obj;
                if (!topLevelOnly && obj is IGH_Component c)
                    foreach (var p in c.Params.Input.Concat(c.Params.Output))
                        if (p.InstanceGuid == id) return p;
            }
            return null;
        }

        /// <summary>Solves every object that is not computed, upstream objects first.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (SolutionState == GH_ProcessStep.Process)
            {
                _solveAgain = true;
                return;
            }
            if (!Enabled || !EnableSolutions) return;
            if (expireAllObjects)
                foreach (var a in _objects.OfType<GH_ActiveObject>()) a.ClearData();
            SolutionState = GH_ProcessStep.Process;
            try
            {
                SolutionStart?.Invoke(this, new GH_SolutionEventArgs(this));
                var done = new HashSet<IGH_ActiveObject>();
                foreach (var a in _objects.OfType<IGH_ActiveObject>().ToList()) Solve(a, done);
            }
            finally
            {
                SolutionState = GH_ProcessStep.PostProcess;
            }
            if (_solveAgain)
            {
                _solveAgain = false;
                NewSolution(false);
                return;
            }
            foreach (var obj in _objects.ToList()) (obj.Attributes as IGH_LayoutRefresh)?.RefreshLayout();
            SolutionFinished?.Invoke(this);
        }

        /// <summary>After each solution: the canvas that shows this document paints it again.</summary>
        internal event Action<GH_Document> SolutionFinished;

        private void Solve(IGH_ActiveObject obj, HashSet<IGH_ActiveObject> done)
        {
            if (!done.Add(obj)) return;
            if (obj is GH_ActiveObject active)
                foreach (var up in active.UpStreamObjects()) Solve(up, done);
            if (obj.Phase == GH_SolutionPhase.Computed) return;
            obj.CollectData();
            obj.ComputeData();
        }

        public void ScheduleSolution(int delay) => ScheduleSolution(delay, null);

        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            // Grasshopper starts a scheduled solution on its own timer once the delay has passed.
            // In this stub the request is only queued, and nothing runs until RunDueSchedules is
            // called.
            lock (_schedules) _schedules.Add(new KeyValuePair<DateTime, GH_ScheduleDelegate>(DateTime.UtcNow.AddMilliseconds(Math.Max(0, delay)), callback));
        }

        /// <summary>The host's timer: runs the callbacks that are due, then a new solution. False when none was due.</summary>
        public bool RunDueSchedules()
        {
            var now = DateTime.UtcNow;
            List<KeyValuePair<DateTime, GH_ScheduleDelegate>> due;
            lock (_schedules)
            {
                due = _schedules.Where(s => s.Key <= now).ToList();
                foreach (var s in due) _schedules.Remove(s);
            }
            if (due.Count == 0) return false;
            foreach (var s in due) s.Value?.Invoke(this);
            NewSolution(false);
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Undo
{
    public class GH_UndoUtil
    {
        /// <summary>The stand-in keeps no undo history: each record gets its id only.</summary>
        public Guid RecordEvent(string name) => Guid.NewGuid();

        public Guid RecordLayoutEvent(string name, IGH_DocumentObject obj) => RecordEvent(name);
        public Guid RecordAddObjectEvent(string name, IGH_DocumentObject obj) => RecordEvent(name);
    }
}
