/*
 * Keeps a list of top-level DataDam components in the current document, ordered by their canvas
 * pivot Y, along with an expanded flag that is saved with the file. The list is rebuilt when the
 * component is added to a document and on every solution. It is also rebuilt whenever a batch of
 * added or deleted objects contains a DataDam. Each rebuild expires the attribute layout so the
 * drawn size follows the list. Document event handlers are attached on addition and detached on
 * removal, and SolveInstance retries the attachment if no document was found earlier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;

namespace NorriNex
{
    public class DataDamControllerComponent : GH_Component
    {
        public bool IsExpanded { get; private set; } = true;
        /// <summary>
        /// Replaced by a new list on each scan, so a reference taken earlier keeps the old
        /// contents.
        /// </summary>
        public List<GH_DataDamComponent> FoundDataDams = new List<GH_DataDamComponent>();
        /// <summary>
        /// Set only once handlers are actually attached, which stops SolveInstance from subscribing
        /// again on every solution.
        /// </summary>
        private bool _subscribedToEvents = false;

        public DataDamControllerComponent() : base("DataDam Controller", "DamCtrl", "Creates a remote to view and control all DataDam components on the canvas.", "Wizard", "C | Controls") { }

        public void ToggleExpandedState()
        {
            // Layout must be expired, not just repainted, because the collapsed and expanded
            // states have different bounds.
            IsExpanded = !IsExpanded;
            this.Attributes.ExpireLayout(); // Запрашиваем полную перерисовку размера и положения
            Instances.ActiveCanvas.Refresh();
        }

        public override Guid ComponentGuid => new Guid("AB2D5D0E-E58B-4B69-957F-F8C0DB61F016");
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.hourglass;

        public override void CreateAttributes()
        {
            m_attributes = new DataDamControllerAttributes(this);
        }

        // 2. Сохранение и чтение состояния
        // ---------------------------------

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Written under the same key that Read expects.
            writer.SetBoolean("IsExpanded", IsExpanded);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            IsExpanded = reader.GetBoolean("IsExpanded");
            return base.Read(reader);
        }



        // 3. Основная логика компонента
        // -------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Rescans on every solution, so the order follows components that were moved on the
            // canvas.
            ScanForDataDams();
            if (!_subscribedToEvents)
            {
                SubscribeToDocumentEvents();
            }
        }



        // 4. Сканирование документа
        // ---------------------------------------------
        public void ScanForDataDams()
        {
            // With no document the previous list is kept unchanged.
            var doc = this.OnPingDocument();
            if (doc == null) return;

            // Учитываем только компоненты верхнего уровня (не находящиеся внутри Cluster'ов).
            FoundDataDams = doc.Objects
                .OfType<GH_DataDamComponent>()
                .Where(c => c.Attributes != null && c.Attributes.IsTopLevel)
                .OrderBy(c => c.Attributes.Pivot.Y)
                .ToList();

            // Attributes can be null before CreateAttributes has run.
            if (this.Attributes != null)
            {
                this.Attributes.ExpireLayout();
            }
        }

        // 5. Подписка на события документа
        // -------------------------------------------------------------
        private void SubscribeToDocumentEvents()
        {
            var doc = this.OnPingDocument();
            if (doc != null)
            {
                // One handler serves both events, since either one can change the set of DataDams.
                doc.ObjectsAdded += OnDocumentObjectsChanged;
                doc.ObjectsDeleted += OnDocumentObjectsChanged;
                _subscribedToEvents = true;
            }
        }

        private void UnsubscribeFromDocumentEvents()
        {
            var doc = this.OnPingDocument();
            if (doc != null)
            {
                doc.ObjectsAdded -= OnDocumentObjectsChanged;
                doc.ObjectsDeleted -= OnDocumentObjectsChanged;
            }
        }

        /// <summary>
        /// Batches without a DataDam are ignored. ExpireSolution(true) triggers a new solution,
        /// which scans again in SolveInstance.
        /// </summary>
        private void OnDocumentObjectsChanged(object sender, GH_DocObjectEventArgs e)
        {
            // Если в изменениях есть DataDam компонент, перезапускаем сканирование
            if (e.Objects.Any(obj => obj is GH_DataDamComponent))
            {
                this.ScanForDataDams();
                this.ExpireSolution(true);
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Scanning here fills the list before the first solution runs.
            SubscribeToDocumentEvents();
            this.ScanForDataDams();
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            UnsubscribeFromDocumentEvents();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// No parameters: the component works only through its attributes and document events.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) { }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { }
    }
}
