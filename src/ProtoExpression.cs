/*
 * Evaluates a reverse-Polish token list with one stack of boxed values: booleans, doubles and
 * strings. RPNEvaluate classifies each token in turn, IsOperator picks out the two-operand
 * operators, and Apply works each one out, converting operands as that operator needs. A malformed
 * stream throws: an unknown token or leftover values give a FormatException, and too few operands
 * make the stack's Pop throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ProtoBuf;

/// <summary>
/// An expression of the config data, as a reverse-Polish token stream: numbers, 'quoted strings',
/// true and false, the operators + - * / % == != &lt; &lt;= &gt; &gt;= &amp;&amp; || and the unary !.
/// </summary>
[ProtoContract]
public class ProtoExpression
{
	[ProtoMember(1, IsRequired = false)]
	public string[] rpnStream;

	public object RPNEvaluate()
	{
		var stack = new Stack<object>();
		foreach (string token in rpnStream)
		{
			double number;
			// Tested before IsOperator so that the lone "!" is unary; "!=" is a separate
			// two-operand token. A number is negated by its truth, so 0 gives true.
			if (token == "!")
			{
				stack.Push(!Convert.ToBoolean(stack.Pop()));
			}
			else if (IsOperator(token))
			{
				// The right operand pops first, so "7 2 -" gives 7 - 2 = 5.
				object right = stack.Pop(), left = stack.Pop();
				stack.Push(Apply(token, left, right));
			}
			else if (token == "true" || token == "false")
			{
				stack.Push(token == "true");
			}
			else if (token.Length >= 2 && token[0] == '\'' && token[token.Length - 1] == '\'')
			{
				// The quotes are stripped. A single ' is too short to match here and goes on to
				// the number test, where it fails.
				stack.Push(token.Substring(1, token.Length - 2));
			}
			else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				// Parsed with the invariant culture, so "1.5" reads the same on every device and
				// "1e3" gives 1000.
				stack.Push(number);
			}
			else
			{
				throw new FormatException("Unknown token " + token);
			}
		}
		// An empty stream also fails here, with zero values; "3 4 + 2 *" leaves exactly one value,
		// 14.
		if (stack.Count != 1)
			throw new FormatException("The expression leaves " + stack.Count + " values");
		return stack.Pop();
	}

	private static bool IsOperator(string token)
	{
		switch (token)
		{
			case "+": case "-": case "*": case "/": case "%":
			case "==": case "!=": case "<": case "<=": case ">": case ">=":
			case "&&": case "||":
				return true;
			default:
				return false;
		}
	}

	private static object Apply(string op, object left, object right)
	{
		if (op == "&&")
			return Convert.ToBoolean(left) && Convert.ToBoolean(right);
		if (op == "||")
			return Convert.ToBoolean(left) || Convert.ToBoolean(right);
		if (op == "==" || op == "!=")
		{
			// If either side is a string, both are compared as invariant text, so 'a' == 1 is
			// false and '1' == 1 is true; otherwise both compare as doubles.
			bool equal = left is string || right is string ? Convert.ToString(left, CultureInfo.InvariantCulture) == Convert.ToString(right, CultureInfo.InvariantCulture) : Convert.ToDouble(left) == Convert.ToDouble(right);
			return op == "==" ? equal : !equal;
		}
		// Plus joins text when either side is a string, so 'x' 1 + gives "x1".
		if (op == "+" && (left is string || right is string))
			return Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
		// All other operators work on doubles, so division by zero gives infinity or NaN rather
		// than an exception.
		double a = Convert.ToDouble(left), b = Convert.ToDouble(right);
		switch (op)
		{
			case "+": return a + b;
			case "-": return a - b;
			case "*": return a * b;
			case "/": return a / b;
			case "%": return a % b;
			case "<": return a < b;
			case "<=": return a <= b;
			case ">": return a > b;
			// Only ">=" reaches the default, since IsOperator admits no other token.
			default: return a >= b;
		}
	}
}
