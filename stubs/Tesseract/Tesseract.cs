// Stand-in for the Tesseract .NET wrapper: hands the recognition on to Debian's tesseract-ocr command
// (language data from tesseract-ocr-eng, or the folder given as the data path).
using System;
using System.Diagnostics;
using System.IO;

namespace Tesseract
{
    public enum EngineMode { TesseractOnly = 0, LstmOnly = 1, TesseractAndLstm = 2, Default = 3 }

    public class TesseractEngine : IDisposable
    {
        private readonly string _dataPath, _language;
        private readonly EngineMode _mode;

        public TesseractEngine(string dataPath, string language, EngineMode engineMode)
        {
            if (!File.Exists(Path.Combine(dataPath, language + ".traineddata")))
                throw new TesseractException("Failed to initialise tesseract engine: no " + language + ".traineddata in " + dataPath);
            _dataPath = dataPath;
            _language = language;
            _mode = engineMode;
        }

        /// <summary>
        /// Unlike the real wrapper, which throws if Process is called again before the earlier Page
        /// is disposed, this stub starts one tesseract command per call.
        /// </summary>
        public Page Process(Pix image)
        {
            var info = new ProcessStartInfo("tesseract")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.Arguments = $"\"{image.FileName}\" stdout --tessdata-dir \"{_dataPath}\" -l {_language} --oem {(int)_mode}";
            using (var process = System.Diagnostics.Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new TesseractException(error.Result);
                return new Page(text);
            }
        }

        /// <summary>
        /// Dispose does nothing here, while the real engine frees its native Tesseract instance.
        /// </summary>
        public void Dispose() { }
    }

    public class Pix : IDisposable
    {
        private Pix(string fileName) { FileName = fileName; }

        internal string FileName { get; }

        public static Pix LoadFromFile(string filename)
        {
            if (!File.Exists(filename)) throw new IOException("Failed to load image: " + filename);
            return new Pix(Path.GetFullPath(filename));
        }

        public void Dispose() { }
    }

    public class Page : IDisposable
    {
        private readonly string _text;

        internal Page(string text) { _text = text; }

        public string GetText() => _text;

        public void Dispose() { }
    }

    public class TesseractException : Exception
    {
        public TesseractException(string message) : base(message) { }
    }
}
