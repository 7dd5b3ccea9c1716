/*
 * Shows the order of calls: build a FishStep, attach console handlers to its StepChange and
 * PlotChange events, open the interface on COM1, run plotter and then stepper moves on M1, and
 * close the interface.
 */
using System;
using FishFace40;

namespace Example
{
	public class Program
	{
		public static void Main()
		{
			FishStep fish = new FishStep(new int[,] { { 1, 200 }, { 3, 150 } });
			fish.StepChange += (sender, MotNr, ActPosition) => Console.WriteLine("Step M{0}: {1}", MotNr, ActPosition);
			fish.PlotChange += (sender, MotNr, Xact, Yact) => Console.WriteLine("Plot M{0}: {1}, {2}", MotNr, Xact, Yact);
			fish.OpenInterface(Port.COM1);
			fish.PlotHome(Out.M1);
			fish.PlotTo(Out.M1, 40, 30);
			fish.PlotDelta(Out.M1, -20, 10);
			fish.PlotTo(Out.M1, 5, 5);
			fish.StepHome(Out.M1);
			fish.StepTo(Out.M1, 50);
			fish.StepDelta(Out.M1, -20);
			fish.CloseInterface();
		}
	}
}
