namespace IxvoZa
{
	/// <summary>
	/// Element arithmetic for Matrix and Vector. The library's caller supplies the implementation
	/// as the type parameter C.
	/// </summary>
	public interface IAlgebra<T>
	{
		T Add(T a, T b);
		T Subtract(T a, T b);
		T Multiply(T a, T b);
		T Divide(T a, T b);
		bool IsZero(T a);
	}
}
