/*
 * Records once per test process how the trial reacts. Static initializers run in textual order, so
 * Oversize first collects the exceptions from 21 rows, 21 columns and 21 entries. Only then is the
 * first in-limit construction made under Person.Watch, which presses the splash button and closes
 * the message box that follows. The tests then check the 20 limit, the texts shown, the empty
 * objects and the refused setters.
 */
using System;
using System.Linq;
using IxvoZa;
using Xunit;
using Algebra = Example.DoubleAlgebra;

namespace Tests
{
	/// <summary>
	/// The first construction of the test process, made once whichever test runs first, after the
	/// oversize constructions.
	/// </summary>
	public static class Trial
	{
		public static readonly Exception[] Oversize = new Action[]
		{
			() => new Matrix<double, Algebra>(21, 1),
			() => new Matrix<double, Algebra>(1, 21),
			() => new Vector<double, Algebra>(21),
		}.Select(Record.Exception).ToArray();

		public static Matrix<double, Algebra> First;
		/// <summary>
		/// Reading any static field of Trial runs all of its initializers. So whichever test
		/// touches Trial first causes the single splash.
		/// </summary>
		public static readonly Person Seen = Person.Watch(() => First = new Matrix<double, Algebra>(2, 3));
	}

	public class TrialTests
	{
		[Fact]
		public void SizeLimitsThrowBeforeAnySplash()
		{
			Assert.All(Trial.Oversize, e => Assert.IsType<InvalidSizeException>(e));
			Assert.Equal("Press to continue>>>", Trial.Seen.ButtonText);
			Assert.Null(Record.Exception(() => new Matrix<double, Algebra>(20, 20)));
			Assert.Null(Record.Exception(() => new Vector<double, Algebra>(20)));
		}

		[Fact]
		public void FirstConstructionIsRefusedAfterTheSplashAndLaterOnesWithoutIt()
		{
			Assert.Equal("Press to continue>>>", Trial.Seen.ButtonText);
			Assert.Equal("IxvoZa", Trial.Seen.Caption);
			Assert.Equal("The IxvoZa cannot be used under current conditions.", Trial.Seen.Message);
			Assert.Equal(0ul, Trial.First.Rows);
			Assert.Equal(0ul, Trial.First.Columns);

			Vector<double, Algebra> later = null;
			Person seen = Person.Watch(() => later = new Vector<double, Algebra>(3));
			Assert.Null(seen.ButtonText);
			Assert.Null(seen.Message);
			Assert.Equal(0ul, later.Size);
		}

		[Fact]
		public void SettersOfRefusedObjectsThrow()
		{
			Assert.Throws<InsufficientIndexException>(() => Trial.First[0, 0] = 1);
			Assert.Throws<InsufficientIndexException>(() => new Vector<double, Algebra>(3)[0] = 1);
		}
	}
}
