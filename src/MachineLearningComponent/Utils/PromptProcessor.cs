/*
 * Turns text beginning with "//" into generated output, trying in order a custom alias, a keyword,
 * a generator call, a unit conversion and an arithmetic expression. Process strips the prefix and
 * checks the user's custom prompts first. Otherwise it records the command in the history and
 * hands it to ExecuteCommand. Input that no rule turns into output comes back unchanged.
 * Generators and conversions rely on EvaluateMathExpression, which rewrites constants and function
 * calls into numbers before a DataTable computes the remaining arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace NorriNex
{
    public static class PromptProcessor
    {
        private const string PROMPT_PREFIX = "//";
        private static readonly Random s_random = new Random();
        /// <summary>
        /// This DataTable is used only for its Compute method, which evaluates the final arithmetic
        /// string; it holds no rows or columns.
        /// </summary>
        private static readonly DataTable s_dataTable = new DataTable();
        /// <summary>
        /// Holds the names of aliases being expanded on this thread. Process adds a name before
        /// recursing into its value and removes it afterwards, which stops alias cycles. Because it
        /// is per-thread, it starts null on each thread and is created on first use.
        /// </summary>
        [ThreadStatic] private static HashSet<string> s_resolvingPrompts;

        /// <summary>
        /// Returns rawInput untouched for blank text, for text that doesn't start with "//" after
        /// trimming, and when no rule produces output.
        /// </summary>
        public static string Process(string rawInput)
        {
            if (string.IsNullOrWhiteSpace(rawInput)) return rawInput;

            string trimmedInput = rawInput.Trim();
            if (!trimmedInput.StartsWith(PROMPT_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                return rawInput;
            }

            string commandText = trimmedInput.Substring(PROMPT_PREFIX.Length).Trim();

            // Custom prompts are re-read from settings on every call and take priority over
            // built-in commands, so an alias named "pi" hides the constant.
            var customPrompts = CustomPromptManager.GetCustomPrompts();
            CustomPrompt matchedPrompt = customPrompts.FirstOrDefault(p => p.Name.Equals(commandText, StringComparison.OrdinalIgnoreCase));

            if (matchedPrompt != null)
            {
                string promptValue = matchedPrompt.Value;
                // A value starting with "//" is itself a prompt and is processed again, so aliases
                // can chain to generators or to other aliases. Any other value is returned as
                // literal text.
                if (promptValue.Trim().StartsWith(PROMPT_PREFIX))
                {
                    if (s_resolvingPrompts == null) s_resolvingPrompts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // A name already in the set means a cycle. With a -> "//b" and b -> "//a",
                    // processing "//a" expands a, then b, then meets a again and returns "//b" as
                    // plain text. The finally block clears the name even if the nested call
                    // throws, so the alias can be used again later.
                    if (!s_resolvingPrompts.Add(matchedPrompt.Name)) return promptValue;
                    try { return Process(promptValue); }
                    finally { s_resolvingPrompts.Remove(matchedPrompt.Name); }
                }
                return promptValue;
            }

            // Only non-alias commands reach the history, and they are recorded before execution,
            // so commands that produce no output are stored too.
            if (!string.IsNullOrWhiteSpace(commandText))
            {
                PromptHistoryManager.AddToHistory(commandText);
            }

            string result = ExecuteCommand(commandText);
            // A null from ExecuteCommand means nothing matched, so the original untrimmed input,
            // prefix included, is returned.
            return result ?? rawInput;
        }

        /// <summary>
        /// Returns generated text, or null when no rule applies. A recognised generator name
        /// returns its helper's result directly, even when that is null. The unit stage falls
        /// through to plain arithmetic when the word isn't rad or deg, or when its value fails to
        /// evaluate.
        /// </summary>
        private static string ExecuteCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command)) return null;

            // Keywords must match the whole command, ignoring case. "datetime" formats with the
            // current culture; the numeric outputs use the invariant culture, with '.' as the
            // decimal separator.
            switch (command.ToLowerInvariant())
            {
                case "alphabet":
                    return string.Join("\n", Enumerable.Range('a', 26).Select(c => (char)c));
                case "pi":
                    return Math.PI.ToString(CultureInfo.InvariantCulture);
                case "e":
                    return Math.E.ToString(CultureInfo.InvariantCulture);
                case "phi":
                    return "1.61803398875";
                case "guid":
                    return Guid.NewGuid().ToString();
                case "datetime":
                    return DateTime.Now.ToString(CultureInfo.CurrentCulture);
            }

            // Matches a name followed by one parenthesised argument list that runs to the end,
            // e.g. "range(0, 10, 0.5)". Calls such as "sqrt(144)" also match but aren't
            // generators, so they continue to the later stages.
            var generatorMatch = Regex.Match(command, @"^(\w+)\((.*)\)$");
            if (generatorMatch.Success)
            {
                string funcName = generatorMatch.Groups[1].Value.ToLowerInvariant();
                string[] generatorArgs = { "range", "series", "random", "lorem", "fib", "primes", "colors" };
                if (generatorArgs.Contains(funcName))
                {
                    // Arguments are split on commas, trimmed, and empty pieces dropped, so
                    // "random(5,,)" arrives as the single argument "5".
                    var args = generatorMatch.Groups[2].Value
                        .Split(',')
                        .Select(a => a.Trim())
                        .Where(a => !string.IsNullOrEmpty(a))
                        .ToArray();

                    switch (funcName)
                    {
                        case "range": return GenerateRange(args);
                        case "series": return GenerateSeries(args);
                        case "random": return GenerateRandom(args);
                        case "lorem": return GenerateLoremIpsum(args);
                        case "fib": return GenerateFibonacci(args);
                        case "primes": return GeneratePrimes(args);
                        case "colors": return GenerateColors(args);
                    }
                }
            }

            // Matches a word, whitespace and the rest. "rad 180" gives 180 * pi / 180 =
            // 3.141592653589793. Other words, such as "sin 30", fall through to the expression
            // stage.
            var unitMatch = Regex.Match(command, @"^(\w+)\s+(.+)");
            if (unitMatch.Success)
            {
                string funcName = unitMatch.Groups[1].Value.ToLowerInvariant();
                string valueExpr = unitMatch.Groups[2].Value.Trim();

                switch (funcName)
                {
                    case "rad":
                        var degrees = EvaluateMathExpression(valueExpr);
                        if (degrees.HasValue) return (degrees.Value * Math.PI / 180.0).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "deg":
                        var radians = EvaluateMathExpression(valueExpr);
                        // The value goes through EvaluateMathExpression, so expressions such as
                        // "deg pi/2" are accepted.
                        if (radians.HasValue) return (radians.Value * 180.0 / Math.PI).ToString(CultureInfo.InvariantCulture);
                        break;
                }
            }

            // Math expression handling
            var result = EvaluateMathExpression(command);
            if (result.HasValue)
            {
                return result.Value.ToString(CultureInfo.InvariantCulture);
            }

            return null;
        }

        // Recursive math parser.
        private static double? EvaluateMathExpression(string expression)
        {
            // Any failure, from parsing a substituted number to Compute rejecting the final
            // string, becomes null so callers can fall back.
            try
            {
                // 1. Normalize standard constants
                string lowered = expression.ToLowerInvariant();
                // Expands pi and e, and inserts '*' when a digit precedes them: "2pi" becomes
                // "2*3.141592653589793". The lookarounds leave an e between a digit and a digit
                // (optionally signed) alone, so "1e5" stays scientific notation, while "2e"
                // becomes 2 times e.
                string processedExpression = Regex.Replace(lowered, @"pi|(?<!\d\.?)e|e(?![+-]?\d)",
                    m => (m.Index > 0 && char.IsDigit(lowered[m.Index - 1]) ? "*" : "") +
                         (m.Value == "pi" ? Math.PI.ToString(CultureInfo.InvariantCulture) : Math.E.ToString(CultureInfo.InvariantCulture)));

                // 2. Handle Degree-aware Trig Functions (no parentheses, e.g., sin90)
                var degreeRegex = new Regex(@"\b(sin|cos|tan|sqrt|abs)\s*(-?\d*\.?\d+)");
                // Rewrites a function name followed directly by a number, e.g. "sin90" becomes 1.
                // Here sin, cos and tan take degrees, and sqrt and abs get no conversion. The pass
                // repeats until nothing matches, so "sin sin90" first becomes "sin 1" and then the
                // sine of 1 degree. Parenthesised calls are left for the next step.
                while (degreeRegex.IsMatch(processedExpression))
                {
                    processedExpression = degreeRegex.Replace(processedExpression, match =>
                    {
                        string func = match.Groups[1].Value;
                        double value = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                        switch (func)
                        {
                            case "sin": return (Math.Sin(value * Math.PI / 180.0)).ToString(CultureInfo.InvariantCulture);
                            case "cos": return (Math.Cos(value * Math.PI / 180.0)).ToString(CultureInfo.InvariantCulture);
                            case "tan": return (Math.Tan(value * Math.PI / 180.0)).ToString(CultureInfo.InvariantCulture);
                            case "sqrt": return (Math.Sqrt(value)).ToString(CultureInfo.InvariantCulture);
                            case "abs": return (Math.Abs(value)).ToString(CultureInfo.InvariantCulture);
                            default: return match.Value;
                        }
                    });
                }

                // 3. Handle Standard Function Calls recursively (with parentheses)
                var funcRegex = new Regex(@"\b(sqrt|sin|cos|tan|abs|pow)\s*\(([^()]+)\)");
                string previousExpression = null;
                // Replaces only innermost calls, whose argument contains no parentheses, and
                // repeats so outer calls resolve next: "sqrt(pow(3,2)+16)" becomes "sqrt(9+16)"
                // and then 5. The loop also stops when a pass changes nothing, as when an argument
                // can't be evaluated and the call text is kept.
                while (previousExpression != processedExpression && funcRegex.IsMatch(processedExpression))
                {
                    processedExpression = funcRegex.Replace(previousExpression = processedExpression, match =>
                    {
                        string func = match.Groups[1].Value;
                        string innerArgs = match.Groups[2].Value;

                        // Recursively evaluate the arguments
                        double? innerResult;
                        switch (func)
                        {
                            case "sqrt":
                            case "sin":
                            case "cos":
                            case "tan":
                            case "abs":
                                // Each argument is a full expression evaluated by a recursive
                                // call. Unlike the previous step these functions take radians, so
                                // "sin(pi/2)" gives 1.
                                innerResult = EvaluateMathExpression(innerArgs);
                                if (!innerResult.HasValue) return match.Value;
                                switch (func)
                                {
                                    case "sqrt": return Math.Sqrt(innerResult.Value).ToString(CultureInfo.InvariantCulture);
                                    case "sin": return Math.Sin(innerResult.Value).ToString(CultureInfo.InvariantCulture);
                                    case "cos": return Math.Cos(innerResult.Value).ToString(CultureInfo.InvariantCulture);
                                    case "tan": return Math.Tan(innerResult.Value).ToString(CultureInfo.InvariantCulture);
                                    case "abs": return Math.Abs(innerResult.Value).ToString(CultureInfo.InvariantCulture);
                                }
                                break;
                            case "pow":
                                // pow needs exactly two comma-separated expressions; any other
                                // count leaves the call text in place.
                                var powArgs = innerArgs.Split(',');
                                if (powArgs.Length == 2)
                                {
                                    var powBase = EvaluateMathExpression(powArgs[0]);
                                    var powExp = EvaluateMathExpression(powArgs[1]);
                                    if (powBase.HasValue && powExp.HasValue)
                                    {
                                        return Math.Pow(powBase.Value, powExp.Value).ToString(CultureInfo.InvariantCulture);
                                    }
                                }
                                break;
                        }
                        return match.Value;
                    });
                }

                // 4. Use DataTable Compute for the final, simple arithmetic
                return Convert.ToDouble(s_dataTable.Compute(processedExpression, string.Empty), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // --- Generator Helper Methods ---
        private static string GenerateRange(string[] args)
        {
            // Start and end are required and each may be a full expression, so "range(0, 2*pi,
            // pi/12)" works. The optional step defaults to 1.
            if (args.Length < 2) return null;
            var start = EvaluateMathExpression(args[0]);
            var end = EvaluateMathExpression(args[1]);

            if (!start.HasValue || !end.HasValue) return null;

            double step = 1.0;
            if (args.Length > 2)
            {
                var stepVal = EvaluateMathExpression(args[2]);
                // A zero step is rejected, since the count below divides by it.
                if (!stepVal.HasValue || stepVal.Value == 0) return null;
                step = stepVal.Value;
            }
            // The step must point from start toward end, otherwise the result is null. When start
            // equals end, either sign passes and one value is produced.
            if ((end.Value > start.Value && step < 0) || (end.Value < start.Value && step > 0))
            {
                return null;
            }

            var sb = new StringBuilder();
            // Counts the values, including the endpoint when it is reached: range(0, 10, 0.5)
            // gives 10 / 0.5 = 20 steps, so 21 values. The 1e-9 nudge keeps a quotient like
            // 2.9999999999 from truncating to 2 and losing the endpoint.
            int count = (int)Math.Abs((end.Value - start.Value) / step + 1e-9) + 1;
            for (int i = 0; i < count; i++)
            {
                // Each value is start + i * step rather than a running sum, so rounding error
                // doesn't build up along the list.
                sb.AppendLine((start.Value + i * step).ToString(CultureInfo.InvariantCulture));
            }
            // AppendLine ends each line with Environment.NewLine; TrimEnd removes the trailing
            // one.
            return sb.ToString().TrimEnd();
        }

        private static string GenerateSeries(string[] args)
        {
            // Unlike range, series takes plain numbers parsed with the invariant culture, and the
            // count must be an integer. A count of zero or less gives an empty string, which
            // Process returns as the result.
            if (args.Length != 3) return null;
            if (!double.TryParse(args[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double start) ||
                !double.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double step) ||
                !int.TryParse(args[2], out int count))
                return null;

            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.AppendLine((start + i * step).ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString().TrimEnd();
        }

        private static string GenerateRandom(string[] args)
        {
            // The count is required. min and max apply only when both are given, so with exactly
            // two arguments the second is ignored and values fall in [0, 1).
            if (args.Length == 0) return null;
            if (!int.TryParse(args[0], out int count)) return null;
            double min = 0.0, max = 1.0;
            if (args.Length == 3)
            {
                if (!double.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out min) ||
                    !double.TryParse(args[2], NumberStyles.Any, CultureInfo.InvariantCulture, out max))
                    return null;
            }
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                // NextDouble lies in [0, 1), so each value runs from min up to, but not including,
                // max.
                sb.AppendLine((min + s_random.NextDouble() * (max - min)).ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString().TrimEnd();
        }

        private static string GenerateFibonacci(string[] args)
        {
            // Expects a single positive integer. The sequence starts 0, 1, so fib(5) gives 0, 1,
            // 1, 2, 3.
            if (args.Length != 1 || !int.TryParse(args[0], out int count) || count <= 0) return null;
            var sequence = new List<BigInteger>();
            // BigInteger keeps large terms exact, so long sequences don't overflow.
            BigInteger a = 0, b = 1;
            for (int i = 0; i < count; i++)
            {
                sequence.Add(a);
                BigInteger c = a;
                a = b;
                b = c + b;
            }
            return string.Join("\n", sequence);
        }

        private static bool IsPrime(int number)
        {
            // Uses trial division: even numbers other than 2 are rejected, then only odd divisors
            // up to floor(sqrt(n)) are tried. For 25 the boundary is 5, and 25 fails on 5.
            if (number <= 1) return false;
            if (number == 2) return true;
            if (number % 2 == 0) return false;
            var boundary = (int)Math.Floor(Math.Sqrt(number));
            for (int i = 3; i <= boundary; i += 2)
            {
                if (number % i == 0)
                    return false;
            }
            return true;
        }

        private static string GeneratePrimes(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int count) || count <= 0)
            {
                return null;
            }
            var primes = new List<int>();
            // Tests every integer from 2 upward until count primes are found, so primes(5) gives
            // 2, 3, 5, 7, 11.
            var n = 2;
            while (primes.Count < count)
            {
                if (IsPrime(n))
                {
                    primes.Add(n);
                }
                n++;
            }
            return string.Join("\n", primes);
        }

        private static string GenerateLoremIpsum(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int count) || count <= 0) return null;
            // Splitting on spaces, commas and periods yields bare words with the punctuation
            // removed.
            var words = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.".Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                // Words are drawn at random with repetition and joined by single spaces, with no
                // trailing space.
                sb.Append(words[s_random.Next(words.Length)]);
                if (i < count - 1) sb.Append(" ");
            }
            return sb.ToString();
        }

        private static string GenerateColors(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int count) || count <= 0)
            {
                return null;
            }
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                // Next(256) returns 0 to 255, so each channel fits in two hex digits.
                int r = s_random.Next(256);
                int g = s_random.Next(256);
                int b = s_random.Next(256);
                // X2 gives uppercase hex padded to two digits, so channels 10, 255 and 0 become
                // #0AFF00.
                sb.AppendLine($"#{r:X2}{g:X2}{b:X2}");
            }
            return sb.ToString().TrimEnd();
        }
    }
}
