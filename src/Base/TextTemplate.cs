using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads the texts of translations: backslash escapes, .NET composite formatting (the DotNet
    /// modes) and the ICU message syntax (the Arb modes).
    /// </summary>
    internal static class TextTemplate
    {
        /// <summary>
        /// Resolves the backslash escapes of a text; a backslash that starts no escape is kept.
        /// </summary>
        public static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (Template.TryEscape(text, i, out char c, out int length))
                {
                    result.Append(c);
                    i += length - 1;
                }
                else
                {
                    result.Append(text[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// The placeholders of a text as written, in order (an ICU argument before those in its
        /// cases), each with the kind of its ICU argument: "num", "DateTime", "string" or null.
        /// </summary>
        public static List<(string Name, string? Kind)> Placeholders(string text, TextFormat textProcessingMode)
        {
            List<(string Name, string? Kind)> result = new List<(string Name, string? Kind)>();
            if (textProcessingMode != TextFormat.None)
            {
                foreach (Argument argument in new Template(text, textProcessingMode).Arguments)
                {
                    result.Add((argument.Name, argument.Type switch { null => null, "date" or "time" => "DateTime", "select" => "string", _ => "num" }));
                }
            }

            return result;
        }

        /// <summary>
        /// Formats a text as written; getValue gives a placeholder's value from its name and index
        /// (its number, else its position). The whole text is parsed first, so a syntax error is
        /// found whatever the values are. A failure's message ends with the text.
        /// </summary>
        public static string Format(string text, CultureInfo culture, TextFormat textProcessingMode, Func<string, int, object?> getValue)
        {
            if (textProcessingMode == TextFormat.None)
            {
                return text;
            }

            Template template = new Template(text, textProcessingMode);
            StringBuilder result = new StringBuilder(text.Length);
            template.Append(result, template.Parts, null, culture, getValue);
            return result.ToString();
        }
    }

    // A .NET format item (Type null, Style its alignment and format) or an ICU argument
    // (Type its kind, null for a simple one)
    file sealed class Argument
    {
        public string Name { get; set; } = string.Empty;

        public string? Type { get; set; }

        public string Style { get; set; } = string.Empty;

        public int Index { get; set; }

        public Dictionary<string, List<object>>? Cases { get; set; }
    }

    // A parsed text, whose parts are strings, NumberSign and arguments
    file sealed class Template
    {
        private const string NumberFormat = "#,##0.###";

        // Stands in a parsed plural case for '#', the number
        private static readonly object NumberSign = new object();

        private readonly string text;
        private readonly bool escaping;
        private int pos;

        public Template(string text, TextFormat mode)
        {
            this.text = text;
            escaping = mode == TextFormat.DotNet || mode == TextFormat.Arb;
            Parts = mode == TextFormat.Arb || mode == TextFormat.ArbNoEscaping ? ParseMessage(-1, false) : ParseComposite();
        }

        public List<object> Parts { get; }

        // Every argument in the order met, an outer one before those in its cases
        public List<Argument> Arguments { get; } = new List<Argument>();

        // Reads the escape that may start at text[index]
        public static bool TryEscape(string text, int index, out char c, out int length)
        {
            char next = index + 1 < text.Length && text[index] == '\\' ? text[index + 1] : '\0';
            c = next switch { 'n' => '\n', 't' => '\t', 'r' => '\r', _ => next };
            length = next == 'u' ? 6 : 2;
            if (next == 'u' && index + 6 <= text.Length && ushort.TryParse(text.AsSpan(index + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort code))
            {
                c = (char)code;
                return true;
            }

            return "\\\"'{}ntr".IndexOf(next) >= 0;
        }

        // Appends the formatted parts of a message; number replaces '#' in a plural case
        public void Append(StringBuilder result, List<object> parts, string? number, CultureInfo culture, Func<string, int, object?> getValue)
        {
            foreach (object part in parts)
            {
                if (part is not Argument argument)
                {
                    result.Append(part as string ?? number);
                    continue;
                }

                object? value = getValue(argument.Name, argument.Index);
                try
                {
                    if (argument.Cases is not null)
                    {
                        double? n = value is null || argument.Type == "select" ? null : Convert.ToDouble(value, culture);
                        Append(result, Pick(argument, value, n), n?.ToString(NumberFormat, culture) ?? string.Empty, culture, getValue);
                    }
                    else if (value is null)
                    {
                        // A null value gives empty text, and its format is not checked.
                    }
                    else if (argument.Type is null)
                    {
                        result.Append(string.Format(culture, "{0" + argument.Style + "}", value));
                    }
                    else if (argument.Type == "number")
                    {
                        string format = argument.Style switch { "integer" => "#,##0", "percent" => "#,##0%", "currency" => "C", _ => NumberFormat };
                        result.Append(Convert.ToDouble(value, culture).ToString(format, culture));
                    }
                    else
                    {
                        string format = argument.Type == "date" ? (argument.Style is "long" or "full" ? "D" : "d") : (argument.Style == "short" ? "t" : "T");
                        result.Append(value is DateTime || value is DateTimeOffset ? ((IFormattable)value).ToString(format, culture) : throw new InvalidCastException("A date is needed."));
                    }
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    throw Error($"The placeholder '{argument.Name}' cannot be formatted with the {value!.GetType().Name} value: {e.Message.TrimEnd('.')}");
                }
            }
        }

        // The case that a value selects: an exact "=N", then "one" for 1, else "other"
        private static List<object> Pick(Argument argument, object? value, double? number)
        {
            Dictionary<string, List<object>> cases = argument.Cases!;
            string key = "other";
            if (argument.Type == "select")
            {
                key = Convert.ToString(value, CultureInfo.InvariantCulture) ?? key;
            }
            else if (number is double n)
            {
                foreach (KeyValuePair<string, List<object>> item in cases)
                {
                    if (item.Key[0] == '=' && double.Parse(item.Key.AsSpan(1), CultureInfo.InvariantCulture) == n)
                    {
                        return item.Value;
                    }
                }

                key = n == 1 ? "one" : key;
            }

            return cases.TryGetValue(key, out List<object>? message) ? message : cases["other"];
        }

        // .NET composite formatting: "{{" and "}}" are braces; a placeholder runs to its
        // matching '}', and its name ends at ',' or ':'
        private List<object> ParseComposite()
        {
            List<object> parts = new List<object>();
            StringBuilder literal = new StringBuilder();
            while (pos < text.Length)
            {
                char ch = text[pos];
                if (ReadEscape(literal))
                {
                    continue;
                }

                if ((ch == '{' || ch == '}') && pos + 1 < text.Length && text[pos + 1] == ch)
                {
                    literal.Append(ch);
                    pos += 2;
                    continue;
                }

                if (ch == '}')
                {
                    throw Error($"The '}}' at character {pos + 1} closes no brace");
                }

                pos++;
                if (ch != '{')
                {
                    literal.Append(ch);
                    continue;
                }

                int start = pos - 1;
                int depth = 1;
                StringBuilder item = new StringBuilder();
                while (true)
                {
                    if (pos >= text.Length)
                    {
                        throw Unclosed(start);
                    }

                    if (!ReadEscape(item))
                    {
                        char c = text[pos++];
                        depth += c == '{' ? 1 : c == '}' ? -1 : 0;
                        if (depth == 0)
                        {
                            break;
                        }

                        item.Append(c);
                    }
                }

                string body = item.ToString();
                int split = body.IndexOfAny(new[] { ',', ':' });
                Flush(parts, literal);
                parts.Add(Add(split < 0 ? body : body.Substring(0, split), start, split < 0 ? string.Empty : body.Substring(split)));
            }

            Flush(parts, literal);
            return parts;
        }

        // An ICU message up to the end of the text (openedAt < 0) or up to the '}' that ends
        // a case of the argument opened at openedAt
        private List<object> ParseMessage(int openedAt, bool plural)
        {
            List<object> parts = new List<object>();
            StringBuilder literal = new StringBuilder();
            while (pos < text.Length || openedAt >= 0)
            {
                if (pos >= text.Length)
                {
                    throw Unclosed(openedAt);
                }

                if (ReadEscape(literal))
                {
                    continue;
                }

                // As in ICU, a '}' outside any argument is an ordinary character.
                char ch = text[pos++];
                if (ch == '}' && openedAt >= 0)
                {
                    break;
                }

                if (ch == '{' || (ch == '#' && plural))
                {
                    Flush(parts, literal);
                    parts.Add(ch == '#' ? NumberSign : ParseArgument(pos - 1));
                }
                else
                {
                    literal.Append(ch);
                }
            }

            Flush(parts, literal);
            return parts;
        }

        // {name}, {name, type[, style]} or {name, type, key{message} ...} opened at start
        private Argument ParseArgument(int start)
        {
            Argument argument = Add(ReadWord(start), start, string.Empty);
            char next = Next(start);
            if (next == ',')
            {
                argument.Type = ReadWord(start);
                next = Next(start);
                bool plural = argument.Type != "select";
                if (argument.Type is "plural" or "selectordinal" or "select")
                {
                    argument.Cases = new Dictionary<string, List<object>>(StringComparer.Ordinal);
                    while (next == ',' && Peek(start) != '}')
                    {
                        int at = pos;
                        string key = ReadWord(start);
                        if (key.Length == 0 || Peek(start) != '{')
                        {
                            throw Error($"The case at character {at + 1} is not a selector followed by a message in braces");
                        }

                        pos++;
                        if (plural && key[0] == '=' && !double.TryParse(key.AsSpan(1), CultureInfo.InvariantCulture, out _))
                        {
                            throw Error($"The case '{key}' of the placeholder '{argument.Name}' is not a number");
                        }

                        argument.Cases[key] = ParseMessage(start, plural);
                    }

                    next = next == ',' ? Next(start) : next;
                }
                else if (argument.Type is not ("number" or "date" or "time"))
                {
                    throw Error($"The placeholder '{argument.Name}' has the unknown type '{argument.Type}'");
                }
                else if (next == ',')
                {
                    int end = text.IndexOf('}', pos);
                    argument.Style = text.Substring(pos, (end < 0 ? throw Unclosed(start) : end) - pos).Trim();
                    pos = end + 1;
                    return argument;
                }
            }

            if (next != '}')
            {
                throw Error($"The placeholder '{argument.Name}' has '{next}' at character {pos}");
            }

            return argument.Cases is null || argument.Cases.ContainsKey("other") ? argument
                : throw Error($"The {argument.Type} placeholder '{argument.Name}' has no 'other' case");
        }

        // Registers a placeholder; its index is its number if it has one, else its position
        private Argument Add(string name, int start, string style)
        {
            Argument argument = new Argument { Name = name.Trim(), Style = style };
            if (argument.Name.Length == 0)
            {
                throw Error($"The placeholder at character {start + 1} has no name");
            }

            argument.Index = int.TryParse(argument.Name, NumberStyles.None, CultureInfo.InvariantCulture, out int number) ? number : Arguments.Count;
            Arguments.Add(argument);
            return argument;
        }

        // A name, a type or a selector after white space
        private string ReadWord(int start)
        {
            Peek(start);
            int begin = pos;
            while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && "{},".IndexOf(text[pos]) < 0)
            {
                pos++;
            }

            return text.Substring(begin, pos - begin);
        }

        // Moves past white space to the next character, which the argument opened at start needs
        private char Peek(int start)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }

            return pos < text.Length ? text[pos] : throw Unclosed(start);
        }

        private char Next(int start)
        {
            char c = Peek(start);
            pos++;
            return c;
        }

        // In the escaping modes, adds the character of an escape at pos and moves past it
        private bool ReadEscape(StringBuilder target)
        {
            if (!escaping || !TryEscape(text, pos, out char c, out int length))
            {
                return false;
            }

            target.Append(c);
            pos += length;
            return true;
        }

        private static void Flush(List<object> parts, StringBuilder literal)
        {
            if (literal.Length > 0)
            {
                parts.Add(literal.ToString());
                literal.Clear();
            }
        }

        private TlumachException Unclosed(int start)
        {
            return Error($"The '{{' at character {start + 1} is not closed");
        }

        private TlumachException Error(string message)
        {
            return new TlumachException(message + " in the following text: " + text);
        }
    }
}
