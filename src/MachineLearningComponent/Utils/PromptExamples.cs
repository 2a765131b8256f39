/*
 * Supplies the static help content for the prompt-driven text input: a list of sample commands and
 * an HTML description of the prompt syntax. Both describe the commands that
 * PromptProcessor.ExecuteCommand recognises, so adding or renaming a command there needs matching
 * edits here.
 */
using System.Collections.Generic;

namespace NorriNex
{
    public static class PromptExamples
    {
        /// <summary>
        /// Samples are returned without the "//" prefix that PromptProcessor.Process requires, so a
        /// caller that runs one must prepend it. A new list is built on every call.
        /// </summary>
        public static List<string> GetAllExamples()
        {
            return new List<string>
            {
                // Generators
                "range(0, 10, 0.5)", "series(100, -2.5, 20)", "random(50, -100, 100)", "alphabet", "fib(15)", "primes(25)", "lorem(50)", "colors(10)",

                // Trigonometry (Degrees and Radians)
                "sin90",
                "cos(pi/4)",

                // Standard Functions (Radians)
                "sqrt(144)", "pow(2, 8)", "abs(-50)",

                // Unit Conversion
                "rad 180", "deg pi",

                // Constants & Utilities
                "pi", "e", "phi",
                "guid", "datetime"
            };
        }

        /// <summary>
        /// Returns HTML for the component's help, and its claims follow PromptProcessor.
        /// Unparenthesised sin, cos and tan take degrees because the number-after-name pass
        /// converts them, while sqrt and abs written that way get no conversion. Range arguments
        /// may be expressions such as 2*pi because GenerateRange evaluates them; series, random and
        /// the count-based generators accept only plain numbers. An alias whose value starts with
        /// "//" is run as a prompt in turn.
        /// </summary>
        public static string Description()
        {
            string desc =
            "<p>A resizable, multi-line text input that can also generate data using an intelligent prompt system. Use it for manual text entry or for quickly creating lists of numbers, mathematical calculations, and more.</p>" +
            "<p>To use a prompt, start your text with the <code>//</code> prefix and press <b>Enter</b> to execute.</p>" +
            "<h4>Main Features</h4>" +
            "<ul>" +
            "<li><b>Text Area:</b> Double-click the component body to open the text editor.</li>" +
            "<li><b>Prompt System:</b> Type a command prefixed with <code>//</code> and press <b>Enter</b> to execute.</li>" +
            "<li><b>Output Mode Toggle:</b> Click the checkbox in the header to switch between a single text block (Item Access) and a list of individual lines (List Access).</li>" +
            "</ul>" +
            "<h4>Available Prompts (<code>//</code>)</h4>" +
            "<b>Generators:</b>" +
            "<ul>" +
            "<li><b>range(start, end, step):</b> Creates a list of numbers.<br/><i>Example:</i> <code>//range(0, 2*pi, pi/12)</code></li>" +
            "<li><b>series(start, step, count):</b> Creates a list of N numbers.<br/><i>Example:</i> <code>//series(10, -0.5, 20)</code></li>" +
            "<li><b>random(count, min, max):</b> Creates a list of random numbers.<br/><i>Example:</i> <code>//random(50, -100, 100)</code></li>" +
            "<li><b>alphabet:</b> Generates the letters a-z.<br/><i>Example:</i> <code>//alphabet</code></li>" +
            "<li><b>fib(count):</b> Generates a Fibonacci sequence.<br/><i>Example:</i> <code>//fib(15)</code></li>" +
            "<li><b>primes(count):</b> Generates the first N prime numbers.<br/><i>Example:</i> <code>//primes(25)</code></li>" +
            "<li><b>lorem(word_count):</b> Generates 'Lorem Ipsum' text.<br/><i>Example:</i> <code>//lorem(50)</code></li>" +
            "<li><b>colors(count):</b> Generates random hex color codes.<br/><i>Example:</i> <code>//colors(10)</code></li>" +
            "</ul>" +
            "<b>Math Functions & Expressions:</b>" +
            "<ul>" +
            "<li><b>Concise Syntax (Degrees):</b> <code>sin</code>, <code>cos</code>, <code>tan</code> without parentheses assume <b>degrees</b>.<br/><i>Example:</i> <code>//sin90</code></li>" +
            "<li><b>Standard Syntax (Radians):</b> Functions with parentheses assume <b>radians</b>.<br/><i>Example:</i> <code>//sin(pi/2)</code></li>" +
            "<li><b>Functions:</b> <code>sin</code>, <code>cos</code>, <code>tan</code>, <code>sqrt</code>, <code>pow(base, exp)</code>, <code>abs</code></li>" +
            "</ul>" +
            "<b>Unit Conversion:</b>" +
            "<ul>" +
            "<li><b>rad [degrees]:</b> Converts degrees to radians.<br/><i>Example:</i> <code>//rad 180</code></li>" +
            "<li><b>deg [radians]:</b> Converts radians to degrees.<br/><i>Example:</i> <code>//deg pi</code></li>" +
            "</ul>" +
            "<b>Constants & Utilities:</b>" +
            "<ul>" +
            "<li><b>Constants:</b> <code>pi</code>, <code>e</code>, <code>phi</code></li>" +
            "<li><b>Utilities:</b> <code>guid</code>, <code>datetime</code></li>" +
            "</ul>" +
            "<h4>Custom Prompts</h4>" +
            "<p>You can create your own aliases for frequently used text or commands. Right-click the component and select <b>Custom Prompts -> Manage Custom Prompts...</b> to create and edit your personal list. For example, you could create a prompt named 'author' with the value 'Your Name', then typing <code>//author</code> will output 'Your Name'. You can also alias other prompts, for instance a prompt named 'r10' with the value <code>//random(10, 0, 1)</code>.</p>";

            return desc;
        }
    }
}
