/*
 * Drives the block components through TestHost against RhinoDoc.ActiveDoc, whose
 * InstanceDefinitions table holds the blocks. The first test creates a block from two geometries,
 * edits its description and reads it back by its position in Block Info's names. The second test
 * exports a block that has a linked source file and loads the export into new documents. It checks
 * that the link is restored, and that loading over an existing block of the same name updates that
 * definition rather than replacing it.
 */
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Xunit;

namespace NorriNex.Tests
{
    public class BlockTests
    {
        [Fact]
        public void CreateEditAndInspectABlock()
        {
            var create = TestHost.Start("Create Block", "Geometry=polyline:0,0,0;1,0,0;1,1,0;box:0,0,0,1,1,1", "Base Point=1,1,0", "Name=Desk", "Add to Document=true");
            Assert.Equal(true, create.Values("Success")[0]);
            var edit = TestHost.Start("Edit Block", "Name=Desk", "Description=Oak desk", "Modify=true");
            Assert.Equal(true, edit.Values("Success")[0]);
            var names = TestHost.Start("Block Info").Values("Names");
            // Block Info selects by index, so the index is the position of "Desk" in the
            // unfiltered Names output.
            var info = TestHost.Start("Block Info", "Index=" + names.IndexOf("Desk"));
            Assert.Equal("Oak desk", info.Values("Selected Description")[0]);
            Assert.Equal(2, info.Values("Selected Geometries").Count);
        }

        [Fact]
        public void ExportedBlocksLoadBackWithTheirLinks()
        {
            var doc = RhinoDoc.ActiveDoc;
            var folder = TestData.NewFolder();
            var source = Path.Combine(folder, "lamp-source.3dm");
            // ModifySourceArchive fails unless the file exists, so a small placeholder file is
            // written first.
            File.WriteAllText(source, "File3dm 7\n");
            TestHost.Start("Create Block", "Geometry=line:0,0,0,0,0,2", "Name=Lamp", "Add to Document=true");
            doc.InstanceDefinitions.ModifySourceArchive(doc.InstanceDefinitions.Find("Lamp").Index, FileReference.CreateFromFullPath(source), InstanceDefinitionUpdateType.Linked, true);
            var file = Path.Combine(folder, "blocks.3dm");
            var export = TestHost.Start("Export Blocks", "File Path=" + file, "Export=true");
            Assert.Equal(true, export.Values("Success")[0]);

            // A new document starts with an empty definition table, so the block can only come
            // from the loaded file.
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var load = TestHost.Start("Load Blocks", "File Path=" + file, "Load=true");
            load.Run(100);
            Assert.Contains("Lamp", load.Values("Linked Blocks").Cast<string>());
            Assert.Equal(source, RhinoDoc.ActiveDoc.InstanceDefinitions.Find("Lamp").SourceArchive);

            // Replacing keeps the document's own definition, and so its placed instances
            RhinoDoc.ActiveDoc = new RhinoDoc();
            TestHost.Start("Create Block", "Geometry=box:0,0,0,1,1,1", "Name=Lamp", "Add to Document=true");
            var lamp = RhinoDoc.ActiveDoc.InstanceDefinitions.Find("Lamp");
            TestHost.Start("Load Blocks", "File Path=" + file, "Load=true").Run(100);
            Assert.Same(lamp, RhinoDoc.ActiveDoc.InstanceDefinitions.Find("Lamp"));
            // The kept definition now holds the single line curve from the file instead of the
            // box, so loading changed its geometry in place.
            Assert.IsAssignableFrom<Rhino.Geometry.Curve>(lamp.GetObjects().Single().Geometry);
        }
    }
}
