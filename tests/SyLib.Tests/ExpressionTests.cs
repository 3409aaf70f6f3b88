/*
 * Tests parsing, simplification and differentiation end to end by comparing printed strings in
 * xUnit facts and theories. Simplified and Derivative wrap the parse-then-simplify chain, and
 * Derivative parses afresh because Simplify rewrites the tree it is given. The last tests build
 * items directly with MItem constructors, MItem.Create and operators, to check that building folds
 * terms and that operators leave their operands unchanged.
 */
using System;
using ioman;
using SyLib;
using Xunit;

namespace SyLib.Tests {
	public class ExpressionTests {
		private static string Simplified(string value) {
			return Expression.Simplify(Expression.Parse(value)).ToString();
		}

		// As the example joins them: Differentiate works on a fresh parse.
		private static string Derivative(string value) {
			return Expression.Simplify(Expression.Differentiate(Expression.Parse(value), "x")).ToString();
		}

		[Fact]
		public void ParsePrintsWhatWasTyped() {
			Assert.Equal("log(2;x)", Expression.Parse("log(2;x)").ToString());
			// A decimal is read as an exact fraction, so 0.25 prints as 1/4 even before Simplify
			// runs.
			Assert.Equal("1/4", Expression.Parse("0.25").ToString());
		}

		[Fact]
		public void SimplifyMergesLikeTerms() {
			Assert.Equal("5*x", Simplified("2*x+3*x"));
		}

		/// <summary>
		/// Sums and differences of like whole powers factor into braced products; with the exponent
		/// 1/2 nothing factors, and only the braces around the exponents drop from the printout.
		/// </summary>
		[Theory]
		[InlineData("x^3+y^3", "{x+y}*{x^2-x*y+y^2}")]
		[InlineData("x^2-y^2", "{x-y}*{x+y}")]
		[InlineData("x^5-y^5", "{x-y}*{x^4+x^3*y+x^2*y^2+x*y^3+y^4}")]
		[InlineData("x^{1/2}-y^{1/2}", "x^1/2-y^1/2")]
		public void SimplifyFactorsPowerSumsAndDifferences(string value, string expected) {
			Assert.Equal(expected, Simplified(value));
		}

		[Theory]
		[InlineData("3-5", "-2")]
		[InlineData("x/x", "1")]
		[InlineData("x^2*x^3/x", "x^4")]
		public void SimplifyTakesMinusAndDivision(string value, string expected) {
			Assert.Equal(expected, Simplified(value));
		}

		[Theory]
		[InlineData("0.1", "1/10")]
		[InlineData("2.5*x", "{5*x}/2")]
		[InlineData("1/2+1/3", "5/6")]
		[InlineData("1/2-1/3", "1/6")]
		[InlineData("{2/3}^2", "4/9")]
		[InlineData("4^{1/2}", "4^1/2")]
		public void DecimalsAndFractionsStayExact(string value, string expected) {
			Assert.Equal(expected, Simplified(value));
		}

		[Fact]
		public void SimplifyRejectsUnknownOperatorsAndZeroDivisors() {
			// The message for an unknown operator is the UnrecognizedMItemType text, then ": " and
			// the operator; the cast value 57 is Error.DivisionByZero.
			Exception unknown = Assert.Throws<Exception>(() => Simplified("a=b"));
			Assert.Equal(LangSelection.Errors[Error.UnrecognizedMItemType] + ": =", unknown.Message);
			Exception zero = Assert.Throws<Exception>(() => Simplified("1/0"));
			Assert.Equal(LangSelection.Errors[(Error)57], zero.Message);
		}

		[Fact]
		public void DifferentiateAppliesThePowerRule() {
			Assert.Equal("3*x^2", Derivative("x^3"));
		}

		[Fact]
		public void DifferentiateAppliesTheChainRule() {
			Assert.Equal("2*cos(x)*sin(x)", Derivative("sin(x)^2"));
		}

		[Fact]
		public void DifferentiateTakesReciprocalsWithTheirSign() {
			// Unlike Derivative, this helper starts from an item that was already simplified or
			// differentiated, not from a fresh parse.
			Func<MItem, string> derivative = e => Expression.Simplify(Expression.Differentiate(e, "x")).ToString();
			Assert.Equal("-1/{x^2}", derivative(Expression.Simplify(Expression.Parse("1/x"))));
			Assert.Equal("-1/{x^2}", derivative(Expression.Differentiate(Expression.Parse("ln(x)"), "x")));
			// Differentiating 1/x twice gives -1/x^2 and then 2/x^3, so the sign carried by the
			// first result must survive the second pass.
			Assert.Equal("2/x^3", derivative(Expression.Differentiate(Expression.Parse("1/x"), "x")));
			// The product rule must not see a factor that an earlier term un-inverted.
			Assert.Equal("-{y-x}*{y+x}/{y*x^2}", derivative(Expression.Simplify(Expression.Parse("x/y+y/x"))));
		}

		[Fact]
		public void BuildersFoldAsTheyBuild() {
			Assert.Equal("3*ln(x)", Expression.Ln(new MItem("x") ^ 3).ToString());
			MItem x = new MItem("x"), y = new MItem("y");
			// Create with the negative flag set makes a product of x alone that counts as -x, so
			// adding x*y folds to x*{-1+y}.
			MItem negatedX = MItem.Create(new MItem[] { x }, "*", MItemType.Operator, MItemOrigin.BuiltIn, true, false);
			Assert.Equal("x*{-1+y}", (negatedX + x * y).ToString());
			Func<MItem, MItem> toTheMinusFifth = b => MItem.Create(new MItem[] { b, -(MItem)5 }, "^", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
			Assert.Equal("x^{-5}-y^{-5}", (toTheMinusFifth(x) - toTheMinusFifth(y)).ToString());
		}

		[Fact]
		public void OperatorsLeaveTheirOperandsAlone() {
			MItem x = new MItem("x"), y = new MItem("y"), z = new MItem("z");
			// Squaring the negated product drops its sign in the result, and the next assertion
			// checks that product itself still prints with its minus.
			MItem product = -(x * y);
			Assert.Equal("x^2*y^2", (product ^ 2).ToString());
			Assert.Equal("-x*y", product.ToString());
			MItem divisor = y * z;
			Assert.Equal("{x*w}/{y*z}", ((x * new MItem("w")) / divisor).ToString());
			Assert.Equal("x/{y*z}", (x / divisor).ToString());
			Assert.Equal("y*z", divisor.ToString());
			MItem subtrahend = x * z;
			Assert.Equal("x*{y-z}", (x * y - subtrahend).ToString());
			Assert.Equal("x*z", subtrahend.ToString());
		}
	}
}
