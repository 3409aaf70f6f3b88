using System;
using SyLib;

// Prints the simplified expression and, when a variable is given, its simplified derivative.
// Usage: dotnet run --project example -- "<expression>" [variable]
try {
	Console.WriteLine(Expression.Simplify(Expression.Parse(args[0])));
	// Simplify rewrites the tree it is given, so the derivative starts from a fresh parse.
	if(args.Length > 1)
		Console.WriteLine(Expression.Simplify(Expression.Differentiate(Expression.Parse(args[0]), args[1])));
	return 0;
} catch(Exception e) {
	Console.Error.WriteLine(e.Message);
	return 1;
}
