using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace NorriNex.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("NorriNex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static Bitmap _bool => (Bitmap)ResourceManager.GetObject("bool", resourceCulture);
        internal static Bitmap accoutl => (Bitmap)ResourceManager.GetObject("accoutl", resourceCulture);
        internal static Bitmap address => (Bitmap)ResourceManager.GetObject("address", resourceCulture);
        internal static Bitmap alphashape => (Bitmap)ResourceManager.GetObject("alphashape", resourceCulture);
        internal static Bitmap apply => (Bitmap)ResourceManager.GetObject("apply", resourceCulture);
        internal static Bitmap bctrl => (Bitmap)ResourceManager.GetObject("bctrl", resourceCulture);
        internal static Bitmap bend => (Bitmap)ResourceManager.GetObject("bend", resourceCulture);
        internal static byte[] bill => (byte[])ResourceManager.GetObject("bill", resourceCulture);
        internal static Bitmap block => (Bitmap)ResourceManager.GetObject("block", resourceCulture);
        internal static Bitmap blurn => (Bitmap)ResourceManager.GetObject("blurn", resourceCulture);
        internal static Bitmap btom => (Bitmap)ResourceManager.GetObject("btom", resourceCulture);
        internal static byte[] bvh => (byte[])ResourceManager.GetObject("bvh", resourceCulture);
        internal static Bitmap calc => (Bitmap)ResourceManager.GetObject("calc", resourceCulture);
        internal static Bitmap clip => (Bitmap)ResourceManager.GetObject("clip", resourceCulture);
        internal static Bitmap cluster => (Bitmap)ResourceManager.GetObject("cluster", resourceCulture);
        internal static Bitmap cmp => (Bitmap)ResourceManager.GetObject("cmp", resourceCulture);
        internal static Bitmap cmslider => (Bitmap)ResourceManager.GetObject("cmslider", resourceCulture);
        internal static Bitmap convertgeosph => (Bitmap)ResourceManager.GetObject("convertgeosph", resourceCulture);
        internal static Bitmap coordsaddress => (Bitmap)ResourceManager.GetObject("coordsaddress", resourceCulture);
        internal static Bitmap crv => (Bitmap)ResourceManager.GetObject("crv", resourceCulture);
        internal static Bitmap cshapes => (Bitmap)ResourceManager.GetObject("cshapes", resourceCulture);
        internal static Bitmap ctable => (Bitmap)ResourceManager.GetObject("ctable", resourceCulture);
        internal static Bitmap ctoim => (Bitmap)ResourceManager.GetObject("ctoim", resourceCulture);
        internal static Bitmap ctrls => (Bitmap)ResourceManager.GetObject("ctrls", resourceCulture);
        internal static Bitmap cvrt2 => (Bitmap)ResourceManager.GetObject("cvrt2", resourceCulture);
        internal static Bitmap dishid => (Bitmap)ResourceManager.GetObject("dishid", resourceCulture);
        internal static Bitmap dshapes => (Bitmap)ResourceManager.GetObject("dshapes", resourceCulture);
        internal static Bitmap earthglobe => (Bitmap)ResourceManager.GetObject("earthglobe", resourceCulture);
        internal static Bitmap editblock => (Bitmap)ResourceManager.GetObject("editblock", resourceCulture);
        internal static Bitmap editdim => (Bitmap)ResourceManager.GetObject("editdim", resourceCulture);
        internal static Bitmap eins => (Bitmap)ResourceManager.GetObject("eins", resourceCulture);
        internal static Bitmap epw => (Bitmap)ResourceManager.GetObject("epw", resourceCulture);
        internal static Bitmap flow => (Bitmap)ResourceManager.GetObject("flow", resourceCulture);
        internal static Bitmap form => (Bitmap)ResourceManager.GetObject("form", resourceCulture);
        internal static Bitmap fspy => (Bitmap)ResourceManager.GetObject("fspy", resourceCulture);
        internal static Bitmap geoarc => (Bitmap)ResourceManager.GetObject("geoarc", resourceCulture);
        internal static Bitmap geoloc => (Bitmap)ResourceManager.GetObject("geoloc", resourceCulture);
        internal static Bitmap geopath => (Bitmap)ResourceManager.GetObject("geopath", resourceCulture);
        internal static Bitmap gif => (Bitmap)ResourceManager.GetObject("gif", resourceCulture);
        internal static Bitmap gifanimation => (Bitmap)ResourceManager.GetObject("gifanimation", resourceCulture);
        internal static Bitmap globe => (Bitmap)ResourceManager.GetObject("globe", resourceCulture);
        internal static Bitmap group => (Bitmap)ResourceManager.GetObject("group", resourceCulture);
        internal static Bitmap groups => (Bitmap)ResourceManager.GetObject("groups", resourceCulture);
        internal static Bitmap grp => (Bitmap)ResourceManager.GetObject("grp", resourceCulture);
        internal static Bitmap gshapes => (Bitmap)ResourceManager.GetObject("gshapes", resourceCulture);
        internal static Bitmap hatch => (Bitmap)ResourceManager.GetObject("hatch", resourceCulture);
        internal static Bitmap hide1 => (Bitmap)ResourceManager.GetObject("hide1", resourceCulture);
        internal static Bitmap homeaddress => (Bitmap)ResourceManager.GetObject("homeaddress", resourceCulture);
        internal static Bitmap hourglass => (Bitmap)ResourceManager.GetObject("hourglass", resourceCulture);
        internal static byte[] ies1 => (byte[])ResourceManager.GetObject("ies1", resourceCulture);
        internal static byte[] ies2 => (byte[])ResourceManager.GetObject("ies2", resourceCulture);
        internal static byte[] iesbill => (byte[])ResourceManager.GetObject("iesbill", resourceCulture);
        internal static byte[] iesdata => (byte[])ResourceManager.GetObject("iesdata", resourceCulture);
        internal static Bitmap im => (Bitmap)ResourceManager.GetObject("im", resourceCulture);
        internal static Bitmap imC => (Bitmap)ResourceManager.GetObject("imC", resourceCulture);
        internal static Bitmap img2pdf => (Bitmap)ResourceManager.GetObject("img2pdf", resourceCulture);
        internal static Bitmap latex2 => (Bitmap)ResourceManager.GetObject("latex2", resourceCulture);
        internal static Bitmap lbox => (Bitmap)ResourceManager.GetObject("lbox", resourceCulture);
        internal static byte[] liste => (byte[])ResourceManager.GetObject("liste", resourceCulture);
        internal static Bitmap loadblock => (Bitmap)ResourceManager.GetObject("loadblock", resourceCulture);
        internal static Bitmap lock_ => (Bitmap)ResourceManager.GetObject("lock_", resourceCulture);
        internal static Bitmap Lock2 => (Bitmap)ResourceManager.GetObject("Lock2", resourceCulture);
        internal static Bitmap loop => (Bitmap)ResourceManager.GetObject("loop", resourceCulture);
        internal static Bitmap loop_1 => (Bitmap)ResourceManager.GetObject("loop_1", resourceCulture);
        internal static Bitmap mael => (Bitmap)ResourceManager.GetObject("mael", resourceCulture);
        internal static Bitmap measure => (Bitmap)ResourceManager.GetObject("measure", resourceCulture);
        internal static Bitmap merge_planar => (Bitmap)ResourceManager.GetObject("merge_planar", resourceCulture);
        internal static Bitmap meshclr => (Bitmap)ResourceManager.GetObject("meshclr", resourceCulture);
        internal static Bitmap meshoffset => (Bitmap)ResourceManager.GetObject("meshoffset", resourceCulture);
        internal static Bitmap minsum => (Bitmap)ResourceManager.GetObject("minsum", resourceCulture);
        internal static Bitmap mslider => (Bitmap)ResourceManager.GetObject("mslider", resourceCulture);
        internal static Bitmap multi_hatch => (Bitmap)ResourceManager.GetObject("multi_hatch", resourceCulture);
        internal static Bitmap names => (Bitmap)ResourceManager.GetObject("names", resourceCulture);
        internal static Bitmap ocr => (Bitmap)ResourceManager.GetObject("ocr", resourceCulture);
        internal static Bitmap oll2 => (Bitmap)ResourceManager.GetObject("oll2", resourceCulture);
        internal static Bitmap osm => (Bitmap)ResourceManager.GetObject("osm", resourceCulture);
        internal static Bitmap outl => (Bitmap)ResourceManager.GetObject("outl", resourceCulture);
        internal static Bitmap padlock => (Bitmap)ResourceManager.GetObject("padlock", resourceCulture);
        internal static Bitmap padunlock => (Bitmap)ResourceManager.GetObject("padunlock", resourceCulture);
        internal static Bitmap pathanaly => (Bitmap)ResourceManager.GetObject("pathanaly", resourceCulture);
        internal static Bitmap pause => (Bitmap)ResourceManager.GetObject("pause", resourceCulture);
        internal static byte[] pc_loud => (byte[])ResourceManager.GetObject("pc_loud", resourceCulture);
        internal static byte[] pcloud => (byte[])ResourceManager.GetObject("pcloud", resourceCulture);
        internal static Bitmap pdf => (Bitmap)ResourceManager.GetObject("pdf", resourceCulture);
        internal static Bitmap pen => (Bitmap)ResourceManager.GetObject("pen", resourceCulture);
        internal static Bitmap persp => (Bitmap)ResourceManager.GetObject("persp", resourceCulture);
        internal static Bitmap perspshadow => (Bitmap)ResourceManager.GetObject("perspshadow", resourceCulture);
        internal static Bitmap pin => (Bitmap)ResourceManager.GetObject("pin", resourceCulture);
        internal static Bitmap pinreg => (Bitmap)ResourceManager.GetObject("pinreg", resourceCulture);
        internal static Bitmap play => (Bitmap)ResourceManager.GetObject("play", resourceCulture);
        internal static Bitmap pnearest => (Bitmap)ResourceManager.GetObject("pnearest", resourceCulture);
        internal static Bitmap prev => (Bitmap)ResourceManager.GetObject("prev", resourceCulture);
        internal static Bitmap projectgeopt => (Bitmap)ResourceManager.GetObject("projectgeopt", resourceCulture);
        internal static Bitmap pts => (Bitmap)ResourceManager.GetObject("pts", resourceCulture);
        internal static Bitmap rbtn => (Bitmap)ResourceManager.GetObject("rbtn", resourceCulture);
        internal static Bitmap remote_control => (Bitmap)ResourceManager.GetObject("remote-control", resourceCulture);
        internal static Bitmap reset => (Bitmap)ResourceManager.GetObject("reset", resourceCulture);
        internal static Bitmap rev => (Bitmap)ResourceManager.GetObject("rev", resourceCulture);
        internal static Bitmap roofD => (Bitmap)ResourceManager.GetObject("roofD", resourceCulture);
        internal static Bitmap saveblock => (Bitmap)ResourceManager.GetObject("saveblock", resourceCulture);
        internal static Bitmap sborph => (Bitmap)ResourceManager.GetObject("sborph", resourceCulture);
        internal static Bitmap searchaddress => (Bitmap)ResourceManager.GetObject("searchaddress", resourceCulture);
        internal static Bitmap sel => (Bitmap)ResourceManager.GetObject("sel", resourceCulture);
        internal static Bitmap show => (Bitmap)ResourceManager.GetObject("show", resourceCulture);
        internal static Bitmap show1 => (Bitmap)ResourceManager.GetObject("show1", resourceCulture);
        internal static Bitmap skel => (Bitmap)ResourceManager.GetObject("skel", resourceCulture);
        internal static Bitmap skelp => (Bitmap)ResourceManager.GetObject("skelp", resourceCulture);
        internal static Bitmap sketch_cre => (Bitmap)ResourceManager.GetObject("sketch_cre", resourceCulture);
        internal static Bitmap sketch_edit => (Bitmap)ResourceManager.GetObject("sketch_edit", resourceCulture);
        internal static Bitmap slider => (Bitmap)ResourceManager.GetObject("slider", resourceCulture);
        internal static Bitmap stretch => (Bitmap)ResourceManager.GetObject("stretch", resourceCulture);
        internal static Bitmap strsk => (Bitmap)ResourceManager.GetObject("strsk", resourceCulture);
        internal static Bitmap subd => (Bitmap)ResourceManager.GetObject("subd", resourceCulture);
        internal static Bitmap t2i => (Bitmap)ResourceManager.GetObject("t2i", resourceCulture);
        internal static Bitmap taper => (Bitmap)ResourceManager.GetObject("taper", resourceCulture);
        internal static Bitmap tctrl => (Bitmap)ResourceManager.GetObject("tctrl", resourceCulture);
        internal static Bitmap text_editor => (Bitmap)ResourceManager.GetObject("text-editor", resourceCulture);
        internal static byte[] time => (byte[])ResourceManager.GetObject("time", resourceCulture);
        internal static byte[] time1 => (byte[])ResourceManager.GetObject("time1", resourceCulture);
        internal static Bitmap tree => (Bitmap)ResourceManager.GetObject("tree", resourceCulture);
        internal static byte[] treemp => (byte[])ResourceManager.GetObject("treemp", resourceCulture);
        internal static Bitmap twist => (Bitmap)ResourceManager.GetObject("twist", resourceCulture);
        internal static Bitmap unblock => (Bitmap)ResourceManager.GetObject("unblock", resourceCulture);
        internal static Bitmap union => (Bitmap)ResourceManager.GetObject("union", resourceCulture);
        internal static Bitmap unlock_ => (Bitmap)ResourceManager.GetObject("unlock_", resourceCulture);
        internal static Bitmap unlock2 => (Bitmap)ResourceManager.GetObject("unlock2", resourceCulture);
        internal static Bitmap vals => (Bitmap)ResourceManager.GetObject("vals", resourceCulture);
        internal static Bitmap valstree => (Bitmap)ResourceManager.GetObject("valstree", resourceCulture);
        internal static Bitmap vec => (Bitmap)ResourceManager.GetObject("vec", resourceCulture);
        internal static byte[] viewport => (byte[])ResourceManager.GetObject("viewport", resourceCulture);
        internal static byte[] voxel => (byte[])ResourceManager.GetObject("voxel", resourceCulture);
        internal static byte[] w_annot => (byte[])ResourceManager.GetObject("w_annot", resourceCulture);
        internal static Bitmap w_chart => (Bitmap)ResourceManager.GetObject("w_chart", resourceCulture);
        internal static byte[] w_count => (byte[])ResourceManager.GetObject("w_count", resourceCulture);
        internal static byte[] w_hatch => (byte[])ResourceManager.GetObject("w_hatch", resourceCulture);
        internal static byte[] w_pl => (byte[])ResourceManager.GetObject("w-pl", resourceCulture);
        internal static byte[] w_scott => (byte[])ResourceManager.GetObject("w_scott", resourceCulture);
        internal static byte[] w_tab => (byte[])ResourceManager.GetObject("w_tab", resourceCulture);
        internal static byte[] w_tdot => (byte[])ResourceManager.GetObject("w_tdot", resourceCulture);
        internal static Bitmap wave => (Bitmap)ResourceManager.GetObject("wave", resourceCulture);
        internal static Bitmap wcomb => (Bitmap)ResourceManager.GetObject("wcomb", resourceCulture);
        internal static byte[] web => (byte[])ResourceManager.GetObject("web", resourceCulture);
        internal static Bitmap wiz => (Bitmap)ResourceManager.GetObject("wiz", resourceCulture);
        internal static Bitmap wmat => (Bitmap)ResourceManager.GetObject("wmat", resourceCulture);
        internal static byte[] wtrans => (byte[])ResourceManager.GetObject("wtrans", resourceCulture);
        internal static Bitmap wtxt => (Bitmap)ResourceManager.GetObject("wtxt", resourceCulture);
        internal static Bitmap wviews => (Bitmap)ResourceManager.GetObject("wviews", resourceCulture);
    }
}
