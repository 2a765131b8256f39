// Plain stand-in for WpfMath 2 / XamlMath (LaTeX formulas drawn through WPF): WPF does not run here, so the members
// the project calls exist for it to compile; parsing keeps the formula text and rendering reports that WPF is missing.
using System;

namespace XamlMath
{
    public interface IBrush { }

    public class TexFormula
    {
        internal TexFormula(string source) { Source = source; }

        internal string Source { get; }
        internal IBrush Foreground { get; private set; }
        internal IBrush Background { get; private set; }

        public void SetForeground(IBrush brush) => Foreground = brush;
        public void SetBackground(IBrush brush) => Background = brush;
    }

    public class TexFormulaParser
    {
        public TexFormula Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("The formula is empty.", nameof(value));
            return new TexFormula(value);
        }
    }
}

namespace WpfMath.Parsers
{
    public static class WpfTeXFormulaParser
    {
        public static XamlMath.TexFormulaParser Instance { get; } = new XamlMath.TexFormulaParser();
    }
}

namespace WpfMath.Rendering
{
    public class WpfBrush : XamlMath.IBrush
    {
        private readonly object _brush; // kept untyped, so that listing the stand-ins' types needs no WPF

        private WpfBrush(object brush) { _brush = brush; }

        public static WpfBrush FromBrush(System.Windows.Media.Brush brush) => new WpfBrush(brush);
    }
}

namespace WpfMath.Converters
{
    /// <summary>WpfMath's SVG converter; the project imports its namespace and calls none of it.</summary>
    public class SVGConverter { }
}

namespace WpfMath
{
    public static class WpfTeXFormulaExtensions
    {
        /// <summary>WpfMath lays the formula out with WPF and encodes it as PNG; WPF does not run here.</summary>
        public static byte[] RenderToPng(this XamlMath.TexFormula formula, double scale, double x, double y, string systemTextFontName) =>
            throw new PlatformNotSupportedException("Rendering a LaTeX formula needs WPF, which does not run here.");
    }
}
