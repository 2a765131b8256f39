/*
 * Drives the wizard widgets (value list, value tree, calculator, table editor, text input with
 * prompt commands, chat client and display table) through fixed click points, key presses and menu
 * items. Dialog answers are queued with Answer before the menu that opens the dialog. The tests
 * check outputs, saved chunks and the files written, so any change to a widget's layout moves the
 * click points these tests depend on.
 */
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using NorriNex.Example;
using Xunit;

namespace NorriNex.Tests
{
    public class WidgetsTests
    {
        private static void Press(Host host, params string[] buttons)
        {
            // HandleButtonClick is called by reflection with each label in turn, skipping
            // hit-testing; the tests call Solve after a sequence before they read Result.
            var press = host.Object.GetType().GetMethod("HandleButtonClick");
            foreach (var b in buttons) press.Invoke(host.Object, new object[] { b });
        }

        [Fact]
        public void ValueListSelectsOneOrManyAndCollapses()
        {
            var host = TestHost.Start("Wizard Value List", "Items=apple;banana;cherry");
            // Two row clicks select apple and cherry together. After 22,12 only apple is left, and
            // the click at 50,59 then replaces the selection with banana instead of adding to it.
            host.Click("50,37");
            host.Click("50,81");
            Assert.Equal(new object[] { "apple", "cherry" }, host.Values("Selected Items").ToArray());
            host.Click("22,12");
            Assert.Equal(new object[] { "apple" }, host.Values("Selected Items").ToArray());
            host.Click("50,59");
            Assert.Equal(new object[] { "banana" }, host.Values("Selected Items").ToArray());
            // The click at 6,12 collapses the list to a 24-unit header and keeps the banana
            // selection.
            host.Click("6,12");
            Assert.Equal(24, host.Object.Attributes.Bounds.Height);
            Assert.Equal(new object[] { "banana" }, host.Values("Selected Items").ToArray());
            host.SetInput("Items", string.Join(";", Enumerable.Range(0, 20).Select(i => "i" + i)));
            // With 20 items the list is opened again, and a drag down at x 145 scrolls it so that
            // the row at y 37 then holds i8.
            host.Click("6,12");
            host.Click("145,40>145,300");
            host.Click("50,37");
            Assert.Equal(new object[] { "i8" }, host.Values("Selected Items").ToArray());
        }

        [Fact]
        public void ValueTreeNavigatesBranchesAndOutputsTheCurrentOne()
        {
            var host = TestHost.Start("Wizard Value Tree", "Items=a;b|c;d;e");
            // The two branches a;b and c;d;e are shown one at a time. The click at 140,36 moves to
            // the second branch, where the row at y 83 is d, so a and d end up selected together.
            host.Click("30,61");
            host.Click("140,36");
            host.Click("30,83");
            Assert.Equal(new object[] { "a", "d" }, host.Values("Selected Items").ToArray());
            // After 42,12 only the current branch's selection, d, is output, and 16,36 goes back
            // to the first branch, whose selection is a.
            host.Click("42,12");
            Assert.Equal(new object[] { "d" }, host.Values("Selected Items").ToArray());
            host.Click("16,36");
            Assert.Equal(new object[] { "a" }, host.Values("Selected Items").ToArray());
        }

        [Fact]
        public void CalculatorButtonsKeysHistoryAndSavedDisplay()
        {
            var host = TestHost.Start("Scientific Calculator");
            // These clicks enter 7 × 8 = on the keypad, which gives 56.
            host.Click("52,310");
            host.Click("287,310");
            host.Click("130,310");
            host.Click("287,454");
            Assert.Equal(56.0, host.Values("Result")[0]);
            host.Object.Attributes.Selected = true;
            // Key presses reach the component only while it is selected: 9, Backspace, 3, +, 1,
            // Enter enters 3 + 1, because Backspace removes the 9.
            foreach (var key in new[] { Keys.D9, Keys.Back, Keys.D3, Keys.Add, Keys.D1, Keys.Return })
                host.Canvas.SendKeyDown(key);
            host.Solve();
            Assert.Equal(4.0, host.Values("Result")[0]);
            // History lists the newest calculation first.
            Assert.Equal(new object[] { "3 + 1 = 4", "7 × 8 = 56" }, host.Values("History").ToArray());

            var chunk = new GH_LooseChunk("calc");
            host.Object.Write(chunk);
            var again = TestHost.Start("Scientific Calculator");
            again.Object.Read(chunk);
            // The result survives a chunk round trip, and ExpireSolution(true) solves the new
            // instance so Result is 4 without any key being entered again.
            again.Object.ExpireSolution(true);
            Assert.Equal(4.0, again.Values("Result")[0]);
        }

