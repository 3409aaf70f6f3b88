/*
 * Builds and simplifies a symbolic expression tree in which each node is an operand (a numeric
 * literal or a user symbol), an operator or function with child items, or a bracket group, and
 * carries separate flags for a leading minus and for being a reciprocal. The arithmetic operators
 * rewrite rather than evaluate: subtraction becomes addition of a negation, division becomes
 * multiplication by a flipped reciprocal flag, and most results pass through MMath helpers.
 * Whenever either side is an MMatrix, the work is handed to that type's operators. The Create
 * factories keep matrices as matrices when nodes are copied. Equality is structural, with
 * MathEqual also accepting reordered sums and products, and ToString renders the tree with "()" or
 * "{}" brackets chosen by Recomend.
 */
using System;
using ioman;

namespace SyLib {
	public class MItem {
		/// <summary>
		/// Child nodes: the operands of an operator, the arguments of a function, or the single
		/// inner item of a bracket.
		/// </summary>
		protected MItemList items;
		/// <summary>
		/// Sign of the whole node, kept apart from text, so "-3" is stored as text "3" with this
		/// flag set.
		/// </summary>
		protected bool negative;
		/// <summary>
		/// Marks the node as a reciprocal; operator * reads a set flag as a factor that belongs in
		/// the denominator.
		/// </summary>
		protected bool inverse;
		protected MItemBrackets brackets;
		protected MItemType type;
		protected MItemOrigin origin;
		/// <summary>
		/// Operator symbol, function name or operand literal; the public property is read-only, but
		/// operator * rewrites it directly on its own copies.
		/// </summary>
		protected string text;

		public MItemList Items { get { return items; } set { items = value; } }
		public MItem this[int Index] { get { return items[Index]; } set { items[Index] = value; } }
		public bool Negative { get { return negative; } set { negative = value; } }
		public bool Inverse { get { return inverse; } set { inverse = value; } }
		public MItemBrackets Brackets { get { return brackets; } set { brackets = value; } }
		public MItemType Type { get { return type; } set { type = value; } }
		public MItemOrigin Origin { get { return origin; } set { origin = value; } }
		public string Text { get { return text; } }

		#region Конструкторы

		public MItem() {
			items = new MItemList();
			type = MItemType.Undefined;
			negative = false;
			inverse = false;
			origin = MItemOrigin.Undefined;
			text = "";
		}

		/// <summary>
		/// Builds a new list from the source's children, so adding to the copy's list leaves the
		/// source's list alone, though the child nodes are passed along as they are; brackets is
		/// not copied.
		/// </summary>
		public MItem(MItem value) {
			items = new MItemList(value.Items.ToArray());
			type = value.Type;
			negative = value.Negative;
			inverse = value.Inverse;
			origin = value.Origin;
			text = value.Text;
		}

		public MItem(MItemList items, string Text, MItemType Type, MItemOrigin Origin, bool Negative, bool Inverse) {
			this.items = new MItemList(items.ToArray());
			type = Type;
			negative = Negative;
			inverse = Inverse;
			origin = Origin;
			text = Text;
		}

