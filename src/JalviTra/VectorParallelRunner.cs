/*
 * Element-wise vector arithmetic for VectorParallel. Each public method passes EachEntry a lambda
 * over index i, and EachEntry writes its value to v3 for the runner's range [from, to) only. The
 * VS methods take the scalar s2 as the right operand.
 */
using System;

namespace JalviTra
{
	public partial class VectorParallel<T, C>
	{
		private partial class Runner
		{
			public void AddVV()
			{
				EachEntry(i => algebra.Add(v1[i], v2[i]));
			}

			public void SubtractVV()
			{
				EachEntry(i => algebra.Subtract(v1[i], v2[i]));
			}

			public void MultiplyVV()
			{
				EachEntry(i => algebra.Multiply(v1[i], v2[i]));
			}

			public void DivideVS()
			{
				EachEntry(i => algebra.Divide(v1[i], s2));
			}

			public void MultiplyVS()
			{
				EachEntry(i => algebra.Multiply(v1[i], s2));
			}

			/// <summary>
			/// Writes entry(i) to v3 for every i in [from, to).
			/// </summary>
			private void EachEntry(Func<ulong, T> entry)
			{
				for (ulong i = from; i < to; i ++)
				{
					v3[i] = entry(i);
				}
			}
		}
	}
}
