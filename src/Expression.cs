/*
 * Turns formula text into a tree of MItem nodes, rewrites such trees into simpler forms and takes
 * their symbolic derivatives. Parse makes a fresh Expression and calls ConvertToMItems. That
 * method reads tokens and uses an operator stack: operators, brackets and function names wait on
 * `stack` while finished subtrees collect on `result`, and PushFromStack joins them. Simplify and
 * Differentiate are static and recursive. Both branch on each node's Type and Text and build their
 * output through the factory helpers (Ln, Sin, Sqrt and the rest) and MItem's overloaded
 * arithmetic operators. Function nodes are recognised by comparing Text against the names in
 * LangSelection.Functions.
 */
using System;
using ioman;
using System.Collections;

namespace SyLib {

	public class Expression {

		/// <summary>
		/// One entry per function call that is still open while parsing, holding the number of
		/// arguments seen so far. A new call pushes 1, and each argument separator raises the top
		/// entry by one.
		/// </summary>
		private Stack argumentCounts;
		/// <summary>
		/// Output stack of finished subtrees. When parsing ends, the single node left on it is the
		/// parsed tree.
		/// </summary>
		private Stack result;
		/// <summary>
		/// Pending brackets, function names and operators, each waiting until its operands are on
		/// the result stack.
		/// </summary>
		private Stack stack;
		/// <summary>
		/// Priority of the entry on top of the operator stack, or 0 when the stack is empty. The
		/// parse loops compare against it to decide whether to pop before pushing.
		/// </summary>
		private int prior;

		/// <summary>
		/// Builds an abs function node around the argument as given, with no rewriting.
		/// </summary>
		static public MItem Abs(MItem item) {
			return MItem.Create(new MItem[] {item}, LangSelection.Functions[Function.Abs], MItemType.Function, MItemOrigin.Undefined, false, false);
		}

		/// <summary>
		/// Applies logarithm rules while building the node: a power gives exponent * ln(base), a
		/// product gives a sum of the logs of its factors, and ln of the constant 1 gives 0. Any
		/// other argument is wrapped in an ln node.
		/// </summary>
		static public MItem Ln(MItem item) {
			if(item.Text=="^") {
				// For the node a^b, item[1] is b and the recursive call takes ln(a). The base is
				// negated again when the power node itself carries the negative flag.
				return item[1] * Expression.Ln(new MItem(item.Negative ? -item[0] : item[0]));
			}
			// Example: ln(x*y) becomes ln(x) + ln(y). A factor flagged Inverse, as in x/y, is
			// subtracted instead, so the result is ln(x) - ln(y).
			if (item.Text == "*") {
				MItem sum = (MItem)0;
				for (int i = 0; i < item.Items.Count; i++) {
					if(item[i].Inverse) {
						// The inverse factor's log is taken on the form returned by
						// GetItemWithOptions(false, true) and then subtracted, which follows
						// ln(1/a) = -ln(a).
						sum -= Ln(item[i].GetItemWithOptions(false, true));
					}
					else {
						sum += Ln(item[i]);
					}
				}
				return sum;
			}
			else {
				if (item == (MItem)1) {
					return (MItem)0;
				}
				else {
					return MItem.Create(new MItem[] {item}, LangSelection.Functions[Function.Ln], MItemType.Function, MItemOrigin.Undefined, false, false);
				}
			}
		}

