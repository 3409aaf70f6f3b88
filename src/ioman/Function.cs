namespace ioman{
	/// <summary>
	/// The built-in functions. The name a user types is each member's name in lower case.
	/// </summary>
	public enum Function{
		Matrix,
		MATRIX,
		Abs,
		Ln,
		Lg,
		Log,
		Exp,
		Sin,
		Cos,
		Sqrt,
		Nthroot,
		Tan,
		Cot,
		Sec,
		Cosec,
		Sinh,
		Cosh,
		Tanh,
		Cotanh,
		Sech,
		Cosech,
		Asin,
		Acos,
		Atan,
		Acot,
		Asec,
		Acsc,
		Arsh,
		Arch,
		Arth,
		Arcth,
		Det,
		Rank,
		TrM,
		VMinor,
		Minor,
		Alg
	}
}