		/// <summary>
		/// Parses a literal; an empty string, or a lone "-", throws at the first-character check.
		/// </summary>
		public MItem(string Text) {
			items = new MItemList();
			type = MItemType.Operand;
			// A leading minus moves into the negative flag, so only the magnitude is examined
			// below.
			if(Text[0] == '-') {
				negative = true;
				Text = Text.Remove(0, 1);
			}
			else
				negative = false;
			inverse = false;
			// A leading digit makes the item a built-in number; anything else is treated as a user
			// symbol.
			if(char.IsDigit(Text[0]))
				origin = MItemOrigin.BuiltIn;
			else
				origin = MItemOrigin.UserDefined;
			// A number containing the language's decimal separator is turned into an exact
			// fraction instead of being kept as decimal text.
			if(origin == MItemOrigin.BuiltIn && Text.IndexOf(ioman.LangSelection.sep) > -1) {
				// Formats with 99 fractional digits and trims trailing zeros, leaving only the
				// significant decimals that set the denominator's power of ten.
				string temp = Convert.ToDecimal(Text).ToString("f99").TrimEnd('0');
				string[] parts =  temp.Split(LangSelection.sep);
			 
				// Example with "." as separator: "0.25" yields parts "0" and "25", num 25
				// (separator removed) and den 10^2 = 100, which go through FractionReduction
				// before becoming the two children of a "/" node; "2.0" trims to "2." and becomes
				// 2 over 10^0 = 1.
				if(parts.Length == 2) {
					type = MItemType.Operator;
					origin = MItemOrigin.BuiltIn;
					text = "/";
					double num = Convert.ToDouble(temp.Replace(LangSelection.sep.ToString(), ""));
					double den = Math.Pow(10, parts[1].Length);
					MMath.FractionReduction(ref num, ref den);
					items.AddRange(new MItem[] { new MItem(num.ToString()), new MItem(den.ToString()) }); 
				} else
					text = temp;
			} else
				text = Text;
		}

		#endregion

		#region Операторы предопределенные

		/// <summary>
		/// Routes through the string constructor, so -3 becomes text "3" with Negative set.
		/// </summary>
		public static implicit operator MItem(int value) {
			return new MItem(value.ToString());
		}

		#endregion

		#region Арифметические операторы

		/// <summary>
		/// Uses Create so that negating a matrix still yields an MMatrix.
		/// </summary>
		public static MItem operator -(MItem c1) {
			return Create(c1.Items, c1.Text, c1.Type, c1.Origin, !c1.Negative, c1.Inverse);
		}

		public static MItem operator -(MItem c1, MItem c2) {
			return c1 + (-c2);
		}

