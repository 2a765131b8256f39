// Stands in for RhinoCommon's Rhino.DocObjects.Material: a named render material that keeps its bitmap texture's path.
using System.IO;

namespace Rhino.DocObjects
{
    public class Material
    {
        public string Name { get; set; } = "";
        public System.Drawing.Color DiffuseColor { get; set; } = System.Drawing.Color.White;
        public string BitmapTexturePath { get; private set; }

        /// <summary>Takes the texture when the file exists, as Rhino does.</summary>
        public bool SetBitmapTexture(string filename)
        {
            if (!File.Exists(filename)) return false;
            BitmapTexturePath = filename;
            return true;
        }
    }
}
