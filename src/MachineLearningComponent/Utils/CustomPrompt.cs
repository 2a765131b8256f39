/*
 * Holds one named text alias for the prompt system; ToString renders it as "name -> value" for
 * display.
 */
namespace NorriNex
{
    public class CustomPrompt
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public CustomPrompt() { }

        public CustomPrompt(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Name} -> {Value}";
        }
    }
}
