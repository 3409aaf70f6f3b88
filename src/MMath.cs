/*
 * Static algebra helpers over MItem trees. Factor turns a two-term sum of equal numeric powers
 * into a product using the sum and difference of powers identities. Factorization drops cancelling
 * term pairs from a sum, normalizes its signs and pulls out factors common to every term, passing
 * the product to Expression.Simplify. PowerSimp merges children of a product that share a base by
 * adding or subtracting exponents, keeping divisors (inverse children) apart until they cancel.
 * FractionReduction divides a numeric fraction by its greatest common divisor. The methods share
 * no state and need no call order.
 */
using System;
using ioman;

namespace SyLib
{
    internal class MMath
    {
        public static MItem Factor(MItem c1, MItem c2)
        {
            // The default result is the plain sum of c1 and c2, returned unchanged whenever no
            // pattern below matches.
            var result = MItem.Create(new MItem[] { c1, c2 }, "+", MItemType.Operator, MItemOrigin.BuiltIn, false, false);
            
            // Applies only when both terms are powers with the same exponent, and that exponent is
            // a non-inverse number of at least 2.
            if (c1.Text == "^" &&
                c2.Text == "^" &&
                c1[1] == c2[1] &&
                c1[1].IsNumber() &&
                !c1[1].Inverse &&
                c1[1].ToNumber() >= 2)
            {
                MItem a, b;
                bool isDifference;

                // Exactly one negative term makes a difference a^n - b^n, with a taken from the
                // positive term; any other sign mix is treated as a sum of the two bases.
                if (!c1.Negative && c2.Negative)
                {
                    a = new MItem(c1[0]);
                    b = new MItem(c2[0]);
                    isDifference = true;
                }
                else if (c1.Negative && !c2.Negative)
                {
                    b = new MItem(c1[0]);
                    a = new MItem(c2[0]);
                    isDifference = true;
                }
                else
                {
                    a = new MItem(c1[0]);
                    b = new MItem(c2[0]);
                    isDifference = false;
                }

                int power = c1[1].ToNumber();

                // Even difference: a^(2m) - b^(2m) = (a^m - b^m)(a^m + b^m), e.g. x^4 - y^4
                // becomes (x^2 - y^2)(x^2 + y^2).
                if (power % 2 == 0 && isDifference)//(a^2+-b^2)
                {
                    int newPower = power / 2;

                    a ^= newPower;
                    b ^= newPower;

                    result = ((a - b) * (a + b));
                }
                else if (power % 3 == 0)//(a^3+-b^3)
                {
                    int newPower = power / 3;

                    a ^= newPower;
                    b ^= newPower;

                    if (isDifference)
                    {
                        result = ((a - b) * ((a ^ 2) + a * b + (b ^ 2)));
                    }
                    else
                    {
                        result = ((a + b) * ((a ^ 2) - a * b + (b ^ 2)));
                    }
                }
                else if (power % 2 != 0)
                {
                    var terms = MItem.Create(new MItemList(), "+",
                                            MItemType.Operator, MItemOrigin.BuiltIn, false, false);

                    bool negativeTerm = isDifference;

                    // Builds n terms a^(n-k)·b^(k-1) for k = 1..n; for n = 5 as a sum this gives
                    // a^4, -a^3b, a^2b^2, -ab^3, b^4.
                    for (int ai = 1; ai < power + 1; ai++)
                    {
                        terms.Items.Add((a ^ (power - ai)) * (b ^ (ai - 1)));

                        // For a sum negativeTerm starts false, so the first term is positive and signs
                        // alternate from there.
                        if (!isDifference)
                        {
                            terms[ai - 1].Negative = negativeTerm;
                            negativeTerm = !negativeTerm;
                        }
                    }

                    result = ((isDifference ? a - b : a + b) * terms);
                }
            }

            return result;
        }
        public static MItem Factorization(MItem value)
        {
            // Only sums are factored; any other item is returned as given.
            if (value.Text == "+")
            {
                // checks marks terms removed because they cancel: a term equal to the negation of
                // another unmarked term is marked together with it, so each term pairs at most
                // once.
                bool[] checks = new bool[value.Items.Count];

                int factorNegCounter = 0;

                for (int i = 0; i < value.Items.Count; i++)
                {

                    for (int j = 0; j < value.Items.Count; j++)
                    {
                        if (i != j && !checks[i] && !checks[j] && (value[i].MathEqual(-value[j])))
                        {
                            checks[i] = checks[j] = true;
                        }
                    }

                    // Counts positive minus negative terms, cancelled ones included.
                    factorNegCounter += value[i].Negative ? -1 : 1;
                }

                // When negative terms outnumber positive ones, the kept terms are flipped and the
                // sum's own sign flipped to compensate. For example, -x - y + z gives a counter of
                // -1, so the result is -(x + y - z).
                MItem itemsToMultiply = MItem.Create(new MItemList(), "+", MItemType.Operator, MItemOrigin.BuiltIn,
                    factorNegCounter >= 0 ? value.Negative : !value.Negative, value.Inverse);

                int a = 0, b = 0;
                while (a < value.Items.Count)
                {
                    if (!checks[a])
                    {
                        itemsToMultiply.Items.Add(new MItem(value[a]));
                        itemsToMultiply[b].Negative = factorNegCounter >= 0 ? itemsToMultiply[b].Negative : !itemsToMultiply[b].Negative;

                        b++;
                    }

                    a++;
                }

                // All terms cancelled yields 0; a single survivor is unwrapped, with the sum's
                // sign folded into its own.
                if (itemsToMultiply.Items.Count == 0)
                {
                    itemsToMultiply = 0;
                }
                else if (itemsToMultiply.Items.Count == 1)
                {
                    itemsToMultiply = new MItem(itemsToMultiply[0].Items, itemsToMultiply[0].Text,
                        itemsToMultiply[0].Type, itemsToMultiply[0].Origin, itemsToMultiply.Negative ? !itemsToMultiply[0].Negative : itemsToMultiply[0].Negative, itemsToMultiply[0].Inverse);
                }
                else
                {
                    // Candidate common factors start as the first term's factors: each child of a
                    // product, or the whole term otherwise.
                    MItemList factors = new MItemList();

                    if (itemsToMultiply[0].Text == "*")
                    {
                        for (int i = 0; i < itemsToMultiply[0].Items.Count; i++)
                        {
                            factors.Add(itemsToMultiply[0][i].GetItemWithOptions(true, false));
                        }
                    }
                    else
                    {
                        factors.Add(itemsToMultiply[0].GetItemWithOptions(true, false));
                    }

                    // Each later term narrows the candidates to those equal to one of its factors;
                    // the search stops early once none remain.
                    for (int i = 1; i < itemsToMultiply.Items.Count; i++)
                    {
                        MItemList newFactorList = new MItemList();

                        if (itemsToMultiply[i].Text == "*")
                        {
                            for (int j = 0; j < factors.Count; j++)
                            {
                                for (int k = 0; k < itemsToMultiply[i].Items.Count; k++)
                                {
                                    if (itemsToMultiply[i][k].GetItemWithOptions(true, false) == factors[j])
                                    {
                                        newFactorList.Add(itemsToMultiply[i][k].GetItemWithOptions(true, false));
                                        // Stops at the first match, so a candidate is kept at most
                                        // once per product term.
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int j = 0; j < factors.Count; j++)
                            {
                                if (itemsToMultiply[i].GetItemWithOptions(true, false) == factors[j])
                                {
                                    newFactorList.Add(itemsToMultiply[i].GetItemWithOptions(true, false));
                                }
                            }
                        }

                        factors = newFactorList;
                        if (factors.Count == 0)
                        {
                            break;
                        }
                    }

                    // Multiplies the surviving candidates into one factor, then removes them from
                    // every term. For example, with 2x + 2y the candidates {2, x} narrow to {2},
                    // the terms become x and y, and the result is Simplify(2*(x + y)).
                    if (factors.Count > 0)
                    {
                        MItem factor = factors[0];

                        for (int i = 1; i < factors.Count; i++)
                        {
                            factor *= factors[i];
                        }

                        for (int i = 0; i < itemsToMultiply.Items.Count; i++)
                        {
                            for (int j = 0; j < factors.Count; j++)
                            {
                                if (itemsToMultiply[i].Text == "*")
                                {
                                    for (int k = 0; k < itemsToMultiply[i].Items.Count; k++)
                                    {
                                        if (itemsToMultiply[i][k].GetItemWithOptions(true, false) == factors[j])
                                        {
                                            itemsToMultiply[i].Items.RemoveAt(k);
                                        }
                                    }

                                    // A product stripped of all its factors becomes 1 or -1, and
                                    // one left over replaces it; both keep the product's sign.
                                    if (itemsToMultiply[i].Items.Count == 0)
                                    {
                                        itemsToMultiply[i] = (MItem)(itemsToMultiply[i].Negative ? -1 : 1);
                                    }
                                    else if (itemsToMultiply[i].Items.Count == 1)
                                    {
                                        bool negBuffer = itemsToMultiply[i].Negative;

                                        // Replaces the product with its last remaining factor
                                        // while keeping the product's sign.
                                        itemsToMultiply[i] = MItem.Create(itemsToMultiply[i][0]);

                                        itemsToMultiply[i].Negative = negBuffer;
                                    }
                                }
                                else if (itemsToMultiply[i].GetItemWithOptions(true, false) == factors[j])
                                {
                                    // A non-product term that equals a common factor becomes ±1,
                                    // keeping its sign.
                                    itemsToMultiply[i] = (MItem)(itemsToMultiply[i].Negative ? -1 : 1);
                                }
                            }
                        }

                        return Expression.Simplify(factor * itemsToMultiply);

                    }
                }

                // With no common factor, returns the sum with cancelled pairs removed and signs
                // normalized.
                return itemsToMultiply;
            }
            else
            {
                return value;
            }
        }

        public static MItem PowerSimp(MItem item)
        {
            MItemList exponents = new MItemList();//We Use Two Lists (One for numbers and the other one for factors)
            MItemList bases = new MItemList();

            // The four lists stay index-aligned with the children. A non-inverse child fills the
            // inverse lists with a 1 placeholder, and an inverse child does the reverse. A power
            // child is split into its base and exponent, and any other child gets exponent 1.
            MItemList inverseExponents = new MItemList();//Same with the inverse factors.
            MItemList inverseBases = new MItemList();

            for (int i = 0; i < item.Items.Count; i++)
            {
                if (!item[i].Inverse)
                {
                    if (item[i].Text == "^")
                    {
                        bases.Add(item[i][0]);
                        exponents.Add(item[i][1]);
                    }
                    else
                    {
                        bases.Add(item[i].GetItemWithOptions(false, true));
                        exponents.Add(1);
                    }

                    inverseBases.Add(1);
                    inverseExponents.Add(1);
                }

                if (item[i].Inverse)
                {
                    if (item[i].Text == "^")
                    {
                        inverseBases.Add(item[i][0]);
                        inverseExponents.Add(item[i][1]);
                    }
                    else
                    {
                        inverseBases.Add(item[i].GetItemWithOptions(false, true));
                        inverseExponents.Add(1);
                    }

                    bases.Add(1);
                    exponents.Add(1);
                }
            }

            // Equal bases within each side merge into the first occurrence: exponents add, and the
            // later entry becomes 1^1. For example, x^2 * y * x^3 gives bases [x, y, 1] and
            // exponents [5, 1, 1].
            for (int i = 0; i < bases.Count; i++)
            {
                for (int j = 0; j < bases.Count; j++)
                {
                    if (i != j && bases[i].FactorEqual(bases[j]))
                    {
                        exponents[i] = exponents[i] + exponents[j];
                        exponents[j] = 1;
                        bases[j] = 1;
                    }

                    if (i != j && inverseBases[i].FactorEqual(inverseBases[j]))
                    {
                        inverseExponents[i] = inverseExponents[i] + inverseExponents[j];
                        inverseExponents[j] = 1;
                        inverseBases[j] = 1;
                    }
                }
            }

            // A numerator base matching a divisor base, neither being the 1 placeholder, takes the
            // divisor's exponent off its own and clears the divisor. So x^5 / x^2 leaves x^3, and
            // x / x leaves x^0.
            for (int i = 0; i < bases.Count; i++)
            {
                for (int j = 0; j < inverseBases.Count; j++)
                {
                    if (!bases[i].FactorEqual((MItem)1) && !inverseBases[j].FactorEqual((MItem)1) && bases[i].FactorEqual(inverseBases[j]))
                    {
                        exponents[i] = exponents[i] - inverseExponents[j];
                        inverseExponents[j] = 1;
                        inverseBases[j] = 1;
                    }
                }
            }

            MItem nonInversedExpressions;//Here We Take The Non Inverse factors to make a multiplication later
            MItem inversedExpressions;           

            // With a single child nothing was merged, so both entries are raised directly and the
            // divisor side is flagged inverse.
            if (bases.Count == 1)
            {
                nonInversedExpressions = bases[0] ^ exponents[0];
                inversedExpressions = inverseBases[0] ^ inverseExponents[0];
                inversedExpressions.Inverse = !inversedExpressions.Inverse;
            }
            else
            {
                nonInversedExpressions = new MItem(
                    new MItemList(),
                    "*",
                    MItemType.Operator,
                    MItemOrigin.BuiltIn,
                    false,
                    false);

                inversedExpressions = new MItem(
                    new MItemList(),
                    "*",
                    MItemType.Operator,
                    MItemOrigin.BuiltIn,
                    false,
                    false);

                // Entries whose base is 1 or whose exponent is 0 are dropped, which removes
                // placeholders and fully cancelled bases.
                for (int i = 0; i < bases.Count; i++)
                {
                    if (!bases[i].FactorEqual((MItem)1) && !exponents[i].FactorEqual((MItem)0))
                    {
                        nonInversedExpressions.Items.Add(bases[i] ^ exponents[i]);
                    }

                    if (!inverseBases[i].FactorEqual((MItem)1) && !inverseExponents[i].FactorEqual((MItem)0))
                    {
                        inversedExpressions.Items.Add(inverseBases[i] ^ inverseExponents[i]);
                    }
                }
            }

            MItem finalResult;

            // If nothing remains, the result is 1.
            if (nonInversedExpressions.Items.Count == 0 && inversedExpressions.Items.Count == 0)
            {
                finalResult = 1;
            }
            else if (inversedExpressions.Items.Count == 0)
            {
                // With no divisors, a lone factor is unwrapped and the input's inverse flag is
                // folded into the result.
                finalResult = nonInversedExpressions.Items.Count == 1 ? nonInversedExpressions[0] : nonInversedExpressions;
                finalResult.Inverse = item.Inverse ? !finalResult.Inverse : finalResult.Inverse;
            }
            else if (nonInversedExpressions.Items.Count == 0)
            {
                // With only divisors, the lone divisor or the whole product is flagged inverse.
                if (inversedExpressions.Items.Count == 1)
                {
                    inversedExpressions[0].Inverse = true;

                    finalResult = inversedExpressions[0];
                }
                else
                {
                    inversedExpressions.Inverse = true;

                    finalResult = inversedExpressions;
                }
            }
            else
            {
                // With both sides present, divisors are appended to the product as inverse
                // children, and the product takes the input's inverse flag.
                for (int i = 0; i < inversedExpressions.Items.Count; i++)
                {
                    inversedExpressions[i].Inverse = true;
                    nonInversedExpressions.Items.Add(inversedExpressions[i]);
                }

                nonInversedExpressions.Inverse = item.Inverse;
                finalResult = nonInversedExpressions;
            }

            // The input's sign is applied last, flipping the result's sign when the input was
            // negative.
            finalResult.Negative = item.Negative ? !finalResult.Negative : finalResult.Negative;

            return finalResult;
        }
        /// <summary>
        /// Reduces num/den in place to lowest terms with a positive denominator; a zero denominator
        /// raises DivisionByZero and a zero numerator gives 0/1.
        /// </summary>
        public static void FractionReduction(ref double num, ref double den)
        {
            if (den == 0)
            {
                throw new Exception(LangSelection.Errors[Error.DivisionByZero]);
            }

            if (num == 0)
            {
                den = 1;

                return;
            }

            // The sign is moved onto the numerator so the denominator stays positive.
            if (den < 0)
            {
                num = -num;
                den = -den;
            }

            // A fraction whose numerator or denominator is already 1 is left unchanged.
            if (den != 1 && num != 1)
            {
                double minValue = Math.Abs(num);
                double maxValue = Math.Abs(den);

                // Euclid's algorithm on absolute values: the loop ends when one value reaches 0,
                // so their sum is the GCD. For example, 6/-4 becomes -6/4; 6 % 4 = 2, then 4 % 2 =
                // 0, so the GCD is 2 and the result is -3/2.
                while (minValue != 0 && maxValue != 0)
                {
                    if (minValue > maxValue)
                    {
                        minValue %= maxValue;
                    }
                    else
                    {
                        maxValue %= minValue;
                    }
                }

                num = num / (minValue + maxValue);
                den = den / (minValue + maxValue);
            }
        }
    }
}
