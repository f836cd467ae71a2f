using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Tlumach.Base
{
    /// <summary>
    /// Reads comma-separated files: a header row whose first column holds the keys and whose
    /// other columns are locales, with RFC 4180 quotes.
    /// </summary>
    public class CsvParser : BaseParser
    {
        /// <summary>Registers the parser for ".csv" files.</summary>
        public static void Use()
        {
            FileFormats.RegisterParser(".csv", new CsvParser());
        }

        /// <summary>The character between the cells of a row.</summary>
        protected virtual char Separator => ',';

        /// <summary>
        /// Reads the texts of one locale column: the first for no culture, else the column of the
        /// culture, else of its language. An empty cell gives no entry.
        /// </summary>
        /// <exception cref="TextParseException">A quote is not closed.</exception>
        public override Translation? LoadTranslation(string content, CultureInfo? culture, TextFormat? textProcessingMode)
        {
            List<List<Cell>> rows = ReadRows(content);
            int column = SelectLocale(rows[0].Skip(1).Select(c => c.Text.Trim()).ToList(), culture) + 1;
            if (column == 0)
            {
                return null;
            }

            Translation translation = new Translation();
            foreach (List<Cell> row in rows.Skip(1))
            {
                string key = row[0].Text.Trim();
                if (key.Length > 0 && column < row.Count && row[column].Text.Length > 0)
                {
                    translation[key] = CreateEntry(key, row[column].Text, textProcessingMode, (row[0].Line, row[0].Column));
                }
            }

            return translation;
        }

        /// <summary>The locales of the header row, in its order.</summary>
        internal IReadOnlyList<string> GetLocales(string content)
        {
            return ReadRows(content)[0].Skip(1).Select(c => c.Text.Trim()).Where(l => l.Length > 0).ToList();
        }

        // The rows of the file, each cell with the 1-based line and column where it starts
        private List<List<Cell>> ReadRows(string content)
        {
            List<List<Cell>> rows = new List<List<Cell>>();
            List<Cell> row = new List<Cell>();
            StringBuilder text = new StringBuilder();
            int line = 1;
            int lineStart = 0;
            int start = 0;
            (int Line, int Column) at = (1, 1);
            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];
                if (c == '"' && i == start)
                {
                    // A quoted cell runs to the next lone quote; a doubled quote is one quote
                    for (i++; ; i++)
                    {
                        if (i == content.Length)
                        {
                            throw new TextParseException("The quote is not closed", at.Line, at.Column);
                        }

                        if (content[i] == '"')
                        {
                            if (i + 1 == content.Length || content[i + 1] != '"')
                            {
                                break;
                            }

                            i++;
                        }
                        else if (content[i] == '\n')
                        {
                            line++;
                            lineStart = i + 1;
                        }

                        text.Append(content[i]);
                    }
                }
                else if (c == Separator || c == '\n')
                {
                    row.Add(new Cell(text.ToString(), at.Line, at.Column));
                    text.Clear();
                    if (c == '\n')
                    {
                        rows.Add(row);
                        row = new List<Cell>();
                        line++;
                        lineStart = i + 1;
                    }

                    start = i + 1;
                    at = (line, start - lineStart + 1);
                }
                // A carriage return before a line break belongs to the break
                else if (c != '\r' || i + 1 == content.Length || content[i + 1] != '\n')
                {
                    text.Append(c);
                }
            }

            row.Add(new Cell(text.ToString(), at.Line, at.Column));
            rows.Add(row);
            return rows;
        }

        private readonly record struct Cell(string Text, int Line, int Column);
    }
}
