/*
 * Holds a dense rows-by-columns array of T, with arithmetic supplied by a shared static instance
 * of C, and caps both dimensions at 20. The first construction shows a splash screen and checks
 * two registry values. A failed check sets a shared flag that makes this and every later
 * constructor return without allocating storage. matrixLU and ps are left for derived classes to
 * fill, and GetLU copies matrixLU out.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace IxvoZa
{
	public class Matrix<T, C> where C: IAlgebra<T>, new()
	{
		private const int TrialMaxR = 20;
		private const int TrialMaxC = 20;

		protected static C algebra = new C();

		private ulong columns;
		private ulong rows;
	
		protected T[,] matrix;
		protected T[,] matrixLU;

		protected ulong[] ps;

		public Matrix(ulong requestedRows, ulong requestedColumns)
		{
			// A dimension of 21 or more throws InvalidSizeException before the splash screen or
			// the registry check runs.
			if (requestedRows > TrialMaxR || requestedColumns > TrialMaxC) throw new InvalidSizeException();

			if (!SplashScreen.runnedOnce)
			{
				// The flag is set before the check runs, so the check happens at most once, and a
				// failure is not retried; later constructors rely on allow alone.
				SplashScreen.runnedOnce = !SplashScreen.runnedOnce;

				SplashScreen.ShowSplashScreen();

				try
				{
					RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\QualavoResearch\IxvoZa");
					string installDate = (string)regKey.GetValue("Install_date");
					string tInfStored = (string)regKey.GetValue("t_inf");

					string dateString = SplashScreen.getDateString(installDate);

					if (dateString == null) throw new InvalidDataException("Your trial period has expired.");

					// The stored value is upper-cased before it is compared, so its letter case
					// does not matter.
					if (tInfStored.ToUpperInvariant() != SplashScreen.CalculateMD5Hash(dateString))
						throw new InvalidDataException("Your trial period has expired.");
				}
				catch (InvalidDataException invD)
				{
					SplashScreen.allow = false;
					SplashScreen.CloseForm();
					MessageBox.Show(invD.Message, "IxvoZa");
					return;
				}
				catch (SystemException)
				{
					// This also catches a missing key or value, because GetValue on a null key
					// throws. It comes after the InvalidDataException handler, which handles a
					// subtype of SystemException, so the expiry message takes precedence.
					SplashScreen.allow = false;
					SplashScreen.CloseForm();
					MessageBox.Show("The IxvoZa cannot be used under current conditions.", "IxvoZa");
					return;
				}

				SplashScreen.CloseForm();
			}

			// When allow is false, matrix stays null and Rows and Columns stay zero.
			if(!SplashScreen.allow) return;

			matrix = new T[requestedRows, requestedColumns];
			columns = requestedColumns;
			rows = requestedRows;
		}

		public T this[ulong i, ulong j] 
		{
			set 
			{
				// Indices are zero-based, so i equal to rows is already out of range.
				if (i >= rows || j >= columns) throw new InsufficientIndexException();

				matrix[i, j] = value;
			}
			get
			{
				return matrix[i,j];
			}
		}

		public void Print()
		{
			for (ulong i = 0; i < this.Rows; i ++) 
			{
				for (ulong j = 0; j < this.Columns; j ++) 
				{
					System.Console.Write(matrix[i,j]);
					System.Console.Write(" ");
				}
				System.Console.WriteLine();
			}
		}

		/// <summary>
		/// Requires LU to have run so that matrixLU exists. Each write goes through result's
		/// indexer, so result must be at least this matrix's size or it throws.
		/// </summary>
		public void GetLU(ref Matrix<T, C> result)
		{
			for (ulong i = 0; i < this.Rows; i ++) 
			{
				for (ulong j = 0; j < this.Columns; j ++) 
				{
					result[i,j] = matrixLU[i,j];
				}
			}
		}

		public ulong Columns
		{
			get 
			{
				return this.columns;
			}
		}

		public ulong Rows
		{
			get 
			{
				return this.rows;
			}
		}
	}
}
