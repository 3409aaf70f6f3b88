namespace ioman{
	/// <summary>
	/// The errors the library raises; LangSelection.Errors holds their messages.
	/// </summary>
	public enum Error{
		UnrecognizedMItemType,
		DivisionByZero = 57,
		MatrixSizeMismatch
	}
}