		/// <summary>
		/// Follows the same rewriting as Ln, with lg nodes in place of ln nodes.
		/// </summary>
		static public MItem Lg(MItem item) {
			if (item.Text == "^") {
				return item[1] * Expression.Lg(new MItem(item.Negative ? -item[0] : item[0]));
			}
			if (item.Text == "*") {
				MItem sum = (MItem)0;
				for (int i = 0; i < item.Items.Count; i++) {
					if (item[i].Inverse) {
						sum -= Lg(item[i].GetItemWithOptions(false, true));
					}
					else {
						sum += Lg(item[i]);
					}
				}
				return sum;
			}
			else {
				if (item == (MItem)1) {
					return (MItem)0;
				}
				else {
					return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Lg], MItemType.Function, MItemOrigin.Undefined, false, false);
				}
			}
		}

		static public MItem Exp(MItem item) {
			return MItem.Create(new MItem[] {item}, LangSelection.Functions[Function.Exp], MItemType.Function, MItemOrigin.Undefined, false, false);
		}

		/// <summary>
		/// For a negative argument, the sign is moved outside the function following sin(-x) =
		/// -sin(x). The argument then goes in through GetItemWithOptions(true, false). Tan, Cot,
		/// Cosec, Sinh and Cosech use the same pattern.
		/// </summary>
		static public MItem Sin(MItem item) {
			if (item.Negative) {
				return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Sin], MItemType.Function, MItemOrigin.Undefined, false, false);
			}
			else {
				return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Sin], MItemType.Function, MItemOrigin.Undefined, false, false);
			}
		}

		/// <summary>
		/// The argument always goes through GetItemWithOptions(true, false), the same call Sin uses
		/// on negative arguments. No sign is moved outside, since cos(-x) = cos(x). Sec, Cosh and
		/// Sech are built the same way.
		/// </summary>
		static public MItem Cos(MItem item) {
			return MItem.Create(new MItem[] {item.GetItemWithOptions(true, false)}, LangSelection.Functions[Function.Cos], MItemType.Function, MItemOrigin.Undefined, false, false);
		}

		static public MItem Sqrt(MItem item) {
			return MItem.Create(new MItem[] {item}, LangSelection.Functions[Function.Sqrt], MItemType.Function, MItemOrigin.BuiltIn, false, false);
		}

		static public MItem Nthroot(MItem item) {
			return MItem.Create(new MItem[] { item}, LangSelection.Functions[Function.Nthroot], MItemType.Function, MItemOrigin.BuiltIn, false, false);
		}

		static public MItem Tan(MItem item) {
			if (item.Negative) {
				return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Tan], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
			else {
				return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Tan], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
		}

		static public MItem Cot(MItem item) {
			if (item.Negative) {
				return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Cot], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
			else {
				return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Cot], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
		}

		static public MItem Sec(MItem item) {
			return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Sec], MItemType.Function, MItemOrigin.BuiltIn, false, false);
		}

		static public MItem Cosec(MItem item) {
			if (item.Negative) {
				return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Cosec], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
			else {
				return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Cosec], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
		}

		static public MItem Sinh(MItem item) {
			if (item.Negative) {
				return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Sinh], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
			else {
				return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Sinh], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
		}

		static public MItem Cosh(MItem item) {
			return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Cosh], MItemType.Function, MItemOrigin.BuiltIn, false, false);
		}

		static public MItem Sech(MItem item) {
			return MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Sech], MItemType.Function, MItemOrigin.BuiltIn, false, false);
		}

		static public MItem Cosech(MItem item) {
			if (item.Negative) {
				return -MItem.Create(new MItem[] { item.GetItemWithOptions(true, false) }, LangSelection.Functions[Function.Cosech], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
			else {
				return MItem.Create(new MItem[] { item }, LangSelection.Functions[Function.Cosech], MItemType.Function, MItemOrigin.BuiltIn, false, false);
			}
		}

		/// <summary>
		/// Sorting comparer: returns true when item1 should come after item2. Nodes of different
		/// types are ordered by ascending MItemType value. Among operands, a user-defined operand
		/// goes after one that is not user-defined, and two operands of equal standing are never
		/// swapped.
		/// </summary>
		private static bool IsMoreOperand(MItem item1, MItem item2) {
			if (item1.Type == item2.Type && item1.Type == MItemType.Operand) {
				if (item1.Origin == MItemOrigin.UserDefined && item2.Origin != MItemOrigin.UserDefined) {
					return true;
				}
				return false;
			}
			return item1.Type > item2.Type;
		}

		/// <summary>
		/// Bubble sort of the node's children using IsMoreOperand, swapping in place inside
		/// item.Items. Each outer pass fixes the last unsorted position. Only adjacent pairs are
		/// swapped, so children that compare equal keep their relative order.
		/// </summary>
		private static void SortOperand(ref MItem item) {
			for (int j = item.Items.Count - 1; j > 0; j--) {
				for (int i = 0; i < j; i++) {
					if (IsMoreOperand(item[i], item[i+1])) {
						MItem it = item[i + 1];
						item[i + 1] = item[i];
						item[i] = it;
					}
				}
			}
		}

		/// <summary>
		/// Simplifies a sum. Each child is simplified first. Each term then absorbs every later
		/// term that the + operator can merge with it, and the leftovers are added together. This
		/// changes the input node's Items list in place. A node with no children returns null.
		/// </summary>
		private static MItem SimplifyForOperatorPlus(MItem item) {
			//"left-to-right" operator
			SortOperand(ref item);
			MItem result = null;

			for (int i = 0; i < item.Items.Count; i++) {
				item.Items[i] = Simplify(item.Items[i]);
			}

			// Example with children x, 2, x: if term x plus the third child x gives a node whose
			// Text is not "+", the two merged. That merged node becomes the term and the third
			// child is removed, so j stays where it is. The child 2 does not merge, so j moves
			// past it.
			for (int i = 0; i < item.Items.Count; i++) {
				MItem term = MItem.Create(item.Items[i]);
				int j = i + 1;
				while (j < item.Items.Count) {
					MItem sum = term + item.Items[j];
					if (sum.Text != "+") {
						term = sum;
						item.Items.RemoveAt(j);
					}
					else {
						j++;
					}
				}
				// A cast to object forces a reference comparison with null, so MItem's own ==
				// operator is not used.
				if ((object)result == null) {
					result = term;
				}
				else {
					result = result + term;
				}
			}
			return result;
		}//SimplifyForOperatorPlus

		/// <summary>
		/// Simplifies a product by multiplying the simplified children left to right, so the *
		/// operator can combine factors as it goes. Item[0] is read directly, so a product with no
		/// children would throw.
		/// </summary>
		private static MItem SimplifyForOperatorMultiplication(MItem item) {
			//"left-to-right" operator
			SortOperand(ref item);
			MItem result = Simplify(item[0]);
			for (int i = 1, maxI = item.Items.Count; i < maxI; i++) {
				result = result * Simplify(item[i]);
			}
			// When factors remain that could not be merged, the result is sorted again so that its
			// factor order follows the same ordering as its input.
			if (result.Text == "*") {
				SortOperand(ref result);
			}
			return result;
		}//SimplifyForOperatorMultiplication

		/// <summary>
		/// Raises the first simplified child to each later child in turn. For a^b^c this gives
		/// (a^b)^c.
		/// </summary>
		private static MItem SimplifyForOperatorPower(MItem item) {
			//"right-to-left" operator
			MItem result = Simplify(item[0]);
			for (int i = 1, maxI = item.Items.Count; i < maxI; i++) {
				result = result ^ Simplify(item[i]);
			}
			return result;
		}//SimplifyForOperatorPower

		/// <summary>
		/// Recursively rebuilds a node in simpler form. Operators go to the helpers above or to
		/// MItem's -, / and unary minus. Known function names go to the factory helpers or to
		/// MMatrix methods. Operands are copied through the MItem constructor. Unknown operator
		/// text, or any other node type, throws.
		/// </summary>
		public static MItem Simplify(MItem item) {
			MItem result;
			if (item.Type == MItemType.Operator) {
				switch (item.Text) {
					case "+":
						result = SimplifyForOperatorPlus(item);
						break;
					case "*":
						result = SimplifyForOperatorMultiplication(item);
						break;
					case "^":
						result = SimplifyForOperatorPower(item);
						break;
					case "-":
						// A "-" node with one child is unary negation, and one with two children
						// is subtraction.
						result = item.Items.Count == 1 ? -Simplify(item[0]) : Simplify(item[0]) - Simplify(item[1]);
						break;
					case "/":
						result = Simplify(item[0]) / Simplify(item[1]);
						break;
					default:
						throw new Exception(LangSelection.Errors[Error.UnrecognizedMItemType] + ": " + item.Text);
				}
				// Combines the source node's Inverse flag with the result's own by exclusive or,
				// so two inversions cancel. The negative flag is then applied as a unary minus.
				result.Inverse = item.Inverse ? !result.Inverse : result.Inverse;
				if (item.Negative) {
					result = -result;
				}
			}
			else if (item.Type == MItemType.Function) {
				if (item.Text == LangSelection.Functions[Function.Ln]) {
					result = Expression.Ln(Expression.Simplify(item[0]));
				}
				else if (item.Text == LangSelection.Functions[Function.Lg]) {
					result = Expression.Lg(Expression.Simplify(item[0]));
				}
				else if (item.Text == LangSelection.Functions[Function.Sin]) {
					result = Expression.Sin(Expression.Simplify(item[0]));
				}
				else if (item.Text == LangSelection.Functions[Function.Cos]) {
					result = Expression.Cos(Expression.Simplify(item[0]));
				}
				else if (item.Text == LangSelection.Functions[Function.Det]) {//determinant
					// The MMatrix check looks at the argument before it is simplified. A
					// non-matrix argument leaves the function as an unevaluated node wrapping the
					// simplified argument. Rank and TrM use the same check.
					if (item[0] is MMatrix) {
						result = ((MMatrix)Expression.Simplify(item[0])).Determinant();
					}
					else {
						result = MItem.Create(new MItem[] { Expression.Simplify(item[0]) }, item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
					}
				}
				else if (item.Text == LangSelection.Functions[Function.Rank]) {
					if (item[0] is MMatrix) {
						result = ((MMatrix)Expression.Simplify(item[0])).Rank();
					}
					else {
						result = MItem.Create(new MItem[] { Expression.Simplify(item[0]) }, item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
					}
				}
				else if (item.Text == LangSelection.Functions[Function.TrM]) {
					if (item[0] is MMatrix) {
						result = ((MMatrix)Expression.Simplify(item[0])).Transpose();
					}
					else {
						result = MItem.Create(new MItem[] { Expression.Simplify(item[0]) }, item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
					}
				}
				else if (item.Text == LangSelection.Functions[Function.VMinor]) {
					if (item[0] is MMatrix) {
						// The second and third arguments are simplified and converted with
						// ToNumber before they are passed as indices. Minor and Alg use the same
						// approach.
						result = ((MMatrix)Expression.Simplify(item[0])).VMinor(Expression.Simplify(item[1]).ToNumber(), Expression.Simplify(item[2]).ToNumber());
					}
					else {
						result = MItem.Create(new MItem[] { Expression.Simplify(item[0]) }, item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
						result.Items.AddRange(Expression.Simplify(item[1]).Items);
						result.Items.AddRange(Expression.Simplify(item[2]).Items);
					}
				}
				else if (item.Text == LangSelection.Functions[Function.Minor]) {
					if (item[0] is MMatrix) {
						result = ((MMatrix)Expression.Simplify(item[0])).Minor(Expression.Simplify(item[1]).ToNumber(), Expression.Simplify(item[2]).ToNumber());
					}
					else {
						result = MItem.Create(new MItem[] { Expression.Simplify(item[0]) }, item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
						result.Items.AddRange(Expression.Simplify(item[1]).Items);
						result.Items.AddRange(Expression.Simplify(item[2]).Items);
					}
				}
				else if (item.Text == LangSelection.Functions[Function.Alg]) {
					if (item[0] is MMatrix) {
						result = ((MMatrix)Expression.Simplify(item[0])).Alg(Expression.Simplify(item[1]).ToNumber(), Expression.Simplify(item[2]).ToNumber());
					}
					else {
						result = MItem.Create(new MItem[] { Expression.Simplify(item[0]) }, item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
						result.Items.AddRange(Expression.Simplify(item[1]).Items);
						result.Items.AddRange(Expression.Simplify(item[2]).Items);
					}
				}
				else if (item.Text == LangSelection.Functions[Function.MATRIX]) {
					// The MATRIX function becomes an MMatrix with one slot per argument, and each
					// slot holds the simplified element.
					result = new MMatrix(new MItemList(item.Items.Count), false, false);
					for (int i = 0, maxI = item.Items.Count; i < maxI; i++) {
						result[i] = Expression.Simplify(item[i]);
					}
				}
				else {
					// Any other function keeps its name and gets a new children array, filled slot
					// by slot with simplified arguments.
					result = MItem.Create(new MItem[item.Items.Count], item.Text, MItemType.Function, MItemOrigin.Undefined, false, false);
					for (int i = 0, maxI = item.Items.Count; i < maxI; i++) {
						result[i] = Expression.Simplify(item[i]);
					}
				}
				// Unlike the operator branch, this overwrites the result's Inverse flag with the
				// source node's flag instead of combining the two.
				result.Inverse = item.Inverse;
				if (item.Negative) {
					result = -result;
				}
			}
			else if (item.Type == MItemType.Operand) {
				// Operands are not rewritten. A copy is made through the MItem constructor.
				result = new MItem(item);
			}
			else {
				throw new Exception(LangSelection.Errors[Error.UnrecognizedMItemType]);
			}

			return result;
		}//Simplify

		private static MItem Diff_Ln(MItem Item, string Variable) {//derivace prirozeneho logaritmu
			// Chain rule: d ln(u) = u' / u.
			return Expression.Differentiate(Item[0], Variable) / Item[0];
		}

		private static MItem Diff_Lg(MItem Item, string Variable) {//derivace dekadickeho logaritmu
			// d lg(u) = u' / (u * ln 10). The ln 10 node comes from Ln, which wraps the constant
			// because it is neither 1, a power nor a product.
			return Expression.Differentiate(Item[0], Variable) / (Item[0] * Expression.Ln(new MItem("10")));
		}

		private static MItem Diff_Log(MItem Item, string Variable) {//derivace logartimu o obecnem zakladu 
			// Item[0] is the base b and Item[1] is the argument u, so the result is u' / (u * ln
			// b).
			return Expression.Differentiate(Item[1], Variable) / (Item[1] * Expression.Ln(new MItem(Item[0])));
		}

		private static MItem Diff_Abs(MItem Item, string Variable) {//derivace absolutni hodnoty
			// d|u| = u' * |u| / u. Here |u| / u stands for the sign of u.
			return Expression.Differentiate(Item[0], Variable) * Expression.Abs(Item[0]) / Item[0];
		}

		private static MItem Diff_Sin(MItem Item, string Variable) {//derivace sinu
			// Each Diff_ helper applies the chain rule: the derivative of the argument times the
			// outer function's derivative. Some of these helpers call the factory helpers, such as
			// Cos or Sec.
			return Expression.Differentiate(Item[0], Variable) * Expression.Cos(Item[0]);
		}

		private static MItem Diff_Cos(MItem Item, string Variable) {//derivace kosinu
			return -Expression.Differentiate(Item[0], Variable) * Expression.Sin(Item[0]);
		}

		private static MItem Diff_Sqrt(MItem Item, string Variable) {//derivace odmocniny
			return Expression.Differentiate(Item[0], Variable) / ((MItem)2 * Expression.Sqrt(Item[0]));
		}

		private static MItem Diff_Nthroot(MItem Item, string Variable) {//derivace n-te odmocniny
			return Expression.Differentiate(Item[0], Variable) / (Item[1] * Expression.Nthroot(Item[0] ^ Item[1] - (MItem)1));
		}

		private static MItem Diff_Tan(MItem Item, string Variable) {//derivace tangent
			return Expression.Differentiate(Item[0], Variable) / (Expression.Cos(Item[0]) ^ (MItem)2);
		}

		private static MItem Diff_Cotan(MItem Item, string Variable) {//derivace kotangent
			return -Expression.Differentiate(Item[0], Variable) / (Expression.Sin(Item[0]) ^ (MItem)2);
		}

		private static MItem Diff_Sec(MItem Item, string Variable) {//derivace secans
			return Expression.Differentiate(Item[0], Variable) * Expression.Tan(Item[0]) * Expression.Sec(Item[0]);
		}

		private static MItem Diff_Cosec(MItem Item, string Variable) {//derivace cosecans
			return -Expression.Differentiate(Item[0], Variable) * Expression.Cot(Item[0]) * Expression.Cosec(Item[0]);
		}

		private static MItem Diff_Sinh(MItem Item, string Variable) {//derivace hyperbolicky sinus
			return Expression.Differentiate(Item[0], Variable) * Expression.Cosh(Item[0]);
		}

		private static MItem Diff_Cosh(MItem Item, string Variable) {//derivace hyperbolicky cosinus
			return Expression.Differentiate(Item[0], Variable) * Expression.Sinh(Item[0]);
		}

		private static MItem Diff_Tanh(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) * (Expression.Sech(Item[0]) ^ (MItem)2);
		}

		private static MItem Diff_Cotanh(MItem Item, string Variable) {
			return -Expression.Differentiate(Item[0], Variable) * (Expression.Cosech(Item[0]) ^ (MItem)2);
		}

		private static MItem Diff_Asin(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) / Expression.Sqrt((MItem)1 - (Item[0] ^ (MItem)2));
		}

		private static MItem Diff_Acos(MItem Item, string Variable) {
			return -Expression.Differentiate(Item[0], Variable) / Expression.Sqrt((MItem)1 - (Item[0] ^ (MItem)2));
		}

		private static MItem Diff_Atan(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) / ((MItem)1 + (Item[0] ^ (MItem)2));
		}

		private static MItem Diff_Acot(MItem Item, string Variable) {
			return -Expression.Differentiate(Item[0], Variable) / ((MItem)1 + (Item[0] ^ (MItem)2));
		}

		private static MItem Diff_Asec(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) / (Expression.Abs(Item[0]) * Expression.Sqrt((Item[0] ^ (MItem)2) - (MItem)1));
		}

		private static MItem Diff_Acsc(MItem Item, string Variable) {
			return -Expression.Differentiate(Item[0], Variable) / (Expression.Abs(Item[0]) * Expression.Sqrt((Item[0] ^ (MItem)2) - (MItem)1));
		}

		private static MItem Diff_Arsh(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) / Expression.Sqrt((Item[0] ^ (MItem)2) + (MItem)1);
		}

		private static MItem Diff_Arch(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) / Expression.Sqrt((Item[0] ^ (MItem)2) - (MItem)1);
		}

		private static MItem Diff_Arth(MItem Item, string Variable) {
			// d artanh(u) = u' / (1 - u^2). The next helper returns the same expression for the
			// inverse hyperbolic cotangent.
			return Expression.Differentiate(Item[0], Variable) / ((MItem)1 - (Item[0] ^ (MItem)2));
		}

		private static MItem Diff_Arcth(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) / ((MItem)1 - (Item[0] ^ (MItem)2));
		}

		private static MItem Diff_Exp(MItem Item, string Variable) {
			return Expression.Differentiate(Item[0], Variable) * Expression.Exp(Item[0]);
		}

		/// <summary>
		/// Returns the symbolic derivative of the tree with respect to the operand named Variable.
		/// Sums, differences, products, quotients and powers are differentiated by their rules.
		/// Functions go to the matching Diff_ helper. Operands give 1 or 0. The result is not
		/// simplified, so callers may pass it to Simplify afterwards.
		/// </summary>
		public static MItem Differentiate(MItem item, string Variable) {
			MItem result;

			// An inverse node 1/u uses (1/u)' = -u' / u^2. An inverse constant operand is skipped
			// here and falls through to the operand branch, which gives 0. This branch returns at
			// once, before the negative flag check at the end.
			if (item.Inverse && (item.Type != MItemType.Operand || item.Text == Variable)) {
				MItem denominator = item.GetItemWithOptions(false, true);
				return -Expression.Differentiate(denominator, Variable) / (denominator ^ (MItem)2);
			}
			else if (item.Type == MItemType.Operator) {
				if (item.Text == "+") {
					result = Expression.Differentiate(item[0], Variable);
					for (int i = 1, maxI = item.Items.Count; i < maxI; i++) {
						result = result + Expression.Differentiate(item[i], Variable);
					}
				}
				else if (item.Text == "*") {
					// Generalised product rule: for each i, multiply all factors with only the
					// i-th one differentiated, then add the results. For u*v*w this gives u'vw +
					// uv'w + uvw'.
					result = (MItem)0;
					for (int i = 0, count = item.Items.Count; i < count; i++) {
						MItem term = (MItem)1;
						for (int j = 0; j < count; j++) {
							term = term * (i == j ? Expression.Differentiate(item[j], Variable) : item[j]);
						}
						result = result + term;
					}
				}
				else if (item.Text == "-" && item.Items.Count == 1) {
					result = -Expression.Differentiate(item[0], Variable);
				}
				else if (item.Text == "-" && item.Items.Count == 2) {
					result = Expression.Differentiate(item[0], Variable) - Expression.Differentiate(item[1], Variable);
				}
				else if (item.Text == "/" && item.Items.Count == 2) {
					// Quotient rule: (u'v - uv') / v^2.
					result = (Expression.Differentiate(item[0], Variable) * item[1] - item[0] * Expression.Differentiate(item[1], Variable)) / (item[1] ^ (MItem)2);
				}
				else if (item.Text == "^" && item.Items.Count == 2) {
					// d(u^v) = u^v * (v' ln u + u' v / u). This covers a constant exponent (v' =
					// 0) and a constant base (u' = 0) alike.
					result = (item[0] ^ item[1]) * (Expression.Differentiate(item[1], Variable) * Expression.Ln(item[0]) + Expression.Differentiate(item[0], Variable) * item[1] / item[0]);
				}
				else {
					throw new Exception(LangSelection.Errors[Error.UnrecognizedMItemType]);
				}
			}
			else if (item.Type == MItemType.Function) {
				if (item.Text == LangSelection.Functions[Function.Ln]) {
					result = Expression.Diff_Ln(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Lg]) {
					result = Expression.Diff_Lg(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Log]) {
					result = Expression.Diff_Log(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Abs]) {
					result = Expression.Diff_Abs(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Sin]) {
					result = Expression.Diff_Sin(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Cos]) {
					result = Expression.Diff_Cos(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Sqrt]) {
					result = Expression.Diff_Sqrt(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Nthroot]) {
					result = Expression.Diff_Nthroot(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Tan]) {
					result = Expression.Diff_Tan(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Cot]) {
					result = Expression.Diff_Cotan(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Sec]) {
					result = Expression.Diff_Sec(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Cosec]) {
					result = Expression.Diff_Cosec(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Sinh]) {
					result = Expression.Diff_Sinh(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Cosh]) {
					result = Expression.Diff_Cosh(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Tanh]) {
					result = Expression.Diff_Tanh(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Cotanh]) {
					result = Expression.Diff_Cotanh(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Asin]) {
					result = Expression.Diff_Asin(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Acos]) {
					result = Expression.Diff_Acos(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Atan]) {
					result = Expression.Diff_Atan(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Acot]) {
					result = Expression.Diff_Acot(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Asec]) {
					result = Expression.Diff_Asec(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Acsc]) {
					result = Expression.Diff_Acsc(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Arsh]) {
					result = Expression.Diff_Arsh(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Arch]) {
					result = Expression.Diff_Arch(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Arth]) {
					result = Expression.Diff_Arth(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Arcth]) {
					result = Expression.Diff_Arcth(item, Variable);
				}
				else if (item.Text == LangSelection.Functions[Function.Exp]) {
					result = Expression.Diff_Exp(item, Variable);
				}
				else {
					throw new Exception(LangSelection.Errors[Error.UnrecognizedMItemType]);
				}
			}
			else if (item.Type == MItemType.Operand) {
				// An operand counts as the variable only when its Text equals Variable exactly.
				// Every other operand is treated as a constant.
				result = item.Text == Variable ? (MItem)1 : (MItem)0;
			}
			else {
				throw new Exception(LangSelection.Errors[Error.UnrecognizedMItemType]);
			}

			// The node's negative flag is applied to the derivative, since (-f)' = -(f').
			if (item.Negative) {
				result = -result;
			}

			return result;
		}//Differentiate

		/// <summary>
		/// Pops one entry from the operator stack and builds its node from the result stack. If a
		/// bracket closes a function call, the function's Items are first padded to the argument
		/// count kept on argumentCounts, so the function pops one result per argument.
		/// </summary>
		private void PushFromStack() {
			MItem item = (MItem)stack.Pop();
			MItem top = stack.Count > 0 ? (MItem)stack.Peek() : null;
			// Example: in f(a, b, c), argumentCounts holds 3 when the closing bracket is popped.
			// The function node was pushed with one slot, so two more are added and it later pops
			// three results.
			if (item.Type == MItemType.Bracket && stack.Count > 0 && top.Type == MItemType.Function)
				top.Items.AddRange(new MItemList((int)argumentCounts.Pop() - top.Items.Count));
			if (item.Type == MItemType.Function || item.Type == MItemType.Operator) {
				// Children are popped in reverse so that items[0] is the leftmost operand. An
				// unary operator or a one-argument function has a single slot, so it pops one
				// node. A bracket pops nothing.
				MItem[] items = new MItem[item.Items.Count];
				for (int i = items.Length - 1; i >= 0; i--) {
					items[i] = (MItem)result.Pop();
				}
				result.Push(MItem.Create(items, item.Text, item.Type, item.Origin, false, false));
			}
			// Top was peeked after the pop, so it is the new top of the stack, and prior becomes
			// its priority, or 0 when the stack is empty.
			prior = stack.Count > 0 ? Priority(top.Text) : 0;
		}

		/// <summary>
		/// Binding strength of a token. Brackets and the argument separator get 0. Operators range
		/// from 1 up to 11, with "^" at 10 above "/" at 9 and "*" at 8. Anything not listed, such
		/// as an operand or a function name, gets 12, which the parser uses to tell operands apart
		/// from operators.
		/// </summary>
		public static int Priority(string value) {
			if (value == LangSelection.fun.ToString()) {
				return 0;
			}
			switch (value) {
				case "(":
				case "{":
				case ")":
				case "}":
					return 0;
				case "=":
				case "—":
					return 1;
				case "≡":
				case "≠":
				case "←":
				case ":":
					return 5;
				case "|":
				case "¤":
				case "&":
				case "<":
				case ">":
				case "≤":
				case "≥":
					return 6;
				case "%":
				case "±":
				case "$":
				case "+":
				case "-":
					return 7;
				case "*":
				case "†":
					return 8;
				case "/":
					return 9;
				case "^":
					return 10;
				case "~":
				case "!":
					return 11;
				default:
					return 12;
			}
		}//Priority

		/// <summary>
		/// Characters for which this is true join into multi-character tokens such as names and
		/// numbers. Every other character is a token of its own.
		/// </summary>
		private bool IsParam(ref char value) {
			return (char.IsLetterOrDigit(value) || value == LangSelection.sep);
		}

		private MItem ConvertToMItems(ref string value) {
			// An empty input is replaced by "#" so that value[0] below has a character to read.
			if (value == "")
				value = "#";
			prior = 0 ;
			// The stacks are made anew on each call, so one parse leaves nothing behind for the
			// next.
			stack = new Stack();
			argumentCounts = new Stack();
			result = new Stack();
			string curr = " ", prev = " ";
			char next = value[0];
			bool unary = false;
			bool isParam_p = false;
			bool isParam_n, isParam_c = false;
			isParam_n = IsParam(ref next);
			int prevpr = 0, pr = 0, startInd = 0, j = 0;
			// isParam_p takes the previous character's isParam_c at the end of each pass, so the
			// next pass can tell where a run of letters, digits or separators starts.
			for (int maxJ = value.Length; j < maxJ; j++, isParam_p = isParam_c) {
				// Looks ahead one character. A run of parameter characters is only closed once the
				// next character is not one, and then curr becomes value.Substring(startInd, ...).
				// Example: "sin(x)" gives the tokens "sin", "(", "x", ")".
				isParam_c = isParam_n;
				if (!isParam_c)
					curr = next.ToString();
				next = (j >= maxJ - 1) ? ' ' : value[j + 1];
				isParam_n = IsParam(ref next);
				if (isParam_c) {
					if (isParam_c != isParam_p) {
						startInd = j;
					}
					if (isParam_n)
						continue;
					curr = value.Substring(startInd, j - startInd + 1);
				}

				// Brackets and the argument separator have priority 0 and are handled here instead
				// of as operators.
				if ((pr = Expression.Priority(curr)) == 0) {
					if (curr == "(" || curr == "{") {
						stack.Push(new MItem(new MItemList(1), curr, MItemType.Bracket, MItemOrigin.BuiltIn, false, false));
						prior = Expression.Priority(curr);
					}
					else if (curr == ")" || curr == "}") {
						// A closing bracket flushes the operators above priority 1. The extra
						// PushFromStack then removes the bracket itself and, if a function waits
						// beneath it, fixes that function's argument count.
						while (prior > 1) {
							PushFromStack();
						}
						PushFromStack();
					}
					else if (curr == LangSelection.fun.ToString()){
						// The separator raises the argument count of the innermost open call, then
						// finishes the previous argument's operators down to its bracket.
						argumentCounts.Push((int)argumentCounts.Pop() + 1);
						while (prior > 1) {
							PushFromStack();
						}
					}
				}
				else if (pr < 12) {
					// An operator is unary at the start of the input, right after an opening
					// bracket or separator, or right after another operator other than "!". After
					// an operand or a closing bracket it is binary, so in "2*-3" the "-" is unary.
					if (j != 0 && (prevpr != 0 || prev == "}" || prev == ")")) {
						if(prevpr > 0 && prevpr < 12) {
							unary = prev != "!";
						}
						else unary = false;
					}
					else unary = true;

					// Only binary operators pop equal or higher priorities before they are pushed.
					// Popping on equal priority makes "a-b-c" parse as (a-b)-c.
					if (!unary) {
						while (prior >= pr) {
							PushFromStack();
						}
					}
					// A binary operator gets two operand slots. An unary one, or "!", gets one.
					stack.Push(new MItem(new MItemList(!unary && curr != "!" ? 2 : 1), curr, MItemType.Operator, MItemOrigin.BuiltIn, false, false));
					prior = Expression.Priority(curr);
				}//IF IS OPERATOR
				else if ((next == '(' || next == '{')) {
					// The bracket after a function name is rewritten to "{", so on the next pass
					// that character is read as "{" whatever bracket the input used.
					next = '{';
					// Starts the argument count for this call at 1. The separator handling above
					// raises it.
					argumentCounts.Push(1);
					while (prior >= pr) {
						PushFromStack();
					}
					stack.Push(new MItem(new MItemList(1), curr, MItemType.Function, MItemOrigin.Undefined, false, false));
					prior = Expression.Priority(curr) ;
				}
				else {
					// Priority 12 with no opening bracket after it makes the token an operand
					// leaf.
					result.Push(new MItem(curr));
				}//ELSE IS OPERAND
				prevpr = pr;
				prev = curr;
			}//FOR j
			// At the end of input, the remaining operators are popped so that the result stack is
			// left with the finished tree.
			while (stack.Count > 0) {
				PushFromStack();
			}
			return (MItem)result.Pop();
		}

		/// <summary>
		/// Entry point. A new Expression per call keeps the parser's stacks separate from any other
		/// parse.
		/// </summary>
		public static MItem Parse(string value) {
			Expression expression = new Expression();
			return expression.ConvertToMItems(ref value);
		}
	}
}