		/// <summary>
		/// The checks run in a fixed order: cancellation (c1 MathEqual to -c2 gives 0), the zero
		/// identities, plain integer sums, matrix hand-off, fraction cross-multiplication, and
		/// finally merging of sums.
		/// </summary>
		public static MItem operator +(MItem c1, MItem c2) {
			if(c1.MathEqual(-c2))
				return (MItem)0;
			if(c1 == (MItem)0)
				return new MItem(c2);
			if(c2 == (MItem)0)
				return new MItem(c1);
			// Reciprocal numbers are left out here because ToNumber would drop their inverse flag.
			if(c1.IsNumber() && c2.IsNumber() && !c1.Inverse && !c2.Inverse)
				return (MItem)(c1.ToNumber() + c2.ToNumber());
			if(c1 is MMatrix && c2 is MMatrix)
				return (MMatrix)c1 + (MMatrix)c2;
			if(c1 is MMatrix)
				return (MMatrix)c1 + c2;
			if(c2 is MMatrix)
				return c1 + (MMatrix)c2;
			// Either side being a product or a reciprocal may hide a denominator, so both are
			// cross-multiplied over a common one: a/b + c/d becomes (a*d + c*b)/(b*d).
			if((c1.Text == "*" || c2.Text == "*") || (c1.Inverse || c2.Inverse)) {
				MItemList denominators1 = c1.GetDenumeratorList();
				MItemList denominators2 = c2.GetDenumeratorList();
				if(denominators1.Count != 0 || denominators2.Count != 0) {
					MItemList numerators1 = c1.GetNumeratorList();
					MItemList numerators2 = c2.GetNumeratorList();
					MItem sum1 = 1;
					MItem sum2 = 1;
					MItem denominator = 1;
					for(int i = 0; i < numerators1.Count; i++)
						sum1 *= numerators1[i];
					for(int i = 0; i < denominators2.Count; i++) {
						sum1 *= denominators2[i];
						denominator *= denominators2[i];
					}
					for(int i = 0; i < numerators2.Count; i++)
						sum2 *= numerators2[i];
					for(int i = 0; i < denominators1.Count; i++) {
						sum2 *= denominators1[i];
						denominator *= denominators1[i];
					}
					// Numerator lists do not carry the outer sign of their item, so each partial
					// sum gets its operand's sign back here before the recursive addition.
					sum1.Negative = c1.Negative ? !sum1.Negative : sum1.Negative;
					sum2.Negative = c2.Negative ? !sum2.Negative : sum2.Negative;
					return (sum1 + sum2) / denominator;
				}
			}
			MItem res = new MItem();
			// Two sums with the same sign are concatenated under c1's sign; with differing signs
			// each child is copied and flipped by its parent's sign into a new unsigned sum.
			if(c1.Text == "+" && c2.Text == "+")
				if(c1.Negative == c2.Negative) {
					res = new MItem(c1);
					res.Items.AddRange(c2.Items);
				} else {
					int insert = 0;
					MItem[] values = new MItem[c1.Items.Count + c2.Items.Count];
					for(int i = 0; i < c1.Items.Count; i++) {
						values[insert] = new MItem(c1[i]);
						if(c1.Negative)
							values[insert].Negative = !values[insert].Negative;
						insert++;
					}
					for(int i = 0; i < c2.Items.Count; i++) {
						values[insert] = new MItem(c2[i]);
						if(c2.Negative)
							values[insert].Negative = !values[insert].Negative;
						insert++;
					}
					res = Create(values, "+", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
				} else if(c1.Text == "+") {
					// A single term joining a sum is appended without its own sign and marked
					// negative when the two signs differ.
					MItem temp = c2.GetItemWithOptions(true, false);
					res = new MItem(c1);
					if(c1.Negative == c2.Negative)
						res.Items.Add(temp);
					else {
						temp.Negative = true;
						res.Items.Add(temp);
					}
				} else if(c2.Text == "+") {
					MItem temp = c1.GetItemWithOptions(true, false);
					res = new MItem(c2);
					if(c1.Negative == c2.Negative)
						res.Items.Add(temp);
					else {
						temp.Negative = true;
						res.Items.Add(temp);
					}
				} else
					res = MMath.Factor(c1, c2);
			return MMath.Factorization(res);
		}

		/// <summary>
		/// A reciprocal right operand with a matrix on either side turns into matrix division;
		/// every other matrix case uses matrix multiplication.
		/// </summary>
		public static MItem operator *(MItem c1, MItem c2) {
			if(!c1.Inverse && c2.Inverse) {
				if(c1 is MMatrix && c2 is MMatrix)
					return (MMatrix)c1 / (MMatrix)c2;
				if(c1 is MMatrix)
					return (MMatrix)c1 / c2;
				if(c2 is MMatrix)
					return c1 / (MMatrix)c2;
			} else {
				if(c1 is MMatrix && c2 is MMatrix)
					return (MMatrix)c1 * (MMatrix)c2;
				if(c1 is MMatrix)
					return (MMatrix)c1 * c2;
				if(c2 is MMatrix)
					return c1 * (MMatrix)c2;
			}
			// The result's sign is the exclusive-or of the operands' signs; nc1 and nc2 are
			// unsigned copies that keep their inverse flags.
			bool neg = !(c1.Negative == c2.Negative);
			MItem nc1 = c1.GetItemWithOptions(true, false);
			MItem nc2 = c2.GetItemWithOptions(true, false);
			// The 0 and 1 shortcuts apply only when neither factor is a reciprocal, so 1 * (1/x)
			// is not collapsed here.
			if(!nc1.Inverse && !nc2.Inverse) {
				if(nc1 == (MItem)0 || nc2 == (MItem)0)
					return 0;
				if(nc1 == (MItem)1) {
					nc2.Negative = neg;
					return nc2;
				}
				if(nc2 == (MItem)1) {
					nc1.Negative = neg;
					return nc1;
				}
			}
			MItem value;
			// Only the right side is a reciprocal: its factors are spread into one product, each
			// with its inverse flag flipped, so a * 1/(b*c) becomes a, 1/b, 1/c.
			if(!nc1.Inverse && nc2.Inverse) {
				MItemList values;
				if(nc1.Text == "*" && nc2.Text == "*") {
					values = new MItemList(nc1.Items.Count + nc2.Items.Count);
					int count1 = 0;
					for(int i = 0; i < nc1.Items.Count;i++, count1++)
						values[count1] = nc1[count1];
					for(int i = 0; i < nc2.Items.Count; i++, count1++) {
						values[count1] = Create(nc2[i]);
						values[count1].Inverse = nc2.Inverse ? !values[count1].Inverse : values[count1].Inverse;
					}
				} else if(nc1.Text == "*") {
					values = new MItemList(nc1.Items.Count + 1);
					for(int i = 0; i < nc1.Items.Count; i++)
						values[i] = nc1[i];
					values[values.Count - 1] = nc2;
				} else if(nc2.Text == "*") {
					values = new MItemList(nc2.Items.Count + 1);
					values[0] = nc1;
					for(int i = 1; i < values.Count; i++) {
						values[i] = Create(nc2[i - 1]);
						values[i].Inverse = nc2.Inverse ? !values[i].Inverse : values[i].Inverse;
					}
				} else {
					// Two plain numbers, as in 6 * (1/4), have num 6 and den 4 passed through
					// FractionReduction and written back into the copies' text, while nc2 keeps
					// its inverse flag.
					if(nc1.IsNumber() && nc2.IsNumber()) {
						double num = nc1.ToNumber();
						double den = nc2.ToNumber();
						MMath.FractionReduction(ref num, ref den);
						nc1.text = num.ToString();
						nc2.text = den.ToString();
					}
					values = new MItemList(2);
					values[0] = nc1;
					values[1] = nc2;
				}
				value = Create(values, "*", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
			} else if(!nc1.Inverse && !nc2.Inverse) {
				// Uses the signed originals, so the integer product already has the right sign and
				// returns before neg is applied.
				if(nc1.IsNumber() && nc2.IsNumber())
					return (MItem)(c1.ToNumber() * c2.ToNumber());
				if(nc1.Text == "*" && nc2.Text == "*") {
					value = new MItem(nc1);
					value.Items.AddRange(nc2.Items);
				} else if(nc1.Text == "*") {
					value = new MItem(nc1);
					value.Items.Add(nc2);
				} else if(nc2.Text == "*") {
					value = new MItem(nc2);
					value.Items.Add(nc1);
				} else {
					value = Create(new MItem[] { nc1, nc2 }, "*", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
				}
			} else {
				// A reciprocal on the left, or on both sides, is kept as a plain two-factor
				// product without flattening.
				value = Create(new MItem[] { nc1, nc2 }, "*", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
			}
			value.Negative = neg;
			return MMath.PowerSimp(value);
		}

		public static MItem operator /(MItem c1, MItem c2) {
			// A divisor of 1 is detected ignoring its inverse flag but keeping its sign, so
			// dividing by -1 falls through to multiplication.
			if(c2.GetItemWithOptions(false, true) == (MItem)1)
				return Create(c1);
			if(c1.Text == "0")
				return (MItem)0;
			if(c1.MathEqual(c2))
				return (MItem)1;
			// Dividing multiplies by the divisor with its inverse flag toggled, so dividing by 1/x
			// multiplies by x.
			return c1 * Create(c2.Items, c2.Text, c2.Type, c2.Origin, c2.Negative, !c2.Inverse);
		}

		public static MItem operator ^(MItem c1, MItem c2) {
			// The zero-exponent check comes before the zero-base check, so 0^0 yields 1.
			if(c2 == (MItem)0)
				return (MItem)1;
			if(c1 == (MItem)0)
				return (MItem)0;
			if(c2 == (MItem)1)
				return c1;
			// A negative exponent is handled as 1 over the power with the exponent's sign removed.
			if(c2.Negative)
				return (MItem)1 / (c1 ^ c2.GetItemWithOptions(true, false));
			// Numeric powers are computed with Math.Pow on the signed integers; (-2)^3 gives "-8",
			// which the string constructor stores as text "8" with Negative set, and the base's
			// inverse flag carries over so (1/2)^3 renders as 1/8.
			if(c1.IsNumber() && c2.IsNumber() && !c2.Inverse) {
				MItem power = new MItem(Math.Pow(c1.ToNumber(), c2.ToNumber()).ToString());
				power.Inverse = c1.Inverse;
				return power;
			}
			if(c1 is MMatrix && !(c2 is MMatrix))
				return (MMatrix)c1 ^ c2;
			// A non-negative power raised again multiplies the exponents: (a^b)^c becomes a^(b*c).
			if(c1.text == "^" && !c1.Negative)
				return c1[0] ^ (c1[1] * c2);
			// Each factor of a product is raised separately, with a negative product's sign first
			// pushed into its first factor.
			if(c1.text == "*") {
				MItem result = new MItem(c1);
				if(c1.Negative) {
					result.Negative = false;
					result[0] = -c1[0];
				}
				for(int i = 0; i < c1.Items.Count; i++) {
					result[i] = result[i] ^ c2;
				}
				return result;
			} else {
				MItem result = Create(new MItem[] { null, c2 }, "^", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
				// A negative base with a numeric exponent is raised unsigned, and the result is
				// negative only for an odd exponent: (-x)^3 becomes -(x^3), (-x)^2 becomes x^2.
				if(c1.Negative && c2.IsNumber()) {
					result[0] = c1.GetItemWithOptions(true, false);
					if((c2.ToNumber() % 2) != 0)
						result.Negative = true;
				} else
					result[0] = c1;
				return result;
			}
		}

		#endregion

		#region Логические операторы

		/// <summary>
		/// Structural equality in child order; a null operand throws on its first member access,
		/// and brackets is not compared.
		/// </summary>
		public static bool operator ==(MItem c1, MItem c2) {
			// Two "0" literals are equal whatever their flags, so a negated zero still equals
			// zero.
			if(c1.Text == "0" && c2.Text == "0")
				return true;
			if(c1.Items.Count != c2.Items.Count || c1.Negative != c2.Negative || c1.Inverse != c2.Inverse || c1.Origin != c2.Origin || c1.Text != c2.Text || c1.Type != c2.Type)
				return false;
			for(int i = 0, _l = c1.Items.Count; i < _l; i++)
				if(c1[i] != c2[i])
					return false;
			return true;
		}

		public static bool operator !=(MItem c1, MItem c2) {
			return !(c1 == c2);
		}

		/// <summary>
		/// Проверка на равенство. Учитывается порядок операндов в соотвествующих операциях.
		/// Например, a*b*(c+d) не равно (a+d)*c*b
		/// </summary>
		/// <param name="value">Значение для сравнения с данным</param>
		public bool FactorEqual(MItem value) {
			// Differs from == only by not comparing Inverse at this level; children are still
			// compared with !=, which does compare it.
			if(Text == "0" && value.Text == "0")
				return true;
			if(Items.Count != value.Items.Count || Negative != value.Negative || Origin != value.Origin || Text != value.Text || Type != value.Type)
				return false;
			for(int i = 0, _l = Items.Count; i < _l; i++)
				if(this[i] != value[i])
					return false;
			return true;
		}

		/// <summary>
		/// Проверка на математическое равенство. Учитывается ассоциативность операндов в операциях сложения или умножения
		/// Например, a*b*(c+d) не равно (a+d)*c*b
		/// Например, a*b*(c+d) равно (c+d)*b*a
		/// </summary>
		/// <param name="value">Значение для сравнения с данным</param>
		public bool MathEqual(MItem value) {
			// Only the texts are compared at the top before deciding; type and origin are not
			// checked for sums and products.
			if(text != value.Text)
				return false;
			if(Text == "+" || Text == "*") {
				if(negative != value.Negative || inverse != value.Inverse || Items.Count != value.Items.Count)
					return false;
				// Pairs children as a multiset: each match marks both positions with -1 so no
				// child is used twice, and any unmarked position fails; a*b*c matches c*a*b.
				// Children are compared with ==, so reordering counts only at this level.
				int[] checkArr1 = new int[Items.Count];
				int[] checkArr2 = new int[Items.Count];
				for(int i = 0, _i = Items.Count; i < _i; i++)
					for(int j = 0; j < _i; j++)
						if(checkArr1[i] != -1 && checkArr2[j] != -1 && this[i] == value[j]) {
							checkArr1[i] = -1;
							checkArr2[j] = -1;
						}
				for(int i = 0, _i = Items.Count; i < _i; i++)
					if(checkArr1[i] != -1 || checkArr2[i] != -1)
						return false;
				return true;
			} else
				return this == value;
		}

		#endregion

		#region Функции перекрывающие стандартные

		public override bool Equals(object obj) {
			// Casting a non-MItem throws, and passing null throws inside operator ==.
			return this == (MItem)obj;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		#endregion

		#region Статичские функции для создания объекта

		public static MItem Create(MItem Item) {
			// An item whose text is the language's matrix function name is rebuilt as an MMatrix,
			// so copies of matrices keep their matrix operators.
			if(Item.Text == LangSelection.Functions[Function.Matrix])
				return new MMatrix(Item.Items, Item.Negative, Item.Inverse);
			return new MItem(Item);
		}

		public static MItem Create(MItem[] Items, string Text, MItemType Type, MItemOrigin Origin, bool Negative, bool Inverse) {
			if(Text == LangSelection.Functions[Function.Matrix])
				return new MMatrix(new MItemList(Items), Negative, Inverse);
			return new MItem(new MItemList(Items), Text, Type, Origin, Negative, Inverse);
		}

		public static MItem Create(MItemList Items, string Text, MItemType Type, MItemOrigin Origin, bool Negative, bool Inverse) {
			if(Text == LangSelection.Functions[Function.Matrix])
				return new MMatrix(Items, Negative, Inverse);
			return new MItem(Items, Text, Type, Origin, Negative, Inverse);
		}

		#endregion

		#region Функции

		/// <summary>
		/// For a product, returns the non-reciprocal children as they are; any other item returns
		/// itself unsigned, or nothing when it is a reciprocal. For a*(1/b)*c this gives [a, c].
		/// </summary>
		public MItemList GetNumeratorList() {
			MItemList items = new MItemList();
			if(text == "*") {
				for(int i = 0; i < this.items.Count; i++)
					if(!this.items[i].Inverse)
						items.Add(this.items[i]);
			} else {
				if(!Inverse)
					items.Add(GetItemWithOptions(true, false));
			}
			return items;
		}

		/// <summary>
		/// Mirror of GetNumeratorList that returns reciprocal factors with the inverse flag
		/// cleared, so a*(1/b)*c gives [b] and 1/x gives [x].
		/// </summary>
		public MItemList GetDenumeratorList() {
			MItemList items = new MItemList();
			if(text == "*") {
				for(int i = 0; i < this.items.Count; i++)
					if(this.items[i].Inverse)
						items.Add(this.items[i].GetItemWithOptions(false, true));
			} else {
				if(Inverse)
					items.Add(GetItemWithOptions(true, true));
			}
			return items;
		}

		/// <summary>
		/// Passing true clears the sign or the inverse flag on the copy; passing false keeps the
		/// current value.
		/// </summary>
		public MItem GetItemWithOptions(bool unSigned, bool unInversed) {
			return Create(items, text, type, origin, !unSigned && negative, !unInversed && inverse);
		}

		public bool IsNumber() {
			// Numeric fractions built by the string constructor are "/" operators, so they are not
			// numbers here.
			return type == MItemType.Operand && origin == MItemOrigin.BuiltIn;
		}

		public int ToNumber() {
			if(IsNumber())
				return Convert.ToInt32((Negative ? "-" : "") + text);
			throw new Exception("Невозможно конвертировать в число");
		}

		#endregion

		#region Преоброзования в строку

		public override string ToString() {
			return ToString(MItemBrackets.None, Text, Inverse);
		}

		/// <summary>
		/// Дополняет строку знаком обратного значения если выражение обратное
		/// </summary>
		/// <param name="value">Строка</param>
		/// <param name="inverse">Обратное выражение</param>
		private string DisplayInverse(string value, bool inverse, MItemType type) {
			// An inverted operator is wrapped in braces after the "1/", so an inverted a+b renders
			// as "1/{a+b}".
			if(inverse)
				if(type == MItemType.Operator)
					return "1/" + SetBrackets(value, MItemBrackets.Invisible);
				else
					return "1/" + value;
			return value;
		}

		/// <summary>
		/// Метод для установки скобок
		/// </summary>
		/// <param name="value">Строка</param>
		/// <param name="Brackets">Тип необходимых скобок</param>
		private string SetBrackets(string value, MItemBrackets Brackets) {
		     if(Brackets == MItemBrackets.Visible)
				return "(" + value + ")";
				else if(Brackets == MItemBrackets.Invisible)
				return "{" + value + "}";
			return value;
		}

		/// <summary>
		/// Метод для определения необходимости скобок
		/// </summary>
		/// <param name="Oper">Требование к скобкам операнда</param>
		/// <param name="args">Функция или оператор</param>
		private MItemBrackets Recomend(MItem value, MItemBrackets Oper, string args) {
			// A negative value always gets the requested brackets; otherwise operands, functions
			// and operators with Priority from 8 to 10 need none, except that under "^" only the
			// Visible branch exempts those operators.
			if(Oper == MItemBrackets.None)
				return MItemBrackets.None;
			if(Oper == MItemBrackets.Invisible) {
				if(value.negative)
					return MItemBrackets.Invisible;
				return (value.type == MItemType.Operand || value.type == MItemType.Function || ((Expression.Priority(value.Text) >= 8 && Expression.Priority(value.Text) <= 10) && (args != "^"))) ? MItemBrackets.None : MItemBrackets.Invisible;
			} else if(Oper == MItemBrackets.Visible) {
				if(value.negative)
					return MItemBrackets.Visible;
				return (value.type == MItemType.Operand || value.type == MItemType.Function || (Expression.Priority(value.Text) >= 8 && Expression.Priority(value.Text) <= 10)) ? MItemBrackets.None : MItemBrackets.Visible;
			}
			return MItemBrackets.Visible;
		}

		/// <summary>
		/// Метод для конвертирования в строку
		/// </summary>
		/// <param name="Oper">Требование к скобкам операнда</param>
		/// <param name="OperTxt">Функция или оператор</param>
		private string ToString(MItemBrackets Oper, string OperTxt, bool DispInverse) {
			string result = "";
			string neg = negative ? "-" : "";
			// Oper is the bracket kind the parent asks for and OperTxt the parent's operator text;
			// Recomend decides whether that kind is really used.
			switch(type) {
				case MItemType.Operator:
					if(Text == "^" && Items.Count == 2) {
						// A base is bracketed visibly and an exponent invisibly.
						result = items[0].ToString(MItemBrackets.Visible, Text, items[0].Inverse) + Text + items[1].ToString(MItemBrackets.Invisible, Text, items[1].Inverse);
					} else if(Text == "+") {
						result = items[0].ToString(MItemBrackets.None, Text, items[0].Inverse);
						for(int i = 1, _i = Items.Count; i < _i; i++)
							if(items[i].Negative) {
								MItem temp = new MItem(items[i]);
								temp.Negative = false;
								result += "-" + temp.ToString(MItemBrackets.Visible, "-", temp.Inverse);
							} else
								result += "+" + items[i].ToString(MItemBrackets.None, Text, items[i].Inverse);
						// A negative sum is parenthesized here and the minus is prefixed at the
						// return, giving "-(a+b)".
						if(negative)
							result = SetBrackets(result, MItemBrackets.Visible);
					} else if(Text == "*") {
						// A product prints as a fraction: non-reciprocal factors over reciprocal
						// ones, with an empty numerator shown as "1"; a*(1/b)*(1/c) renders as
						// "a/{b*c}".
						string numerator = "";
						string denominator = "";
						MItemList numeratorList = GetNumeratorList();
						MItemList denominatorList = GetDenumeratorList();
						if(numeratorList.Count > 0) {
							for(int i = 0; i < numeratorList.Count; i++) {
								MItemBrackets temp;
								if(numeratorList[i].Type == MItemType.Operator)
									temp = (numeratorList.Count > 1) ? MItemBrackets.Invisible : ((denominatorList.Count > 0) ? MItemBrackets.Visible : MItemBrackets.None);
								else
									temp = MItemBrackets.None;
								numerator += numeratorList[i].ToString(temp, Text, false) + Text;
							}
							// Drops the trailing "*" left by the join loop.
							numerator = numerator.TrimEnd(Text[0]);
						} else
							numerator = "1";
						if(denominatorList.Count > 0 && numeratorList.Count > 1)
							numerator = SetBrackets(numerator, MItemBrackets.Invisible);
						if(denominatorList.Count > 0) {
							for(int i = 0; i < denominatorList.Count; i++) {
								MItemBrackets temp;
								if(denominatorList[i].Type == MItemType.Operator)
									temp = (denominatorList.Count > 1) ? MItemBrackets.Invisible : MItemBrackets.Visible;
								else
									temp = MItemBrackets.None;
								denominator += denominatorList[i].ToString(temp, Text, false) + Text;
							}
							denominator = denominator.TrimEnd(Text[0]);
						}
						if(denominatorList.Count > 1)
							denominator = SetBrackets(denominator, MItemBrackets.Invisible);
						if(denominatorList.Count == 0)
							result += numerator;
						else
							result += numerator + "/" + denominator;
						// Under "/" or "^" the requested brackets are applied as they are,
						// bypassing Recomend.
						if(OperTxt == "/" || OperTxt == "^")
							return SetBrackets(neg + DisplayInverse(result, DispInverse, MItemType.Operator), Oper);
					} else if(Items.Count == 2) {
						result = items[0].ToString(MItemBrackets.Visible, Text, items[0].Inverse);
						result += Text;
						result += items[1].ToString(MItemBrackets.Visible, Text, items[1].Inverse);
						if(negative)
							result = SetBrackets(result, MItemBrackets.Visible);
					} else {
						throw new Exception("Невозможно конвертировать в строку 2");
					}
					return SetBrackets(neg + DisplayInverse(result, DispInverse, MItemType.Operator), Recomend(this, Oper, OperTxt));
				case MItemType.Function:
					// Arguments are separated by ";"; the first one is read without a count check,
					// and DisplayInverse runs before the closing parenthesis is added, giving
					// "1/f(x)".
					result += Text + "(" + items[0].ToString(MItemBrackets.None, Text, items[0].Inverse);
					for(int i = 1, _i = Items.Count; i < _i; i++)
						result += ";" + items[i].ToString(MItemBrackets.None, Text, items[i].Inverse);
					return SetBrackets(neg + DisplayInverse(result, DispInverse, MItemType.Function) + ")", Recomend(this, Oper, OperTxt));
				case MItemType.Bracket:
					// Only the first child is printed, always inside parentheses, and the inverse
					// request is passed down to it.
					return SetBrackets(neg + items[0].ToString(MItemBrackets.None, Text, DispInverse), MItemBrackets.Visible);
				case MItemType.Operand:
					// A zero literal ignores its sign and inverse flag.
					if(text == "0")
						return SetBrackets(text, Recomend(this, Oper, OperTxt));
					else
						return SetBrackets(neg + DisplayInverse(text, DispInverse, MItemType.Operand), Recomend(this, Oper, OperTxt));
				default:
					throw new Exception("Невозможно конвертировать в строку 1");
			}
		}

		#endregion

	}
}
