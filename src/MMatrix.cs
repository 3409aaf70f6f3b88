using System;
using ioman;

namespace SyLib {
	/// <summary>
	/// A matrix item. Its children are its rows, and each row is a matrix of its elements; a
	/// matrix whose children are not matrices is a single row. Rows and columns are numbered
	/// from 1 in VMinor, Minor and Alg.
	/// </summary>
	public class MMatrix : MItem {
		public MMatrix(MItemList items, bool negative, bool inverse)
			: base(items, LangSelection.Functions[Function.Matrix], MItemType.Function, MItemOrigin.Undefined, negative, inverse) {
		}

		private int RowCount { get { return this[0] is MMatrix ? Items.Count : 1; } }
		private int ColumnCount { get { return this[0] is MMatrix ? this[0].Items.Count : Items.Count; } }

		/// <summary>
		/// The element in row i and column j, counted from 0, negated when the matrix or its row
		/// is flagged Negative.
		/// </summary>
		private MItem Cell(int i, int j) {
			if(!(this[0] is MMatrix))
				return Negative ? -this[j] : this[j];
			return Negative != this[i].Negative ? -this[i][j] : this[i][j];
		}

		private static MMatrix Build(int rows, int columns, Func<int, int, MItem> cell) {
			MItemList values = new MItemList(rows);
			for(int i = 0; i < rows; i++) {
				MItemList row = new MItemList(columns);
				for(int j = 0; j < columns; j++)
					row[j] = cell(i, j);
				values[i] = new MMatrix(row, false, false);
			}
			return new MMatrix(values, false, false);
		}

		private static void CheckSize(bool fits) {
			if(!fits)
				throw new Exception(LangSelection.Errors[Error.MatrixSizeMismatch]);
		}

		#region Операторы

		public static MMatrix operator +(MMatrix c1, MMatrix c2) {
			CheckSize(c1.RowCount == c2.RowCount && c1.ColumnCount == c2.ColumnCount);
			return Build(c1.RowCount, c1.ColumnCount, (i, j) => c1.Cell(i, j) + c2.Cell(i, j));
		}

		public static MMatrix operator +(MMatrix c1, MItem c2) {
			return Build(c1.RowCount, c1.ColumnCount, (i, j) => c1.Cell(i, j) + c2);
		}

		public static MMatrix operator +(MItem c1, MMatrix c2) {
			return Build(c2.RowCount, c2.ColumnCount, (i, j) => c1 + c2.Cell(i, j));
		}

		public static MMatrix operator *(MMatrix c1, MMatrix c2) {
			CheckSize(c1.ColumnCount == c2.RowCount);
			return Build(c1.RowCount, c2.ColumnCount, (i, j) => {
				MItem sum = 0;
				for(int k = 0; k < c1.ColumnCount; k++)
					sum = sum + c1.Cell(i, k) * c2.Cell(k, j);
				return sum;
			});
		}

		public static MMatrix operator *(MMatrix c1, MItem c2) {
			return Build(c1.RowCount, c1.ColumnCount, (i, j) => c1.Cell(i, j) * c2);
		}

		public static MMatrix operator *(MItem c1, MMatrix c2) {
			return Build(c2.RowCount, c2.ColumnCount, (i, j) => c1 * c2.Cell(i, j));
		}

		/// <summary>
		/// A times the inverse of B. The divisor is taken without its Inverse flag, which
		/// MItem's "/" sets before it hands the operands on.
		/// </summary>
		public static MMatrix operator /(MMatrix c1, MMatrix c2) {
			return c1 * c2.Inverted();
		}

		public static MMatrix operator /(MMatrix c1, MItem c2) {
			MItem divisor = c2.GetItemWithOptions(false, true);
			return Build(c1.RowCount, c1.ColumnCount, (i, j) => c1.Cell(i, j) / divisor);
		}

		public static MMatrix operator /(MItem c1, MMatrix c2) {
			return c1 * c2.Inverted();
		}

		/// <summary>
		/// A whole-number power, as a repeated matrix product.
		/// </summary>
		public static MMatrix operator ^(MMatrix c1, MItem c2) {
			MMatrix result = c1;
			for(int i = 1, n = c2.ToNumber(); i < n; i++)
				result = result * c1;
			return result;
		}

		#endregion

		#region Функции

		/// <summary>
		/// Cofactor expansion along the first row, so symbolic elements work.
		/// </summary>
		public MItem Determinant() {
			// The matrix left by VMinor of a 1×1 matrix is empty, and its determinant is 1.
			if(Items.Count == 0)
				return 1;
			CheckSize(RowCount == ColumnCount);
			if(RowCount == 1)
				return Cell(0, 0);
			MItem result = 0;
			for(int j = 0; j < ColumnCount; j++)
				result = result + Cell(0, j) * Alg(1, j + 1);
			return result;
		}

		/// <summary>
		/// The number of independent rows, by Gaussian elimination.
		/// </summary>
		public MItem Rank() {
			MItem[][] rows = new MItem[RowCount][];
			for(int i = 0; i < rows.Length; i++) {
				rows[i] = new MItem[ColumnCount];
				for(int j = 0; j < ColumnCount; j++)
					rows[i][j] = Cell(i, j);
			}
			int rank = 0;
			for(int j = 0; j < ColumnCount && rank < rows.Length; j++) {
				int p = rank;
				while(p < rows.Length && rows[p][j] == (MItem)0)
					p++;
				if(p == rows.Length)
					continue;
				MItem[] pivot = rows[p];
				rows[p] = rows[rank];
				rows[rank] = pivot;
				for(int i = rank + 1; i < rows.Length; i++) {
					MItem factor = rows[i][j] / pivot[j];
					for(int k = j; k < ColumnCount; k++)
						rows[i][k] = rows[i][k] - pivot[k] * factor;
				}
				rank++;
			}
			return rank;
		}

		public MMatrix Transpose() {
			return Build(ColumnCount, RowCount, (i, j) => Cell(j, i));
		}

		/// <summary>
		/// The matrix without row i and column j.
		/// </summary>
		public MMatrix VMinor(int i, int j) {
			return Build(RowCount - 1, ColumnCount - 1, (r, c) => Cell(r < i - 1 ? r : r + 1, c < j - 1 ? c : c + 1));
		}

		public MItem Minor(int i, int j) {
			return VMinor(i, j).Determinant();
		}

		/// <summary>
		/// The algebraic complement, (−1)^(i+j)·Minor(i, j).
		/// </summary>
		public MItem Alg(int i, int j) {
			return (i + j) % 2 == 0 ? Minor(i, j) : -Minor(i, j);
		}

		/// <summary>
		/// The transposed table of algebraic complements divided by the determinant.
		/// </summary>
		private MMatrix Inverted() {
			MItem determinant = Determinant();
			return Build(RowCount, ColumnCount, (i, j) => Alg(j + 1, i + 1) / determinant);
		}

		#endregion
	}
}
