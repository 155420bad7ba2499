/*
 * Extends the matrix with element-wise, product and scalar operators. Each operator splits the
 * left operand's rows into contiguous ranges, hands each range to a Runner on its own Thread, and
 * joins them all before returning a new result. The Thread objects live in a per-calling-thread
 * static array that the numberOfThreads setter replaces, so each operator sets
 * result.numberOfThreads before indexing it. LU factors a square copy of the matrix column by
 * column. It picks a pivot row on the calling thread and dispatches row elimination to thread-pool
 * workers that each signal their own event.
 */
using IxvoZa;
using System.Threading;

namespace JalviTra
{
	public partial class MatrixParallel<T, C> : Matrix<T, C> where C: IAlgebra<T>, new()
	{
		/// <summary>
		/// Worker count. The constructor sets it to 2, and it changes only through numberOfThreads,
		/// which ignores zero.
		/// </summary>
		private ushort nThreads;
		/// <summary>
		/// Static, one array per calling thread, shared by all MatrixParallel instances with the
		/// same T and C on that thread. The setter replaces it with a new array.
		/// </summary>
		[System.ThreadStatic]
		private static Thread[] threads;

		/// <summary>
		/// One parameter block per LU worker, rebuilt for every pivot column.
		/// </summary>
		private LUParams[] LUpar;
		private SolveParams[] SolvePar;

		/// <summary>
		/// One event per LU worker. LU resizes this array to nThreads and creates any missing
		/// events, so the initial length of 2 fits only when nThreads is 2.
		/// </summary>
		private ManualResetEvent [] doneEvents = new ManualResetEvent[2];

		public ushort numberOfThreads 
		{
			set 
			{ 
				// value is unsigned, so only zero is ignored, and the previous count and array
				// stay in place.
				if (value <= 0) return;
				nThreads = value;
				threads = new Thread [value];
			}
			get 
			{
				return this.nThreads;
			}
		}

		public MatrixParallel (ulong requestedRows, ulong requestedColumns) : base(requestedRows, requestedColumns)
		{
			// This assignment also replaces the calling thread's shared static array with a new
			// array of length 2.
			this.numberOfThreads = 2;
		}

		/// <summary>
		/// Work for EliminateRows: rows [From, To) are reduced against pivot row K in an N by N
		/// matrix, and threadId selects the event to signal.
		/// </summary>
		private class LUParams
		{
			public ulong From;
			public ulong To;
			public ulong K;
			public ulong N;
			public ulong threadId;

			public LUParams (ulong from, ulong to, ulong k, ulong n, ulong thread)
			{
				From = from;
				To = to;
				K = k;
				threadId = thread;
				N = n;
			}
		}

		/// <summary>
		/// A row range [From, To) together with the x and b vectors it works on, and an index for
		/// the worker.
		/// </summary>
		private class SolveParams
		{
			public VectorParallel<T, C> x, b;
			public ulong From;
			public ulong To;
			public ulong threadId;

			public SolveParams (ulong from, ulong to, VectorParallel<T, C> x, VectorParallel<T, C> b, ulong thread)
			{
				From = from;
				this.x = x;
				this.b = b;
				To = to;
				threadId = thread;
			}
		}

		public static MatrixParallel<T, C> operator+(MatrixParallel<T, C> m1, MatrixParallel<T, C> m2)
		{
			// Both dimensions must match, and the result takes m1's size.
			if (m1.Columns != m2.Columns || m1.Rows != m2.Rows) throw new InsufficientMatrixSize();

			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m1.Columns);

			// The larger of the two operands' counts is used, and the initial 2 is overwritten
			// either way.
			ushort numOfThreads = 2;
			if (m1.numberOfThreads >= m2.numberOfThreads) numOfThreads = m1.numberOfThreads;
			else numOfThreads = m2.numberOfThreads;

