/*
 * Exercises the library with double elements. DoubleAlgebra is passed as the type parameter C, so
 * every element operation of the matrix and vector classes goes through its five methods. Main
 * fills two 3-by-3 matrices and two 3-entry vectors, prints each operator's result, then runs LU
 * on a and prints what GetLU returns.
 */
using System;
using IxvoZa;
using JalviTra;

namespace Example
{
	/// <summary>
	/// The caller's part: element arithmetic for double.
	/// </summary>
	public class DoubleAlgebra : IAlgebra<double>
	{
		public double Add(double a, double b) { return a + b; }
		public double Subtract(double a, double b) { return a - b; }
		public double Multiply(double a, double b) { return a * b; }
		public double Divide(double a, double b) { return a / b; }
		public bool IsZero(double a) { return a == 0; }
	}

	public static class Program
	{
		public static void Main()
		{
			MatrixParallel<double, DoubleAlgebra> a = new MatrixParallel<double, DoubleAlgebra>(3, 3);
			MatrixParallel<double, DoubleAlgebra> b = new MatrixParallel<double, DoubleAlgebra>(3, 3);
			VectorParallel<double, DoubleAlgebra> u = new VectorParallel<double, DoubleAlgebra>(3);
			VectorParallel<double, DoubleAlgebra> v = new VectorParallel<double, DoubleAlgebra>(3);

			for (ulong i = 0; i < a.Rows; i ++)
			{
				for (ulong j = 0; j < a.Columns; j ++)
				{
					// The conditional is ulong, as i + j is. So a becomes
					// [[4,1,2],[1,4,3],[2,3,4]], and b holds 1 to 9 row by row.
					a[i, j] = i == j ? 4 : i + j;
					b[i, j] = i * 3 + j + 1;
				}
			}
			for (ulong i = 0; i < u.Size; i ++)
			{
				u[i] = i + 1;
				v[i] = 2;
			}

			Console.WriteLine("a + b"); (a + b).Print();
			Console.WriteLine("a - b"); (a - b).Print();
			Console.WriteLine("a * b"); (a * b).Print();
			// Each entry is a row of a times u, so row 0 gives 4*1 + 1*2 + 2*3 = 12, then 18 and
			// 20.
			Console.WriteLine("a * u"); (a * u).Print();
			Console.WriteLine("a * 2"); (a * 2).Print();
			Console.WriteLine("a / 2"); (a / 2).Print();
			Console.WriteLine("a + 2"); (a + 2).Print();
			Console.WriteLine("a - 2"); (a - 2).Print();
			Console.WriteLine("u + v"); (u + v).Print();
			Console.WriteLine("u - v"); (u - v).Print();
			Console.WriteLine("u * v"); (u * v).Print();
			Console.WriteLine("u / 2"); (u / 2).Print();
			Console.WriteLine("u * 2"); (u * 2).Print();

			Matrix<double, DoubleAlgebra> lu = new MatrixParallel<double, DoubleAlgebra>(3, 3);
			// LU runs before GetLU, and lu is passed by ref so GetLU can hand back its result
			// there.
			a.LU();
			a.GetLU(ref lu);
			Console.WriteLine("LU of a"); lu.Print();
			Console.WriteLine("a's size {0} by {1}, u's size {2}", a.Rows, a.Columns, u.Size);
		}
	}
}
