// Stand-in for Ghostscript.NET's rasterizer: hands the work on to Debian's ghostscript (gs) command.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace Ghostscript.NET.Rasterizer
{
    public class GhostscriptRasterizer : IDisposable
    {
        private string _path;

        public int PageCount { get; private set; }

        public void Open(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Could not find the PDF file", path);
            _path = Path.GetFullPath(path);
            var count = Run($"-q -dNODISPLAY -dNOSAFER -dNOPAUSE -dBATCH -c \"({Escape(_path)}) (r) file runpdfbegin pdfpagecount = quit\"");
            PageCount = int.Parse(count.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>Renders one page (1-based) at the given resolution.</summary>
        public Image GetPage(int dpi, int pageNumber)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                Run($"-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=png16m -r{dpi} -dFirstPage={pageNumber} -dLastPage={pageNumber} -sOutputFile=\"{file}\" \"{_path}\"");
                using (var image = Image.FromFile(file)) return new Bitmap(image);
            }
            finally
            {
                if (File.Exists(file)) File.Delete(file);
            }
        }

        private static string Escape(string path) => path.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

        private static string Run(string arguments)
        {
            var info = new ProcessStartInfo("gs", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException("ghostscript: " + error.Result + output);
                return output;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Ghostscript.NET's rasterizer closes the open
        /// document and releases its Ghostscript instance.
        /// </summary>
        public void Dispose() { }
    }
}
