/*
 * Wraps a calculator engine in a Grasshopper component that has no inputs and is driven by button
 * labels passed to HandleButtonClick. Each label is routed to one engine call. The solution is
 * then expired, so SolveInstance re-reads the engine's display text and history and pushes them to
 * the outputs and the component message. The display text is also written to the saved definition
 * and read back from it, so a reopened file shows the last value.
 */
using System;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using System.Collections.Generic;

namespace NorriNex
{
    public class ScientificCalculator : GH_Component
    {
        /// <summary>
        /// Single engine instance shared by the button handler, the solver and serialization; all
        /// of them read or change its Display.
        /// </summary>
        private CalculatorEngine calculator = new CalculatorEngine();

        public ScientificCalculator()
          : base("Scientific Calculator", "SciCalc",
              "Interactive Scientific Calculator with visual interface",
              "Wizard", "B | Extra")
        {
        }

        public override void CreateAttributes() => m_attributes = new ScientificCalculatorAttributes(this);

        public override Guid ComponentGuid => new Guid("E191A7B1-2C9F-4725-B6E1-5A4DE7C0D294");

        public override GH_Exposure Exposure => GH_Exposure.septenary;

        public override bool IsPreviewCapable => false;

        public override bool IsBakeCapable => false;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.calc;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No inputs needed
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Result", "R", "Current calculator result", GH_ParamAccess.item);
            pManager.AddTextParameter("History", "H", "Calculation history", GH_ParamAccess.list);
        }

        /// <summary>
        /// Parsing uses the invariant culture, so a display of "3.5" reads as 3.5 whatever the
        /// system locale; text that is not a number makes the Result output fall back to 0 while
        /// Message still shows the raw text.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Output current result
            if (double.TryParse(calculator.Display, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double result))
            {
                DA.SetData(0, result);
            }
            else
            {
                DA.SetData(0, 0);
            }

            // Output history
            DA.SetDataList(1, calculator.History);

            // Update component message to show current calculation
            Message = calculator.Display;
        }

        /// <summary>
        /// Labels not listed in the switch change nothing in the engine, yet they still expire the
        /// solution and trigger a recompute of the outputs.
        /// </summary>
        public void HandleButtonClick(string buttonText)
        {
            switch (buttonText)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case ".":
                    // Digits and the decimal point share one entry call; the label text itself is
                    // passed on, so the engine receives exactly what was pressed.
                    calculator.InputNumber(buttonText);
                    break;

                case "+":
                case "-":
                case "×":
                case "÷":
                case "^":
                case "mod":
                    calculator.InputOperation(buttonText);
                    break;

                case "=":
                    calculator.Calculate();
                    break;

                case "C":
                    calculator.Clear();
                    break;

                case "CE":
                    calculator.ClearEntry();
                    break;

                case "⌫":
                    calculator.Backspace();
                    break;

                case "sin":
                case "cos":
                case "tan":
                case "log":
                case "ln":
                case "√":
                case "x²":
                case "1/x":
                case "π":
                case "e":
                    calculator.ScientificFunction(buttonText);
                    break;
            }

            // Trigger solution update
            ExpireSolution(true);
        }

        public string GetDisplay() => calculator.Display;
        public List<string> GetHistory() => calculator.History;

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Only the display text is saved, under the "Wizard" key; the history is not written,
            // so it does not survive a save and reopen.
            writer.SetString("Wizard", calculator.Display);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Files without the key leave the engine as it is; otherwise the engine is cleared
            // first and the saved text is then put on its display.
            if (reader.ItemExists("Wizard"))
            {
                calculator.Clear();
                calculator.Display = reader.GetString("Wizard");
            }

            return base.Read(reader);
        }

    }
}