        [Fact]
        public void CalculatorChainsOperationsAndReportsErrors()
        {
            var host = TestHost.Start("Scientific Calculator");
            // Operations chain left to right as entered, so 2 + 3 × 4 gives (2+3)×4 = 20 rather
            // than 14.
            Press(host, "2", "+", "3", "×", "4", "=");
            host.Solve();
            Assert.Equal(20.0, host.Values("Result")[0]);
            // The second '.' has no effect, which leaves 1.5, and x² squares it to 2.25 without
            // '='.
            Press(host, "C", "1", ".", ".", "5", "x²");
            host.Solve();
            Assert.Equal(2.25, host.Values("Result")[0]);
            // Dividing by zero outputs 0 and sets the component message to Error.
            Press(host, "÷", "0", "=");
            host.Solve();
            Assert.Equal(0.0, host.Values("Result")[0]);
            Assert.Equal("Error", ((IGH_Component)host.Object).Message);
            // sin takes degrees and is logged as sin(90) = 1; CE then leaves Result at 0 while the
            // history keeps that line.
            Press(host, "9", "0", "sin", "CE");
            host.Solve();
            Assert.Equal("sin(90) = 1", host.Values("History")[0]);
            Assert.Equal(0.0, host.Values("Result")[0]);
        }
    
        [Fact]
        public void TableCellsHeadersAndSizeMenus()
        {
            var host = TestHost.Start("Create Table");
            // The default table has 3 rows and 5 columns, and Data is flat and row-major. The
            // clicks edit row 0 column 0, row 1 column 1 and header 0, so 'hello' lands at flat
            // index 6.
            host.Click("66,57,2");
            host.Type("1.5");
            host.Click("200,79,2");
            host.Type("hello");
            host.Click("66,35,2");
            host.Type("Width");
            Assert.Equal(new object[] { "1.5", "", "", "", "", "", "hello", "", "", "", "", "", "", "", "" }, host.Values("Data").ToArray());
            // Shrinking to 2 by 2 keeps the top-left cells, so 'hello' moves from index 6 to index
            // 3.
            host.Menu("Rows=2");
            host.Menu("Columns=2");
            Assert.Equal(new object[] { "1.5", "", "", "hello" }, host.Values("Data").ToArray());
            var chunk = new GH_LooseChunk("table");
            host.Object.Write(chunk);
            Assert.Equal("Width", chunk.GetString("Header", 0));
            host.Menu("Width=600");
            Assert.Equal(600, host.Object.Attributes.Bounds.Width);
            var csv = System.IO.Path.Combine(TestData.NewFolder(), "table.csv");
            host.Answer("Save:" + csv);
            host.Menu("Save to CSV...");
            // The CSV quotes every field and writes the headers first; the header that was never
            // edited keeps its default, Header B.
            Assert.Equal(new[] { "\"Width\",\"Header B\"", "\"1.5\",\"\"", "\"\",\"hello\"" }, System.IO.File.ReadAllLines(csv));
        }
    
