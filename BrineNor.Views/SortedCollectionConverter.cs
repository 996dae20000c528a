/*
 * Turns a bound IList into a ListCollectionView whose CustomSort orders items naturally. When the
 * binding parameter names a property, each item's string value of that property is split into
 * letter runs, digit runs and single symbols, and these are compared token by token, with numbers
 * compared by value. Values that are not lists pass through unchanged, and converting back is not
 * supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace BrineNor.Views;

public partial class SortedCollectionConverter : IValueConverter
{
	/// <summary>
	/// Each match is a run of digits, a run of ASCII letters or one symbol; whitespace, underscores
	/// and other letters match nothing and so are dropped from comparison.
	/// </summary>
	[GeneratedRegex(@"(\d+|[a-zA-Z]+|[^\w\s])")]
	private static partial Regex SplitPattern();

	[GeneratedRegex(@"^[a-zA-Z]+$")]
	private static partial Regex AlphabeticPattern();

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is not IList list) return value;

		var src = new CollectionViewSource { Source = list };
		var view = src.View as ListCollectionView;

		// Without a string parameter the view is still returned, but in source order.
		if (view != null && parameter is string propertyName)
		{
			view.CustomSort = new ViewModelPropertyComparer(
				propertyName,
				new TokenBasedComparer()
			);
		}

		return src.View;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}

	private sealed class ViewModelPropertyComparer : IComparer
	{
		private readonly IComparer comparer;
		private readonly string propertyName;

		public ViewModelPropertyComparer(
			string propertyName,
			IComparer comparer
		)
		{
			this.propertyName = propertyName ?? throw new System.ArgumentNullException(nameof(propertyName));
			this.comparer = comparer ?? throw new System.ArgumentNullException(nameof(comparer));
		}

		public int Compare(object? x, object? y)
		{
			// Handle cases where x and y are strings
			if (x is string strX && y is string strY)
				return comparer.Compare(strX, strY);

			// Handle cases where x and y are view models
			if (x == null || y == null || propertyName == null) return System.Collections.Comparer.Default.Compare(x, y);

			var typeX = x.GetType();
			var typeY = y.GetType();

			// Looked up separately on each item's runtime type, so mixed item types work as long
			// as each has a public property with this name.
			var propertyX = typeX.GetProperty(propertyName);
			var propertyY = typeY.GetProperty(propertyName);

			var valueX = propertyX?.GetValue(x, null) as string;
			var valueY = propertyY?.GetValue(y, null) as string;

			// When either side lacks the property or it is not a string, the missing value sorts
			// first; the view models themselves need not be comparable.
			if (valueX == null || valueY == null) return System.Collections.Comparer.Default.Compare(valueX, valueY);

			return comparer.Compare(valueX, valueY);
		}
	}

	private sealed class TokenBasedComparer : IComparer
	{
		public int Compare(object? x, object? y)
		{
			// A null on either side compares as equal to anything.
			if (x == null || y == null) return 0;

			var strX = x.ToString();

			var strY = y.ToString();

			// Parse and compare tokens
			var tokensX = Tokenize(strX);

			var tokensY = Tokenize(strY);

			return CompareTokens(tokensX, tokensY);
		}

		private enum TokenType
		{
			Alphabetic,
			Numeric,
			Special,
		}

		private sealed class Token
		{
			public TokenType Type { get; init; }

			public string Value { get; init; }
		}

		/// <summary>
		/// Matched against whole tokens, case-insensitively, so "The Cat" and "cat" both yield the
		/// single token Cat and compare equal.
		/// </summary>
		private static readonly HashSet<string> Articles =
			new(new[] { "a", "an", "the" }, StringComparer.OrdinalIgnoreCase);

		private static List<Token> Tokenize(string input)
		{
			var tokens = new List<Token>();

			foreach (Match match in SplitPattern().Matches(input))
			{
				var tokenValue = match.Value;

				// Skip articles
				if (Articles.Contains(tokenValue)) continue;

				var tokenType = GetTokenType(tokenValue);
				tokens.Add(new Token { Value = tokenValue, Type = tokenType });
			}

			return tokens;
		}

		private static TokenType GetTokenType(string tokenValue)
		{
			ArgumentNullException.ThrowIfNull(tokenValue);

			// Digit runs beyond int range fail this parse and fall through to Special, so they
			// compare as text.
			if (int.TryParse(tokenValue, out _))
				return TokenType.Numeric;
			if (AlphabeticPattern().IsMatch(tokenValue))
				return TokenType.Alphabetic;
			return TokenType.Special;
		}

		private static int CompareTokens(List<Token> tokensX, List<Token> tokensY)
		{
			// Example: "Item 9" gives [Item, 9] and "Item 10" gives [Item, 10]; Item ties, then 9
			// < 10, so "Item 9" sorts first. When every shared position ties, the shorter token
			// list sorts first.
			var minLength = Math.Min(tokensX.Count, tokensY.Count);

			for (var i = 0; i < minLength; i++)
			{
				var comparisonResult = CompareToken(tokensX[i], tokensY[i]);

				if (comparisonResult != 0) return comparisonResult;
			}

			// If all compared tokens are the same, compare by the number of tokens
			return tokensX.Count.CompareTo(tokensY.Count);
		}

		private static int CompareToken(Token tokenX, Token tokenY)
		{
			// Enum order puts alphabetic tokens before numeric ones and numeric before special, so
			// "Apple" sorts before "7up".
			if (tokenX.Type != tokenY.Type)
				return tokenX.Type.CompareTo(tokenY.Type); // Sorting by type (alphabetic, numeric, special)

			if (tokenX.Type != TokenType.Numeric)
				return string.Compare(tokenX.Value, tokenY.Value, StringComparison.OrdinalIgnoreCase);

			// Parse succeeds here because only tokens that passed int.TryParse are typed Numeric.
			var intX = int.Parse(tokenX.Value, CultureInfo.CurrentCulture);

			var intY = int.Parse(tokenY.Value, CultureInfo.CurrentCulture);

			return intX.CompareTo(intY);
		}
	}
}
