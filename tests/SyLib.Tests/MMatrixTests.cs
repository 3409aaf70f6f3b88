/*
 * Tests matrix arithmetic and the matrix functions through the text parser, with the 2×2 matrices
 * A and B written as nested matrix(...) calls whose elements are separated by ';'. Each case
 * compares the simplified printout, so it also covers how MItem's operators hand matrix operands
 * on to MMatrix's.
 */
using System;
using ioman;
using SyLib;
using Xunit;

namespace SyLib.Tests {
	public class MMatrixTests {
		private const string A = "matrix(matrix(1;2);matrix(3;4))";
		private const string B = "matrix(matrix(0;1);matrix(1;0))";

		private static string Simplified(string value) {
			return Expression.Simplify(Expression.Parse(value)).ToString();
		}

		[Fact]
		public void DeterminantOfAParsedMatrix() {
			Assert.Equal("-2", Simplified("det(" + A + ")"));
		}

		[Theory]
		[InlineData(A + "+" + B, "matrix(matrix(1;3);matrix(4;4))")]
		[InlineData(A + "-" + B, "matrix(matrix(1;1);matrix(2;4))")]
		[InlineData(A + "*" + B, "matrix(matrix(2;1);matrix(4;3))")]
		[InlineData("2*" + A, "matrix(matrix(2;4);matrix(6;8))")]
		[InlineData(A + "^2", "matrix(matrix(7;10);matrix(15;22))")]
		[InlineData("1/" + A, "matrix(matrix(-2;1);matrix(3/2;-1/2))")]
		[InlineData(A + "/" + B, "matrix(matrix(2;1);matrix(4;3))")]
		[InlineData(A + "*{1/" + A + "}", "matrix(matrix(1;0);matrix(0;1))")]
		public void ArithmeticReachesTheMatrixOperators(string value, string expected) {
			Assert.Equal(expected, Simplified(value));
		}

		[Theory]
		[InlineData("trm(" + A + ")", "matrix(matrix(1;3);matrix(2;4))")]
		[InlineData("vminor(" + A + ";1;2)", "matrix(matrix(3))")]
		[InlineData("minor(" + A + ";1;2)", "3")]
		[InlineData("alg(" + A + ";1;2)", "-3")]
		[InlineData("rank(" + A + ")", "2")]
		[InlineData("rank(matrix(matrix(1;2);matrix(2;4)))", "1")]
		[InlineData("det(matrix(matrix(a;b);matrix(c;d)))", "a*d-b*c")]
		[InlineData("det(matrix(matrix(1;2;3);matrix(0;1;4);matrix(5;6;0)))", "1")]
		public void MatrixFunctions(string value, string expected) {
			Assert.Equal(expected, Simplified(value));
		}

		[Fact]
		public void UnfittingSizesThrow() {
			string message = LangSelection.Errors[Error.MatrixSizeMismatch];
			// matrix(1;2) is a single 1×2 row: not square for det, not A's size for +, and its 1
			// row does not match A's 2 columns for *.
			Assert.Equal(message, Assert.Throws<Exception>(() => Simplified("det(matrix(1;2))")).Message);
			Assert.Equal(message, Assert.Throws<Exception>(() => Simplified(A + "+matrix(1;2)")).Message);
			Assert.Equal(message, Assert.Throws<Exception>(() => Simplified(A + "*matrix(1;2)")).Message);
			// This matrix has determinant 1*4-2*2 = 0, so inverting it raises the division-by-zero
			// error.
			Assert.Equal(LangSelection.Errors[(Error)57], Assert.Throws<Exception>(() => Simplified("1/matrix(matrix(1;2);matrix(2;4))")).Message);
		}
	}
}
