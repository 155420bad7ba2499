/*
 * Adds element-wise vector operators, plus scalar multiply and divide. Each operator splits the
 * index range into contiguous blocks, runs each block on its own Thread through a Runner, and
 * joins them before returning a new vector. The Thread objects sit in a per-calling-thread static
 * array that numberOfThreads replaces, so each operator resizes it through result before indexing
 * it.
 */
using IxvoZa;
using System.Threading;

namespace JalviTra
{
	public partial class VectorParallel<T, C> : Vector<T, C> where C: IAlgebra<T>, new()
	{
		/// <summary>
		/// Set to 2 by the constructor; zero is never stored.
		/// </summary>
		private ushort nThreads;
		/// <summary>
		/// Static, one array per calling thread, shared by every VectorParallel with the same T and
		/// C on that thread. Each setter call replaces it with a new array of the new length.
		/// </summary>
		[System.ThreadStatic]
		private static Thread[] threads;


		public ushort numberOfThreads 
		{
			set 
			{ 
				// Because the count is unsigned, only zero is rejected, and the old array is kept.
				if (value <= 0) return;
				nThreads = value;
				threads = new Thread [value];
			}
			get 
			{
				return this.nThreads;
			}
		}

		public VectorParallel(ulong requestedSize) : base(requestedSize)
		{
			// This also replaces the calling thread's shared array with a new one of length 2,
			// dropping any Thread references from earlier operations.
			this.numberOfThreads = 2;
		}

		public static VectorParallel<T, C> operator-(VectorParallel<T, C> v1, VectorParallel<T, C> v2)
		{
			// Sizes must match exactly, and the result takes v1's size.
			if (v1.Size != v2.Size) throw new InsufficientVectorLength();

			VectorParallel<T, C> result = new VectorParallel<T, C>(v1.Size);

			ushort numOfThreads = 2;
			// The larger count wins; with counts of 3 and 2, three threads are used.
			if (v1.numberOfThreads >= v2.numberOfThreads) numOfThreads = v1.numberOfThreads;
			else numOfThreads = v2.numberOfThreads;

			// Setting this also resizes this thread's static thread array to numOfThreads, so the
			// indexing below stays in range.
			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				// Block width is Size / numOfThreads by integer division. A size of 10 with 3
				// threads gives the blocks [0, 3) and [3, 6).
				run[i] = new Runner(v1, v2, result, i * (v1.Size / numOfThreads), (i+1) * (v1.Size / numOfThreads));
			}

			// The last block runs to Size, so in that example it takes [6, 10) and picks up the
			// remainder.
			run[numOfThreads-1] = new Runner(v1, v2, result, (numOfThreads-1ul) * (v1.Size / numOfThreads), v1.Size);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].SubtractVV));
			}

			// Threads start only after all of them exist, and every one is joined, so result is
			// not returned until every block is written.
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

		public static VectorParallel<T, C> operator+(VectorParallel<T, C> v1, VectorParallel<T, C> v2)
		{
			if (v1.Size != v2.Size) throw new InsufficientVectorLength();

			VectorParallel<T, C> result = new VectorParallel<T, C>(v1.Size);

			ushort numOfThreads = 2;
			if (v1.numberOfThreads >= v2.numberOfThreads) numOfThreads = v1.numberOfThreads;
			else numOfThreads = v2.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(v1, v2, result, i * (v1.Size / numOfThreads), (i+1) * (v1.Size / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(v1, v2, result, (numOfThreads-1ul) * (v1.Size / numOfThreads), v1.Size);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].AddVV));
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

		public static VectorParallel<T, C> operator*(VectorParallel<T, C> v1, VectorParallel<T, C> v2)
		{
			// This uses the same size check and index split as + and -, and the result has v1's
			// size.
			if (v1.Size != v2.Size) throw new InsufficientVectorLength();

			VectorParallel<T, C> result = new VectorParallel<T, C>(v1.Size);

			ushort numOfThreads = 2;
			if (v1.numberOfThreads >= v2.numberOfThreads) numOfThreads = v1.numberOfThreads;
			else numOfThreads = v2.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(v1, v2, result, i * (v1.Size / numOfThreads), (i+1) * (v1.Size / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(v1, v2, result, (numOfThreads-1ul) * (v1.Size / numOfThreads), v1.Size);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].MultiplyVV));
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

		public static VectorParallel<T, C> operator/(VectorParallel<T, C> v1, T s2)
		{

			// Unlike the vector-vector operators, there is no size check here; result simply takes
			// v1's size.
			VectorParallel<T, C> result = new VectorParallel<T, C>(v1.Size);

			// Scalar operators take the thread count from v1 alone.
			ushort numOfThreads = v1.numberOfThreads;

			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(v1, s2, result, i * (v1.Size / numOfThreads), (i+1) * (v1.Size / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(v1, s2, result, (numOfThreads-1ul) * (v1.Size / numOfThreads), v1.Size);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].DivideVS));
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

		public static VectorParallel<T, C> operator*(VectorParallel<T, C> v1, T s2)
		{

			VectorParallel<T, C> result = new VectorParallel<T, C>(v1.Size);

			ushort numOfThreads = v1.numberOfThreads;

			// As with the other operators, this line also gives the static array numOfThreads
			// slots before threads[i] is used below.
			result.numberOfThreads = numOfThreads;

			Runner[] run = new Runner[numOfThreads];

			for (ulong i = 0; i < numOfThreads-1ul; i ++) 
			{
				run[i] = new Runner(v1, s2, result, i * (v1.Size / numOfThreads), (i+1) * (v1.Size / numOfThreads));
			}

			run[numOfThreads-1] = new Runner(v1, s2, result, (numOfThreads-1ul) * (v1.Size / numOfThreads), v1.Size);


			for (int i = 0; i < numOfThreads; i ++) 
			{
				threads[i] = new Thread(new ThreadStart(run[i].MultiplyVS));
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


		private partial class Runner
		{
			/// <summary>
			/// Depending on the constructor, either both vector operands or a vector and a scalar
			/// are filled. v3 receives the output over the indices [from, to).
			/// </summary>
			public VectorParallel<T,C> v1, v2, v3;
			public T s2;
			private ulong from, to;
			
			public Runner (VectorParallel<T,C> obj1, VectorParallel<T,C> obj2, 
						   VectorParallel<T,C> obj3, ulong fromParam, ulong toParam)
			{
				v1 = obj1;
				v2 = obj2;
				v3 = obj3;
				from = fromParam;
				to = toParam;
			}

			public Runner (VectorParallel<T,C> obj1, T obj2, VectorParallel<T,C> obj3, ulong fromParam, ulong toParam)
			{
				v1 = obj1;
				s2 = obj2;
				v3 = obj3;
				from = fromParam;
				to = toParam;
			}
		}
	}
}
