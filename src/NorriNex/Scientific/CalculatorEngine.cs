/*
 * Runs the calculator's state machine. InputNumber builds the Display string digit by digit.
 * InputOperation stores the shown value as the left operand together with a pending binary
 * operator, and Calculate applies that operator to the value shown at that point. Display is the
 * only store of the current number: Value parses it back with the invariant culture and reads
 * anything unparsable, such as "Error", as 0. Every finished binary or one-number calculation
 * inserts a line at index 0 of History.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NorriNex
{
    /// <summary>The state of the Scientific Calculator: the number on display, a pending operation and the history (newest first).</summary>
    public class CalculatorEngine
    {
        private double operand;
        private string pendingOperation;
        /// <summary>
        /// Set after an operator, a result or π/e: the next digit replaces the display instead of
        /// extending it, and Backspace does nothing.
        /// </summary>
        private bool startNewEntry;

        public string Display { get; set; } = "0";
        public List<string> History { get; } = new List<string>();

        private double Value => double.TryParse(Display, NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : 0;

        /// <summary>
        /// NaN and infinity show as "Error"; other values are rounded to 12 decimals first, so 0.1
        /// + 0.2 (0.30000000000000004) shows as 0.3, then written with up to 15 significant digits.
        /// </summary>
        private static string Format(double value) =>
            double.IsNaN(value) || double.IsInfinity(value) ? "Error" : Math.Round(value, 12).ToString("G15", CultureInfo.InvariantCulture);

        public void InputNumber(string digit)
        {
            if (startNewEntry || Display == "Error")
            {
                Display = "0";
                startNewEntry = false;
            }
            if (digit == ".")
            {
                if (!Display.Contains(".")) Display += ".";
            }
            else
            {
                Display = Display == "0" ? digit : Display + digit;
            }
        }

        public void InputOperation(string operation)
        {
            // Chains operators. With 2 + 3 ×, the × computes 5 before it is stored. Pressing a
            // second operator before any new digit only replaces the pending one.
            if (pendingOperation != null && !startNewEntry) Calculate();
            operand = Value;
            pendingOperation = operation;
            startNewEntry = true;
        }

        public void Calculate()
        {
            if (pendingOperation == null) return;
            double right = Value;
            double result;
            switch (pendingOperation)
            {
                case "+": result = operand + right; break;
                case "-": result = operand - right; break;
                case "×": result = operand * right; break;
                // Division or modulo by zero gives NaN, so the result shows as "Error".
                case "÷": result = right == 0 ? double.NaN : operand / right; break;
                case "^": result = Math.Pow(operand, right); break;
                case "mod": result = right == 0 ? double.NaN : operand % right; break;
                // An unknown operator leaves the display, history and pending operation unchanged.
                default: return;
            }
            Display = Format(result);
            History.Insert(0, $"{Format(operand)} {pendingOperation} {Format(right)} = {Display}");
            pendingOperation = null;
            startNewEntry = true;
        }

        public void Clear()
        {
            Display = "0";
            operand = 0;
            pendingOperation = null;
            startNewEntry = false;
        }

        public void ClearEntry()
        {
            Display = "0";
            startNewEntry = false;
        }

        public void Backspace()
        {
            if (startNewEntry || Display == "Error") return;
            // A lone character, or a minus sign left alone ("-5" becomes "-"), falls back to "0".
            Display = Display.Length > 1 ? Display.Substring(0, Display.Length - 1) : "0";
            if (Display == "-") Display = "0";
        }

        /// <summary>Applies a one-number function to the display (angles in degrees), or enters π or e.</summary>
        public void ScientificFunction(string function)
        {
            double x = Value, result;
            switch (function)
            {
                case "sin": result = Math.Sin(x * Math.PI / 180); break;
                case "cos": result = Math.Cos(x * Math.PI / 180); break;
                // Near 90° or 270°, cos(x) is within 1e-15 of zero (about 6e-17 at 90°), so tan
                // gives "Error" instead of a huge finite number.
                case "tan": result = Math.Abs(Math.Cos(x * Math.PI / 180)) < 1e-15 ? double.NaN : Math.Tan(x * Math.PI / 180); break;
                case "log": result = x <= 0 ? double.NaN : Math.Log10(x); break;
                case "ln": result = x <= 0 ? double.NaN : Math.Log(x); break;
                case "√": result = x < 0 ? double.NaN : Math.Sqrt(x); break;
                case "x²": result = x * x; break;
                case "1/x": result = x == 0 ? double.NaN : 1 / x; break;
                // Constants replace the display without a history entry.
                case "π": Display = Format(Math.PI); startNewEntry = true; return;
                case "e": Display = Format(Math.E); startNewEntry = true; return;
                default: return;
            }
            Display = Format(result);
            History.Insert(0, $"{function}({Format(x)}) = {Display}");
            startNewEntry = true;
        }
    }
}