        [Fact]
        public void InputTextRunsPromptsAndOutputsTextOrLines()
        {
            var host = TestHost.Start("Input Text");
            // Typed text is first output as one item. The click at 10,10 switches to one item per
            // line, and text starting with '//' runs as a command, where primes(4) gives 2, 3, 5,
            // 7.
            host.Click("50,50");
            host.Type("hello\nworld");
            Assert.Equal(new object[] { "hello\nworld" }, host.Values("Input Text").ToArray());
            host.Click("10,10");
            Assert.Equal(new object[] { "hello", "world" }, host.Values("Input Text").ToArray());
            host.Click("50,50");
            host.Type("//primes(4)");
            Assert.Equal(new object[] { "2", "3", "5", "7" }, host.Values("Input Text").ToArray());
            host.Click("50,50");
            host.Type("//fib(5)");
            host.Click("50,50");
            host.Type("plain");
            // The queued Use Prompt answer, given for the history dialog, brings back the fib(5)
            // output instead of the later plain text.
            host.Answer("Use Prompt");
            host.Menu("Show Prompts History");
            Assert.Equal(new object[] { "0", "1", "1", "2", "3" }, host.Values("Input Text").ToArray());

            // Each OK answer adds a name|text pair. The prompt twice runs '//2*(3+4)' as a command
            // and gives 14, wall outputs its plain text W-01, and loop, whose text is its own
            // name, comes out as the literal '//loop'.
            foreach (var answer in new[] { "Add...", "OK:twice|//2*(3+4)", "Add...", "OK:wall|W-01", "Add...", "OK:loop|//loop", "Close" })
                host.Answer(answer);
            host.Menu("Manage Custom Prompts...");
            host.Menu("Use 'twice'");
            Assert.Equal(new object[] { "14" }, host.Values("Input Text").ToArray());
            host.Click("50,50");
            host.Type("//wall");
            Assert.Equal(new object[] { "W-01" }, host.Values("Input Text").ToArray());
            host.Menu("Use 'loop'");
            Assert.Equal(new object[] { "//loop" }, host.Values("Input Text").ToArray());
            // Custom prompts persist in Grasshopper settings under this key, so clearing it keeps
            // them from carrying into later tests.
            Grasshopper.Instances.Settings.SetValue("NorriNex.CustomPrompts", "");
        }

        /// <summary>
        /// Line mode is switched on before typing. range includes both ends, series(10,-2.5,3)
        /// gives three terms stepping by -2.5, sqrt16+2*(1+2) is 4+6 = 10, and π and 2π print with
        /// 15 significant digits. pow with one argument and unknown words come back unchanged as
        /// one line.
        /// </summary>
        [Theory]
        [InlineData("//range(0,1,0.25)", "0;0.25;0.5;0.75;1")]
        [InlineData("//series(10,-2.5,3)", "10;7.5;5")]
        [InlineData("//sqrt16+2*(1+2)", "10")]
        [InlineData("//rad 180", "3.14159265358979")]
        [InlineData("//2pi", "6.28318530717958")]
        [InlineData("//pow(2)", "//pow(2)")]
        [InlineData("//no such command", "//no such command")]
        public void PromptCommands(string command, string lines)
        {
            var host = TestHost.Start("Input Text");
            host.Click("10,10");
            host.Click("50,50");
            host.Type(command);
            Assert.Equal(lines.Split(';'), host.Values("Input Text").Cast<string>().ToArray());
        }
    