			// This must follow the constructor: building result reset the static array to length
			// 2, and this line resizes it to numOfThreads so threads[i] below stays in range.
			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				// Each range has Rows / numOfThreads rows by integer division. With 7 rows and 2
				// threads, runner 0 gets [0, 3).
				run[i] = new Runner(m1, m2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			// The last runner ends at Rows and so takes the remainder; in the same example it gets
			// [3, 7). With fewer rows than threads, the earlier ranges are empty.
			run[numOfThreads-1] = new Runner(m1, m2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].AddMM));
			}

			// Every thread is created before any starts, and all are joined before result is
			// returned, so callers only see a finished result.
			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		public static MatrixParallel<T, C> operator-(MatrixParallel<T, C> m1, MatrixParallel<T, C> m2)
		{
			if (m1.Columns != m2.Columns || m1.Rows != m2.Rows) throw new InsufficientMatrixSize();

			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m1.Columns);

			ushort numOfThreads = 2;
			if (m1.numberOfThreads >= m2.numberOfThreads) numOfThreads = m1.numberOfThreads;
			else numOfThreads = m2.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, m2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, m2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].SubtractMM));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		public static MatrixParallel<T, C> operator*(MatrixParallel<T, C> m1, MatrixParallel<T, C> m2)
		{
			// m1's column count must equal m2's row count. The result is m1.Rows by m2.Columns,
			// and its rows are split by m1.
			if (m1.Columns != m2.Rows) throw new InsufficientMatrixSize();

			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m2.Columns);

			ushort numOfThreads = 2;
			if (m1.numberOfThreads >= m2.numberOfThreads) numOfThreads = m1.numberOfThreads;
			else numOfThreads = m2.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, m2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, m2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].MultiplyMM));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		public static VectorParallel<T, C> operator*(MatrixParallel<T, C> m1, VectorParallel<T, C> v2)
		{
			// The vector's length must equal the column count, and the result has one entry per
			// matrix row.
			if (m1.Columns != v2.Size) throw new InsufficientMatrixSize();

			VectorParallel<T, C> result = new VectorParallel<T, C>(m1.Rows);

			ushort numOfThreads = 2;
			if (m1.numberOfThreads >= v2.numberOfThreads) numOfThreads = m1.numberOfThreads;
			else numOfThreads = v2.numberOfThreads;

			result.numberOfThreads = numOfThreads;
			// result is a vector, so the line above resizes VectorParallel's array, not this one.
			threads = new Thread [numOfThreads];

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, v2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, v2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].MultiplyMV));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}


			return result;
		}

		public static MatrixParallel<T, C> operator*(MatrixParallel<T, C> m1, T s2)
		{
			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m1.Columns);

			// Scalar operators take the thread count from m1 alone.
			ushort numOfThreads = m1.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, s2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, s2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].MultiplyMS));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		public static MatrixParallel<T, C> operator/(MatrixParallel<T, C> m1, T s2)
		{
			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m1.Columns);

			ushort numOfThreads = m1.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, s2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, s2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].DivideMS));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		public static MatrixParallel<T, C> operator+(MatrixParallel<T, C> m1, T s2)
		{
			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m1.Columns);

			ushort numOfThreads = m1.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, s2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, s2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].AddMS));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		public static MatrixParallel<T, C> operator-(MatrixParallel<T, C> m1, T s2)
		{
			MatrixParallel<T, C> result = new MatrixParallel<T, C>(m1.Rows, m1.Columns);

			ushort numOfThreads = m1.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(m1, s2, result, i * (m1.Rows / numOfThreads), (i+1) * (m1.Rows / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(m1, s2, result, (numOfThreads-1ul) * (m1.Rows / numOfThreads), m1.Rows);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].SubtractMS));
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Start();
			}

			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i].Join();
			}

			return result;
		}

		/// <summary>
		/// LU factorisation with row swaps. Afterwards matrixLU holds L below the diagonal (its unit
		/// diagonal implied) and U on and above it, and ps[i] is the original row now at row i.
		/// </summary>
		public void LU()
		{
			// Only square matrices are factored.
			if (Rows != Columns) throw new InsufficientMatrixSize();

			ulong n = Rows;
			// matrix itself is left unchanged because the work happens on a copy, and ps starts in
			// identity order.
			matrixLU = new T[n, n];
			ps = new ulong[n];
			for (ulong i = 0; i < n; i ++) 
			{
				ps[i] = i;
				for (ulong j = 0; j < n; j ++) matrixLU[i, j] = matrix[i, j];
			}

			// Rebuilt on every call, so a change to numberOfThreads between calls takes effect.
			LUpar = new LUParams[nThreads];
			if (doneEvents.Length != nThreads) doneEvents = new ManualResetEvent[nThreads];
			for (int t = 0; t < nThreads; t ++) 
			{
				if (doneEvents[t] == null) doneEvents[t] = new ManualResetEvent(false);
			}

			// Columns must be handled in order. The pivot search for column k+1 reads values that
			// column k's workers wrote, which is why each column waits for all of its workers.
			for (ulong k = 0; k < n; k ++) 
			{
				// The first row at or below k with a non-zero entry in column k becomes row k. A
				// column with no such entry is left as it is.
				ulong p = k;
				while (p < n && algebra.IsZero(matrixLU[p, k])) p ++;
				// Skipping here means no worker divides by a zero pivot. A column that is zero
				// from row k down leaves every row unchanged, and the next column is tried.
				if (p == n) continue;

				if (p != k)
				{
					for (ulong j = 0; j < n; j ++) 
					{
						T swap = matrixLU[k, j];
						matrixLU[k, j] = matrixLU[p, j];
						matrixLU[p, j] = swap;
					}
					// ps is swapped together with the rows, so ps[i] keeps naming the original row
					// now stored at row i.
					ulong row = ps[k];
					ps[k] = ps[p];
					ps[p] = row;
				}

				// Rows k+1 to n-1 are split as the operators split rows; the last worker takes the
				// remainder.
				ulong chunk = (n - k - 1) / nThreads;
				for (ulong t = 0; t < nThreads; t ++) 
				{
					// With n = 5, k = 0 and two workers, chunk is 2: worker 0 takes rows [1, 3)
					// and worker 1 takes rows [3, 5). When k = n - 1, chunk is 0 and every range
					// is empty, but each worker is still queued and still signals.
					ulong from = k + 1 + t * chunk;
					ulong to = t == nThreads - 1ul ? n : from + chunk;
					LUpar[t] = new LUParams(from, to, k, n, t);
					// The event is reset before the worker is queued, so a Set left from the
					// previous column is not taken as this column's completion.
					doneEvents[t].Reset();
					ThreadPool.QueueUserWorkItem(EliminateRows, LUpar[t]);
				}

				// WaitHandle.WaitAll is refused on STA threads, so the events are waited on in turn.
				for (int t = 0; t < nThreads; t ++) 
				{
					doneEvents[t].WaitOne();
				}
			}
		}

		/// <summary>
		/// One LU worker: for each row i in [From, To), stores the multiplier a[i,K] / a[K,K] in
		/// a[i,K] and subtracts multiplier times row K from the rest of row i.
		/// </summary>
		private void EliminateRows(object state)
		{
			LUParams par = (LUParams)state;
			for (ulong i = par.From; i < par.To; i ++) 
			{
				// Workers write disjoint rows and only read row K, which no worker changes during
				// this column, so they need no locking.
				T multiplier = algebra.Divide(matrixLU[i, par.K], matrixLU[par.K, par.K]);
				matrixLU[i, par.K] = multiplier;
				for (ulong j = par.K + 1; j < par.N; j ++) 
				{
					matrixLU[i, j] = algebra.Subtract(matrixLU[i, j], algebra.Multiply(multiplier, matrixLU[par.K, j]));
				}
			}
			// The event is set after the last row, so LU's waiting loop resumes only when this
			// whole range is done.
			doneEvents[par.threadId].Set();
		}

		private partial class Runner
		{
			/// <summary>
			/// Which fields are filled depends on the constructor used: matrix-matrix,
			/// matrix-vector or matrix-scalar. m3 or v3 is the output, and [from, to) gives the
			/// rows to handle.
			/// </summary>
			public MatrixParallel<T, C> m1, m2, m3;
			public VectorParallel<T, C> v2, v3;
			public T s2;
			private ulong from, to;
			
			public Runner (MatrixParallel<T, C> obj1, MatrixParallel<T, C> obj2, 
				           MatrixParallel<T, C> obj3, ulong fromParam, ulong toParam)
			{
				m1 = obj1;
				m2 = obj2;
				m3 = obj3;
				from = fromParam;
				to = toParam;
			}

			public Runner (MatrixParallel<T, C> obj1, VectorParallel<T, C> obj2, 
				VectorParallel<T, C> obj3, ulong fromParam, ulong toParam)
			{
				m1 = obj1;
				v2 = obj2;
				v3 = obj3;
				from = fromParam;
				to = toParam;
			}

			public Runner (MatrixParallel<T, C> obj1, T obj2, MatrixParallel<T, C> obj3, ulong fromParam, ulong toParam)
			{
				m1 = obj1;
				s2 = obj2;
				m3 = obj3;
				from = fromParam;
				to = toParam;
			}
		}
	}
}
