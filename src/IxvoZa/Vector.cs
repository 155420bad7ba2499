/*
 * Fixed-length vector of T, parameterized by an algebra type C whose single instance is created
 * statically and shared. The constructor caps the length at a trial limit. On the first
 * construction in the process, it shows a splash screen and validates two registry values. If that
 * check fails, a shared allow flag is cleared, and that construction and every later one return
 * without allocating storage. Indexing, element-wise equality, printing and the Size property then
 * work on the allocated array.
 */
using System;
using System.Security;
using System.Windows.Forms;

namespace IxvoZa
{
	public class Vector<T, C> where C : IAlgebra<T>, new()
	{
        /// <summary>
        /// Largest length accepted; requesting 21 throws InvalidSizeException before anything else
        /// runs.
        /// </summary>
        private const int TrialMaxS = 20;
		private T[] array;
		private ulong size;
		/// <summary>
		/// One C instance is shared by all vectors with the same T and C.
		/// </summary>
		protected static C algebra = new C();

		public Vector(ulong requestedSize)
		{
            if (requestedSize > TrialMaxS)
            {
                throw new InvalidSizeException();
            }

            if (!SplashScreen.runnedOnce)
            {
                // The flag is set before checking, so the check runs only once per process even
                // when it fails.
                SplashScreen.runnedOnce = !SplashScreen.runnedOnce;
                SplashScreen.ShowSplashScreen();
                try
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\QualavoResearch\IxvoZa");
                    string installDate = (string)rk.GetValue("Install_date");
                    string tinf = (string)rk.GetValue("t_inf");
                    string dateStr = SplashScreen.getDateString(installDate);
                    if (dateStr == null)
                    {
                        throw new System.IO.InvalidDataException("Your trial period has expired.");
                    }
                    // The stored t_inf, upper-cased, must equal what SplashScreen.CalculateMD5Hash
                    // returns for dateStr.
                    if (tinf.ToUpperInvariant() != SplashScreen.CalculateMD5Hash(dateStr))
                    {
                        throw new System.IO.InvalidDataException("Your trial period has expired.");
                    }
                }
                catch (System.IO.InvalidDataException ex)
                {
                    SplashScreen.allow = false;
                    SplashScreen.CloseForm();
                    MessageBox.Show(ex.Message);
                    return;
                }
                catch (SystemException) 
                { 
                    SplashScreen.allow = false;
                    SplashScreen.CloseForm();
                    MessageBox.Show("The IxvoZa cannot be used under current conditions.");
                    return;
                }
                SplashScreen.CloseForm();
            }

            // Once allow is false, construction returns here without allocating storage.
            if (!SplashScreen.allow) 
            {
                return; 
            }

			if (requestedSize <= 0)
			{
				throw new InsufficientVectorLength();
			}

			this.array = new T[requestedSize];
			this.size = requestedSize;
		}

		public T this[ulong i]
		{
			get
			{
				return this.array[i];
			}
			set
			{
				// The setter checks against size, while the getter relies on the array's own
				// bounds check.
				if (i >= this.size)
				{
					throw new InsufficientIndexException();
				}
				this.array[i] = value;
			}
		}

		public static bool operator ==(Vector<T, C> v1, Vector<T, C> v2)
		{
			// Two nulls compare equal, and one null compares unequal.
			if (ReferenceEquals(v1, null) || ReferenceEquals(v2, null))
                return ReferenceEquals(v1, v2);
			if (v1.size != v2.size) 
                return false;

			for (ulong i = 0; i < v1.size; ++i)
			{
				// Elements are compared with T's Equals, not through the algebra.
				if (!v1[i].Equals(v2[i]))
				{
					return false;
				}
			}

			return true;
		}

		public static bool operator !=(Vector<T, C> v1, Vector<T, C> v2)
		{
			return !(v1 == v2);
		}
        
        public void Print()
        {
            for(ulong i = 0; i < size; i++)
            {
                // Each element is followed by a space, and the line ends after the last one.
                Console.Write("{0} ", array[i]);
            }
            Console.WriteLine();
        }

        public ulong Size
        {
            get
            {
                return size;
            }
        }
    }
}