        [Fact]
        public void OllamaChatListsModelsStreamsRepliesAndKeepsHistory()
        {
            // The server script listens on a free local port, and finally kills it even when an
            // assertion fails.
            var server = TestData.StartServer("Ollama", out int port);
            try
            {
                var host = TestHost.Start("Ollama Chat");
                host.Answer("OK:http://127.0.0.1:" + port);
                host.Menu("Set Ollama Server URL");
                host.Click("50,50");
                host.Type("first");
                host.Run(1000);
                // The first message, sent before any model is picked from the list, gets a 404
                // from the server and shows as exactly one error.
                Assert.Contains("(404) Not Found", ((IGH_ActiveObject)host.Object).RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
                host.Menu("Refresh Model List");
                host.Run(500);
                host.Menu("stand-in:latest");
                host.Click("50,50");
                host.Type("first");
                host.Run(1000);
                // The server's reply counts the user messages in each request, which shows how
                // much history was sent: 1, then 2.
                Assert.Equal("You said: first (1 of your messages in this request)", host.Values("Ollama Chat")[0]);
                host.Click("50,50");
                host.Type("second");
                host.Run(1000);
                Assert.Equal("You said: second (2 of your messages in this request)", host.Values("Ollama Chat")[0]);
                var saved = System.IO.Path.Combine(TestData.NewFolder(), "chat.txt");
                host.Answer("Save:" + saved);
                host.Menu("Save Chat History...");
                Assert.Contains("USER:\nfirst", System.IO.File.ReadAllText(saved));
                // A history limit of 1 sends only the newest message, and clearing the history
                // also brings the count back to 1.
                host.Answer("OK:1");
                host.Menu("Set Chat History Limit");
                host.Click("50,50");
                host.Type("limited");
                host.Run(1000);
                Assert.Equal("You said: limited (1 of your messages in this request)", host.Values("Ollama Chat")[0]);
                host.Menu("Clear Chat History");
                host.Click("50,50");
                host.Type("third");
                host.Run(1000);
                Assert.Equal("You said: third (1 of your messages in this request)", host.Values("Ollama Chat")[0]);
            }
            finally
            {
                server.Kill();
            }
        }
    
        /// <summary>
        /// Turns the True or False strings into a bit string in output order: a, b, c, then d, e,
        /// f.
        /// </summary>
        private static string Mask(Host host) => string.Concat(host.Values("Display Table").Select(v => (string)v == "True" ? "1" : "0"));

        [Fact]
        public void DisplayTableSelectsCellsRowsColumnsAndPatterns()
        {
            // Each branch is drawn as a column and each item as a row. Column 0 is at x 142 and
            // column 1 at x 347, rows 0 to 2 are at y 55, 77 and 99, the column headers are at y
            // 35 and the row headers at x 20.
            var host = TestHost.Start("Display Table", "Display Table=a;b;c|d;e;f");
            host.Click("142,55");
            host.Click("347,77");
            Assert.Equal("100010", Mask(host));
            // Clicking column 1's header selects d, e and f, and clicking it a second time clears
            // the whole column, including e.
            host.Click("347,35");
            Assert.Equal("100111", Mask(host));
            host.Click("20,99");
            Assert.Equal("101111", Mask(host));
            host.Click("347,35");
            Assert.Equal("101000", Mask(host));
            host.Menu("Clear Selection");
            Assert.Equal("000000", Mask(host));
            host.Answer("OK:10");
            host.Menu("Apply Column Pattern to All");
            // Pattern '10' repeats down the rows of each column, giving 1,0,1. Row pattern '01'
            // then repeats across the columns, clearing column 0 and filling column 1, and it
            // replaces the earlier mask.
            Assert.Equal("101101", Mask(host));
            host.Answer("OK:01");
            host.Menu("Apply Row Pattern to All");
            Assert.Equal("000111", Mask(host));
            host.Click("20,35");
            host.Click("142,77");
            // Clicks at the header corner and at cell b after the patterns leave the mask
            // unchanged.
            Assert.Equal("000111", Mask(host));
        }

        [Fact]
        public void DisplayTableFlipsAndSavesCsv()
        {
            var host = TestHost.Start("Display Table", "Display Table=a;b;c|d;e;f");
            host.Menu("Flip DataTree");
            // Flipping keeps all six values but regroups them into three branches, while the CSV
            // still writes a,b,c and d,e,f as its two quoted lines.
            Assert.Equal(6, host.Values("Display Table").Count);
            Assert.Equal(3, host.Output("Display Table").VolatileData.PathCount);
            var csv = System.IO.Path.Combine(TestData.NewFolder(), "display.csv");
            host.Answer("Save:" + csv);
            host.Menu("Save CSV File");
            Assert.Equal(new[] { "\"a\",\"b\",\"c\"", "\"d\",\"e\",\"f\"" }, System.IO.File.ReadAllLines(csv));
        }
    }
}
