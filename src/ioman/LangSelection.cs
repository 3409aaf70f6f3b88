using System;
using System.Collections.Generic;
using System.Globalization;

namespace ioman{
	/// <summary>
	/// The separators, function names and error messages a user sees.
	/// </summary>
	public static class LangSelection{
		/// <summary>
		/// The decimal separator, as numbers are read under the current culture.
		/// </summary>
		public static char sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

		/// <summary>
		/// The separator between a function's arguments, as in log(2;x).
		/// </summary>
		public static char fun = ';';

		public static Dictionary<Function, string> Functions = new Dictionary<Function, string>();

		public static Dictionary<Error, string> Errors = new Dictionary<Error, string>{
			{ Error.UnrecognizedMItemType, "Unrecognized item type" },
			{ Error.DivisionByZero, "Division by zero" },
			{ Error.MatrixSizeMismatch, "The matrix sizes do not fit" }
		};

		static LangSelection(){
			foreach(Function function in Enum.GetValues<Function>())
				Functions[function] = function.ToString().ToLowerInvariant();
		}
	}
}
