using System;

namespace IxvoZa
{
	/// <summary>
	/// More rows, columns or elements than the trial edition allows.
	/// </summary>
	public class InvalidSizeException : Exception { }

	/// <summary>
	/// An index outside the rows and columns, or the size, of the object.
	/// </summary>
	public class InsufficientIndexException : Exception { }

	/// <summary>
	/// A vector of no elements, or vectors whose sizes do not fit the operation.
	/// </summary>
	public class InsufficientVectorLength : Exception { }

	/// <summary>
	/// Matrices or a vector whose shapes do not fit the operation.
	/// </summary>
	public class InsufficientMatrixSize : Exception { }
}
