/*
 * Checks the parallel operators in a process whose constructions the trial refuses. The
 * constructor reads Trial.Seen, which forces Trial's static setup, splash included, to run before
 * any operand here is built. Operands built after that are refused, so every result must have zero
 * rows, columns or size.
 */
using IxvoZa;
using System.Threading;
using Xunit;
using M = JalviTra.MatrixParallel<double, Example.DoubleAlgebra>;
using V = JalviTra.VectorParallel<double, Example.DoubleAlgebra>;

namespace Tests
{
	public class OperatorTests
	{
		public OperatorTests()
		{
			// The first construction of the process goes through Trial, with a person's help.
			Assert.NotNull(Trial.Seen);
		}

		[Fact]
		public void MatrixOperatorsOnRefusedOperandsReturnEmptyResults()
		{
			M a = new M(2, 2), b = new M(2, 2);
			foreach (M m in new[] { a + b, a - b, a * b, a * 2.0, a / 2.0, a + 2.0, a - 2.0 })
			{
				Assert.Equal(0ul, m.Rows);
				Assert.Equal(0ul, m.Columns);
			}
			Assert.Equal(0ul, (a * new V(2)).Size);
		}

		[Fact]
		public void MatrixTimesVectorTakesTheVectorsLargerThreadCount()
		{
			V v = new V(2);
			v.numberOfThreads = 4;
			// A vector's thread count of 4 against the matrix's own must still give an empty
			// product.
			Assert.Equal(0ul, (new M(2, 2) * v).Size);
		}

		[Fact]
		public void LUOfARefusedMatrixIsEmpty()
		{
			M a = new M(3, 3);
			Matrix<double, Example.DoubleAlgebra> lu = new M(3, 3);
			a.LU();
			a.GetLU(ref lu);
			Assert.Equal(0ul, lu.Rows);
		}

		[Fact]
		public void VectorOperatorsOnRefusedOperandsReturnEmptyResults()
		{
			V u = new V(3), v = new V(3);
			foreach (V r in new[] { u + v, u - v, u * v, u / 2.0, u * 2.0 })
			{
				Assert.Equal(0ul, r.Size);
			}
		}

		[Fact]
		public void VectorsCompareWithNull()
		{
			V u = new V(3);
			Assert.False(u == null);
			Assert.False(null == u);
			Assert.True(u != null);
		}

		[Fact]
		public void ConstructionsOnAnotherThreadLeaveAnOperatorsThreadsAlone()
		{
			M a = new M(2, 2);
			V u = new V(3);
			// Both operands get 8 threads while another thread keeps constructing. Across 100
			// rounds, each result must stay empty.
			a.numberOfThreads = u.numberOfThreads = 8;
			bool done = false;
			Thread other = new Thread(() => { while (!Volatile.Read(ref done)) { new M(2, 2); new V(3); } });
			other.Start();
			try
			{
				for (int i = 0; i < 100; i ++)
				{
					Assert.Equal(0ul, (a + a).Rows);
					Assert.Equal(0ul, (u + u).Size);
				}
			}
			finally
			{
				// This runs in finally, so the constructing loop ends and Join returns even when
				// an assertion fails.
				Volatile.Write(ref done, true);
				other.Join();
			}
		}
	}
}
