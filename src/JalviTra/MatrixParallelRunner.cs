using System;

namespace JalviTra
{
	public partial class MatrixParallel<T, C>
	{
		private partial class Runner
		{
			public void AddMM()
			{
				EachElement((i, j) => algebra.Add(m1[i, j], m2[i, j]));
			}

			public void SubtractMM()
			{
				EachElement((i, j) => algebra.Subtract(m1[i, j], m2[i, j]));
			}

			/// <summary>
			/// Rows [from, to) of the product: m3 is m1.Rows by m2.Columns.
			/// </summary>
			public void MultiplyMM()
			{
				EachElement((i, j) => RowTimes(i, k => m2[k, j]));
			}

			/// <summary>
			/// Entries [from, to) of the product of m1 and v2.
			/// </summary>
			public void MultiplyMV()
			{
				for (ulong i = from; i < to; i ++)
				{
					v3[i] = RowTimes(i, k => v2[k]);
				}
			}

			public void MultiplyMS()
			{
				EachElement((i, j) => algebra.Multiply(m1[i, j], s2));
			}

			public void DivideMS()
			{
				EachElement((i, j) => algebra.Divide(m1[i, j], s2));
			}

			public void AddMS()
			{
				EachElement((i, j) => algebra.Add(m1[i, j], s2));
			}

			public void SubtractMS()
			{
				EachElement((i, j) => algebra.Subtract(m1[i, j], s2));
			}

			/// <summary>
			/// Writes element(i, j) to every column of m3 in the rows [from, to).
			/// </summary>
			private void EachElement(Func<ulong, ulong, T> element)
			{
				for (ulong i = from; i < to; i ++)
				{
					for (ulong j = 0; j < m3.Columns; j ++)
					{
						m3[i, j] = element(i, j);
					}
				}
			}

			/// <summary>
			/// Sum over k of m1[i, k] times column(k). With no columns it is default(T).
			/// </summary>
			private T RowTimes(ulong i, Func<ulong, T> column)
			{
				T sum = default(T);
				for (ulong k = 0; k < m1.Columns; k ++)
				{
					T product = algebra.Multiply(m1[i, k], column(k));
					sum = k == 0 ? product : algebra.Add(sum, product);
				}
				return sum;
			}
		}
	}
}
