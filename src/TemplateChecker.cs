using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Tlumach.Base;

namespace Tlumach.Validation
{
	/// <summary>
	/// Checks whether a text that contains placeholders can be formatted. The text is formatted
	/// first with null values and then with a value of the type that each placeholder type
	/// designator implies: 1 for an integral designator, 1.5 for a floating point designator, a
	/// fixed date for a date designator, "text" for a string designator, true for a bool designator.
	/// </summary>
	internal static class TemplateChecker
	{
		private static readonly DateTime SampleDate = new DateTime(2001, 2, 3, 4, 5, 6, DateTimeKind.Unspecified);

		private static readonly Regex IcuArgument = new Regex(@"\{\s*\w+\s*,\s*(?:plural|select|selectordinal|number|date|time)\b",
			RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture, TimeSpan.FromSeconds(1.0));

		public static TemplateProblem Check(TranslationEntry entry, CultureInfo culture, TextFormat textProcessingMode)
		{
			if (!entry.ContainsPlaceholders)
				return null;
			if (textProcessingMode != TextFormat.DotNet && textProcessingMode != TextFormat.Arb
				&& textProcessingMode != TextFormat.ArbNoEscaping && textProcessingMode != TextFormat.DotNetNoEscaping)
				return null;
			string raw = entry.EscapedText ?? entry.Text;
			if (raw == null || raw.Length == 0)
				return null;

			// Every placeholder gets null here, so a failure cannot depend on value types and
			// counts as definite unless the exception was of an unexpected type.
			string failure = TryProcess(entry, culture, textProcessingMode, delegate (string name, int index) { return null; }, out bool unexpected);
			if (failure != null)
				return new TemplateProblem(failure, !unexpected);

			Func<string, int, object> values = BuildTypedValues(entry, raw, textProcessingMode);
			if (values == null)
				return null;
			string typedFailure = TryProcess(entry, culture, textProcessingMode, values, out unexpected);
			if (typedFailure == null)
				return null;
			// A failure with sample values that threw an exception outside the expected types is
			// reported as possibly value-dependent.
			if (unexpected)
				return new TemplateProblem(typedFailure, false);

			if (textProcessingMode == TextFormat.DotNet || textProcessingMode == TextFormat.DotNetNoEscaping)
			{
				// In the DotNet modes, ICU argument syntax such as "{n, plural" fails whatever value is
				// passed, so the failure is definite.
				if (IcuArgument.IsMatch(raw))
					return new TemplateProblem(
						typedFailure + " ICU messages (plural, select, number, date, and time arguments) are processed only in the Arb and ArbNoEscaping text processing modes; in the DotNet modes, formatting this text with any value fails.",
						true);
				// If every placeholder formats as a string, the failure comes from the assumed
				// sample type, not from the text itself.
				string stringFailure = TryProcess(entry, culture, textProcessingMode, delegate (string name, int index) { return "text"; }, out unexpected);
				if (stringFailure == null)
					return new TemplateProblem(
						typedFailure + " Formatting this text fails with a value of the type assumed by the check; check that the format suits the type of the value that the application passes.",
						false);
			}
			// Reached in the Arb modes, or in the DotNet modes when string values also fail.
			return new TemplateProblem(typedFailure, true);
		}

		private static Func<string, int, object> BuildTypedValues(TranslationEntry entry, string text, TextFormat textProcessingMode)
		{
			Dictionary<string, object> valuesByName = new Dictionary<string, object>(StringComparer.Ordinal);
			List<object> valuesByIndex = new List<object>();
			try
			{
				foreach ((string name, string type) item in entry.CollectPlaceholders(text, textProcessingMode))
				{
					object value = SampleValue(item.type);
					// A repeated name keeps only its last value by name, but every occurrence
					// still takes a position in the index list.
					valuesByName[item.name] = value;
					valuesByIndex.Add(value);
				}
			}
			catch (Exception)
			{
				// If placeholders cannot be collected, no typed check is made and no problem is
				// reported.
				return null;
			}
			return delegate (string name, int index)
			{
				if (valuesByName.TryGetValue(name, out object value))
					return value;
				// Lookup order is by name, then by position, then integer 1.
				return index >= 0 && index < valuesByIndex.Count ? valuesByIndex[index] : 1;
			};
		}

		private static object SampleValue(string type)
		{
			switch (type)
			{
			case "int":
			case "num":
			case "long":
				return 1;
			case "double":
			case "float":
			case "decimal":
				return 1.5;
			case "DateTime":
				return SampleDate;
			case "string":
				return "text";
			case "bool":
				return true;
			default:
				return 1;
			}
		}

		private static string TryProcess(TranslationEntry entry, CultureInfo culture, TextFormat textProcessingMode, Func<string, int, object> getValue, out bool unexpected)
		{
			unexpected = false;
			try
			{
				entry.ProcessTemplatedValue(culture, textProcessingMode, getValue);
				return null;
			}
			catch (Exception e) when (e is TlumachException || e is FormatException || e is ArgumentException
				|| e is InvalidOperationException || e is IndexOutOfRangeException)
			{
				return CleanMessage(e.Message);
			}
			catch (Exception e) when (!(e is OperationCanceledException) && !(e is OutOfMemoryException)
				&& !(e is StackOverflowException) && !(e is AccessViolationException))
			{
				// OutOfMemory, StackOverflow, AccessViolation and cancellation exceptions
				// propagate; any other exception type is marked unexpected.
				unexpected = true;
				return CleanMessage(e.GetType().Name + ": " + e.Message);
			}
		}

		private static string CleanMessage(string message)
		{
			int position = message.IndexOf(" in the following text:", StringComparison.Ordinal);
			// Requiring position > 0 keeps a message that starts with the marker from being cut to
			// nothing.
			if (position > 0)
				message = message.Substring(0, position);
			message = message.Trim();
			// An empty message becomes ".".
			return message.Length <= 0 || message[message.Length - 1] != '.' ? message + "." : message;
		}
	}

	/// <summary>
	/// A problem found by a check of a text that contains placeholders.
	/// </summary>
	internal sealed class TemplateProblem
	{
		public TemplateProblem(string message, bool definite)
		{
			Message = message;
			Definite = definite;
		}

		public string Message { get; }

		/// <summary>True if the text certainly cannot be formatted this way; False if the failure may depend on the values passed.</summary>
		public bool Definite { get; }
	}
}
