using System;
using System.Diagnostics;
using Xunit;

namespace FishFace40.Tests
{
	// The stand-in interface in stubs/ is one plotter on M1..M3, so the tests share it and run one at a time.
	public class FishStepTests : IDisposable
	{
		/// <summary>
		/// The rows give M1 a limit of 30 and M3 one of 20, which the limit and out-of-area tests
		/// rely on.
		/// </summary>
		private FishStep fish = new FishStep(new int[,] { { 1, 30 }, { 3, 20 }, { 4, 30 }, { 6, 20 } });

		/// <summary>
		/// -1 means no step has been reported yet.
		/// </summary>
		private int stepReport = -1;

		private int[] plotReport;

		public FishStepTests()
		{
			this.fish.StepChange += (sender, MotNr, ActPosition) => this.stepReport = ActPosition;
			this.fish.PlotChange += (sender, MotNr, Xact, Yact) => this.plotReport = new int[] { Xact, Yact };
			// xUnit builds a new instance per test, so each test opens the interface here and
			// closes it in Dispose.
			this.fish.OpenInterface(Port.COM1);
		}

		public void Dispose()
		{
			this.fish.CloseInterface();
		}

		[Fact]
		public void StepperMovesToAndByPositions()
		{
			this.fish.StepHome(Out.M1);
			this.fish.StepTo(Out.M1, 12);
			Assert.Equal(12, this.stepReport);
			this.fish.StepDelta(Out.M1, -5);
			Assert.Equal(7, this.stepReport);
			Assert.Equal(7, this.fish.MotCntl[0].actPos);
		}

		[Fact]
		public void StepToStopsAtMaximumPosition()
		{
			this.fish.StepHome(Out.M1);
			this.fish.StepTo(Out.M1, 50);
			// The target of 50 is past M1's limit of 30, so the move is expected to stop at 30.
			Assert.Equal(30, this.fish.MotCntl[0].actPos);
		}

		[Fact]
		public void EscapeKeyStopsMovement()
		{
			// Escape is held down on the X display that the README's test command starts with xvfb-run
			this.fish.StepHome(Out.M1);
			Process.Start("xdotool", "keydown Escape").WaitForExit();
			try
			{
				this.fish.StepTo(Out.M1, 20);
			}
			finally
			{
				Process.Start("xdotool", "keyup Escape").WaitForExit();
			}
			// With Escape held, only the first step is expected to happen.
			Assert.Equal(1, this.fish.MotCntl[0].actPos);
		}

		[Fact]
		public void PlotterDrawsToAndByPoints()
		{
			this.fish.PlotHome(Out.M1);
			this.fish.PlotTo(Out.M1, 12, 7);
			Assert.Equal(new int[] { 12, 7 }, this.plotReport);
			this.fish.PlotDelta(Out.M1, -5, 3);
			Assert.Equal(new int[] { 7, 10 }, this.plotReport);
		}

		[Fact]
		public void PlotToPastDrawingAreaSetsOutPos()
		{
			this.fish.PlotHome(Out.M1);
			Assert.False(this.fish.MotCntl[0].outPos);
			// 35 exceeds M1's 30 while 5 stays within M3's 20, so only the first flag is expected
			// to be set.
			this.fish.PlotTo(Out.M1, 35, 5);
			Assert.True(this.fish.MotCntl[0].outPos);
			Assert.False(this.fish.MotCntl[2].outPos);
			Assert.Equal(new int[] { 35, 5 }, this.plotReport);
			this.fish.PlotTo(Out.M1, 5, 25);
			Assert.Equal(new int[] { 5, 25 }, this.plotReport);
		}

		[Fact]
		public void PlotterDrivesOnlyItsThreeOutputs()
		{
			// a step ends at R R R on the plotter's outputs, every other output keeps its bits
			this.fish.SetMotors(0xFFFF);
			this.fish.PlotDelta(Out.M3, 1, 1);
			// 0xFFFF with bits 4..9 cleared is 0xFC0F; 42 is binary 101010, so 42 << 4 sets each
			// of M3..M5 to 2.
			Assert.Equal(0xFC0F | 42 << 4, this.fish.Outputs);
			this.fish.SetMotors(0xFFFF);
			this.fish.PlotDelta(Out.M4, 1, 1);
			// M4 starts at bit 6, so bits 6..11 are cleared to 0xF03F and 42 is shifted by 6.
			Assert.Equal(0xF03F | 42 << 6, this.fish.Outputs);
		}

		[Fact]
		public void MovingOnClosedInterfaceThrows()
		{
			FishStep closed = new FishStep(new int[,] { { 1, 30 } });
			FishFaceException problem = Assert.Throws<FishFaceException>(() => closed.StepTo(Out.M1, 5));
			Assert.Equal("InterfaceProblem.StepTo", problem.Message);
		}
	}
}
