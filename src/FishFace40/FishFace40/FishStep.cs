/*
 * Drives stepper motors on a FishFace interface, either one axis at a time by position or two axes
 * together as a plotter. Each move is built from timed coil pattern sequences, and positions exist
 * only as the counters in MotCntl, which are never read back from the hardware. Those counters
 * mean something only after StepHome or PlotHome has zeroed them against the end switches.
 * StepTo/StepDelta and PlotTo/PlotDelta update the same counters, stop early on Escape or a limit,
 * and raise StepChange or PlotChange every ten steps plus once at a normal finish. Interface
 * failures are rethrown as a FishFaceException carrying the name of the public operation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FishFace40
{
	public class FishStep : FishFace
	{
		/// <summary>
		/// Names of coil patterns for Zyklus; each member's numeric value is its index into
		/// BefMaske, so the member order must match that table.
		/// </summary>
		private enum MotS
		{
			MotLLL,
			MotLLR,
			MotLRL,
			MotLRR,
			MotRLL,
			MotRLR,
			MotRRL,
			MotRRR
		}

		/// <summary>
		/// Per-axis state: maxPos is the upper limit set by the constructor, actPos the counted
		/// position, and outPos whether the last range check found actPos outside 0..maxPos.
		/// </summary>
		public struct MotWerte
		{
			public int maxPos;

			public int actPos;

			public bool outPos;
		}

		public delegate void PlotDelegate(object sender, int MotNr, int Xact, int Yact);

		public delegate void StepDelegate(object sender, int MotNr, int ActPosition);

		/// <summary>
		/// Indexed by motor number minus one. For plotting, motor MotNr keeps its X axis at MotNr-1
		/// and its Y axis two entries higher at MotNr+1; MotNr 1 uses entries 0 and 2.
		/// </summary>
		public FishStep.MotWerte[] MotCntl;

		private int MotAnz;

		/// <summary>
		/// Indexed by MotNr-1 and ANDed with the current outputs in Zyklus, so every output outside
		/// this motor's field is kept; only MotNr 1..5 have an entry.
		/// </summary>
		private int[] MotMaske = new int[]
		{
			65472,
			65283,
			64527,
			61503,
			49407
		};

		/// <summary>
		/// Bit pattern for each MotS member, moved into place by MotShift before it is written.
		/// </summary>
		private int[] BefMaske = new int[]
		{
			21,
			37,
			25,
			41,
			22,
			38,
			26,
			42
		};

		/// <summary>
		/// Two bits per motor number: MotNr 3 shifts a pattern left by 4.
		/// </summary>
		private int[] MotShift = new int[]
		{
			0,
			2,
			4,
			6,
			8
		};

		/// <summary>
		/// X end-switch input is 2*MotNr-1: MotNr 1 reads input 1 and MotNr 3 reads input 5.
		/// </summary>
		private int EndNrX(int MotNr)
		{
			return (MotNr - 1) * 2 + 1;
		}

		/// <summary>
		/// Y end switch is the X switch of motor MotNr+2, which matches the Y entry
		/// MotCntl[MotNr+1]; MotNr 1 reads input 5.
		/// </summary>
		private int EndNrY(int MotNr)
		{
			return (MotNr + 1) * 2 + 1;
		}

		private int Xmax(int MotNr)
		{
			return this.MotCntl[MotNr - 1].maxPos;
		}

		private int Ymax(int MotNr)
		{
			return this.MotCntl[MotNr + 1].maxPos;
		}

		private int Xact(int MotNr)
		{
			return this.MotCntl[MotNr - 1].actPos;
		}

		private int Yact(int MotNr)
		{
			return this.MotCntl[MotNr + 1].actPos;
		}

		private bool Xout(int MotNr)
		{
			return this.MotCntl[MotNr - 1].outPos;
		}

		private bool Yout(int MotNr)
		{
			return this.MotCntl[MotNr + 1].outPos;
		}

		/// <summary>
		/// Post-increment, so the old position is returned; callers here ignore the value.
		/// </summary>
		private int XactInc(int MotNr)
		{
			return this.MotCntl[MotNr - 1].actPos++;
		}

		private int XactDec(int MotNr)
		{
			return this.MotCntl[MotNr - 1].actPos--;
		}

		private int YactInc(int MotNr)
		{
			return this.MotCntl[MotNr + 1].actPos++;
		}

		private int YactDec(int MotNr)
		{
			return this.MotCntl[MotNr + 1].actPos--;
		}

		public event FishStep.StepDelegate StepChange;

		public event FishStep.PlotDelegate PlotChange;

		/// <summary>
		/// Each MotList row is (motor number, maximum position), and the array holds twice as many
		/// entries as there are rows. Motors that are not listed keep maxPos 0. For example, a row
		/// {1, 200} gives entry 0 a maxPos of 200.
		/// </summary>
		public FishStep(int[,] MotList)
		{
			this.MotAnz = MotList.GetLength(0);
			this.MotCntl = new FishStep.MotWerte[this.MotAnz * 2];
			for (int i = 0; i < this.MotAnz; i++)
			{
				this.MotCntl[MotList[i, 0] - 1].maxPos = MotList[i, 1];
			}
		}

		/// <summary>
		/// One step: writes 1, 1, 2, 2 alternately to outputs MotNr and MotNr+1, pausing 10 after
		/// each write. LinksDreh swaps the two values written to MotNr, so the stepper turns the
		/// other way.
		/// </summary>
		private void RechtsDreh(int MotNr)
		{
			this.SetMotor(MotNr, 1);
			base.Pause(10);
			this.SetMotor(MotNr + 1, 1);
			base.Pause(10);
			this.SetMotor(MotNr, 2);
			base.Pause(10);
			this.SetMotor(MotNr + 1, 2);
			base.Pause(10);
		}

		private void LinksDreh(int MotNr)
		{
			this.SetMotor(MotNr, 2);
			base.Pause(10);
			this.SetMotor(MotNr + 1, 1);
			base.Pause(10);
			this.SetMotor(MotNr, 1);
			base.Pause(10);
			this.SetMotor(MotNr + 1, 2);
			base.Pause(10);
		}

		public void StepHome(Out MotNr)
		{
			this.StepHome((int)MotNr);
		}

		/// <summary>
		/// Steps left until the X end switch closes, then makes that spot position 0 and clears the
		/// out flag. Escape returns and leaves both values untouched.
		/// </summary>
		public void StepHome(int MotNr)
		{
			try
			{
				while (!base.GetInput(this.EndNrX(MotNr)))
				{
					if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
					{
						return;
					}
					this.LinksDreh(MotNr);
				}
				this.MotCntl[MotNr - 1].actPos = 0;
				this.MotCntl[MotNr - 1].outPos = false;
			}
			catch (FishFaceException)
			{
				throw new FishFaceException("InterfaceProblem.MoveHome");
			}
		}

		public void StepTo(Out MotNr, int Xabs)
		{
			this.StepTo((int)MotNr, Xabs);
		}

		/// <summary>
		/// Upward moves stop when the count reaches maxPos, and downward moves stop when the end
		/// switch closes; both also stop on Escape. These early returns skip the final StepChange.
		/// If Xabs equals the current count, the downward branch runs no step and only raises the
		/// final event. With maxPos 100, Xact 95 and Xabs 120, the motor steps to 100 and returns.
		/// </summary>
		public void StepTo(int MotNr, int Xabs)
		{
			try
			{
				int stepCount = 0;
				if (Xabs > this.Xact(MotNr))
				{
					while (this.Xact(MotNr) < Xabs)
					{
						this.RechtsDreh(MotNr);
						this.XactInc(MotNr);
						// Checked after the step, so the count can reach maxPos but never pass it;
						// with maxPos 0 the first step already returns.
						if (this.Xact(MotNr) >= this.MotCntl[MotNr - 1].maxPos)
						{
							return;
						}
						if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
						{
							return;
						}
						stepCount++;
						// Reports every tenth step; the counter restarts after each report.
						if (this.StepChange != null && stepCount == 10)
						{
							stepCount = 0;
							this.StepChange(this, MotNr, this.Xact(MotNr));
						}
					}
				}
				else
				{
					while (this.Xact(MotNr) > Xabs)
					{
						this.LinksDreh(MotNr);
						this.XactDec(MotNr);
						// On this branch the limit is the switch, not count 0, and the count is
						// left as it is; only StepHome sets it to 0.
						if (base.GetInput(this.EndNrX(MotNr)))
						{
							return;
						}
						if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
						{
							return;
						}
						stepCount++;
						if (this.StepChange != null && stepCount == 10)
						{
							stepCount = 0;
							this.StepChange(this, MotNr, this.Xact(MotNr));
						}
					}
				}
				if (this.StepChange != null)
				{
					this.StepChange(this, MotNr, this.Xact(MotNr));
				}
			}
			catch (FishFaceException)
			{
				throw new FishFaceException("InterfaceProblem.StepTo");
			}
		}

		public void StepDelta(Out MotNr, int Xrel)
		{
			this.StepDelta((int)MotNr, Xrel);
		}

		/// <summary>
		/// The target is computed from the current count, so Xrel -5 at 20 goes to 15, under the
		/// same limits as StepTo.
		/// </summary>
		public void StepDelta(int MotNr, int Xrel)
		{
			try
			{
				this.StepTo(MotNr, this.Xact(MotNr) + Xrel);
			}
			catch (FishFaceException)
			{
				throw new FishFaceException("InterfaceProblem.StepDelta");
			}
		}

		/// <summary>
		/// Recomputes both out flags of the pair: an axis is out when its count is below 0 or above
		/// its maxPos. With maxPos 100, a count of 100 is in, while 101 and -1 are out.
		/// </summary>
		private void BereichsLimit(int MotNr)
		{
			if (this.Xout(MotNr) || this.Yout(MotNr))
			{
				this.MotCntl[MotNr - 1].outPos = (this.Xact(MotNr) < 0 || this.Xact(MotNr) > this.Xmax(MotNr));
				this.MotCntl[MotNr + 1].outPos = (this.Yact(MotNr) < 0 || this.Yact(MotNr) > this.Ymax(MotNr));
				if (this.Xout(MotNr))
				{
					return;
				}
				if (this.Yout(MotNr))
				{
					return;
				}
			}
			else
			{
				this.MotCntl[MotNr - 1].outPos = (this.Xact(MotNr) < 0 || this.Xact(MotNr) > this.Xmax(MotNr));
				this.MotCntl[MotNr + 1].outPos = (this.Yact(MotNr) < 0 || this.Yact(MotNr) > this.Ymax(MotNr));
			}
		}

		/// <summary>
		/// A closed switch only counts while its axis is away from 0, so a move that starts at the
		/// zero point is not stopped.
		/// </summary>
		private bool Endtaster(int MotNr)
		{
			return (base.GetInput(this.EndNrX(MotNr)) && this.Xact(MotNr) != 0) || (base.GetInput(this.EndNrY(MotNr)) && this.Yact(MotNr) != 0);
		}

		/// <summary>
		/// For each pattern in order, keeps the outputs outside this motor's field, ORs in the
		/// shifted pattern and pauses 10; with MotNr 2 each pattern moves left by 2. Counters are
		/// not touched.
		/// </summary>
		private void Zyklus(int MotNr, params FishStep.MotS[] Befehle)
		{
			foreach (FishStep.MotS befehl in Befehle)
			{
				int motors = base.Outputs & this.MotMaske[MotNr - 1];
				base.SetMotors(motors | this.BefMaske[(int)befehl] << this.MotShift[MotNr - 1]);
				base.Pause(10);
			}
		}

		/// <summary>
		/// The count changes first and is checked afterwards. A step that would leave 0..maxPos
		/// sends no pattern, but the counter keeps the out-of-range value and outPos stays set
		/// until a later step comes back in range.
		/// </summary>
		private void XMinusSchritt(int MotNr)
		{
			this.XactDec(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Xout(MotNr))
			{
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotRLR,
				FishStep.MotS.MotLLR,
				FishStep.MotS.MotLRR,
				FishStep.MotS.MotRRR
			});
		}

		private void XPlusSchritt(int MotNr)
		{
			this.XactInc(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Xout(MotNr))
			{
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotLRR,
				FishStep.MotS.MotLLR,
				FishStep.MotS.MotRLR,
				FishStep.MotS.MotRRR
			});
		}

		/// <summary>
		/// Counts both axes first. If one axis would leave its range, the other axis's count is
		/// undone and a single step is taken on that axis instead, while the leaving axis keeps its
		/// out-of-range count. X is checked before Y.
		/// </summary>
		private void XpYpDiagonale(int MotNr)
		{
			this.XactInc(MotNr);
			this.YactInc(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Xout(MotNr))
			{
				this.YactDec(MotNr);
				this.YPlusSchritt(MotNr);
				return;
			}
			if (this.Yout(MotNr))
			{
				this.XactDec(MotNr);
				this.XPlusSchritt(MotNr);
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotLRR,
				FishStep.MotS.MotLLL,
				FishStep.MotS.MotRLL,
				FishStep.MotS.MotRRR
			});
		}

		/// <summary>
		/// Same fallback rule as XpYpDiagonale; this sequence has five patterns.
		/// </summary>
		private void XpYmDiagonale(int MotNr)
		{
			this.XactInc(MotNr);
			this.YactDec(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Xout(MotNr))
			{
				this.YactInc(MotNr);
				this.YMinusSchritt(MotNr);
				return;
			}
			if (this.Yout(MotNr))
			{
				this.XactDec(MotNr);
				this.XPlusSchritt(MotNr);
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotRRL,
				FishStep.MotS.MotLRL,
				FishStep.MotS.MotLLR,
				FishStep.MotS.MotRLR,
				FishStep.MotS.MotRRR
			});
		}

		private void XmYmDiagonale(int MotNr)
		{
			this.XactDec(MotNr);
			this.YactDec(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Xout(MotNr))
			{
				this.YactInc(MotNr);
				this.YMinusSchritt(MotNr);
				return;
			}
			if (this.Yout(MotNr))
			{
				this.XactInc(MotNr);
				this.XMinusSchritt(MotNr);
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotRLL,
				FishStep.MotS.MotLLL,
				FishStep.MotS.MotLRR,
				FishStep.MotS.MotRRR
			});
		}

		private void XmYpDiagonale(int MotNr)
		{
			this.XactDec(MotNr);
			this.YactInc(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Xout(MotNr))
			{
				this.YactDec(MotNr);
				this.YPlusSchritt(MotNr);
				return;
			}
			if (this.Yout(MotNr))
			{
				this.XactInc(MotNr);
				this.XMinusSchritt(MotNr);
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotRLR,
				FishStep.MotS.MotLLR,
				FishStep.MotS.MotLRL,
				FishStep.MotS.MotRRL,
				FishStep.MotS.MotRRR
			});
		}

		/// <summary>
		/// Y counterpart of XMinusSchritt, with the same count-then-check rule.
		/// </summary>
		private void YMinusSchritt(int MotNr)
		{
			this.YactDec(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Yout(MotNr))
			{
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotRRL,
				FishStep.MotS.MotLRL,
				FishStep.MotS.MotLRR,
				FishStep.MotS.MotRRR
			});
		}

		private void YPlusSchritt(int MotNr)
		{
			this.YactInc(MotNr);
			this.BereichsLimit(MotNr);
			if (this.Yout(MotNr))
			{
				return;
			}
			this.Zyklus(MotNr, new FishStep.MotS[]
			{
				FishStep.MotS.MotLRR,
				FishStep.MotS.MotLRL,
				FishStep.MotS.MotRRL,
				FishStep.MotS.MotRRR
			});
		}

		public void PlotHome(Out MotNr)
		{
			this.PlotHome((int)MotNr);
		}

		/// <summary>
		/// With flags cleared and motors off, moves diagonally until either end switch closes. It
		/// then drives X until its switch closes and back until it opens, does the same for Y, and
		/// takes two diagonal steps before zeroing both counts. Escape returns before zeroing, and
		/// the back-off loops don't read Escape.
		/// </summary>
		public void PlotHome(int MotNr)
		{
			try
			{
				this.MotCntl[MotNr - 1].outPos = false;
				this.MotCntl[MotNr + 1].outPos = false;
				this.ClearMotors();
				while (!base.GetInput(this.EndNrX(MotNr)) && !base.GetInput(this.EndNrY(MotNr)))
				{
					if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
					{
						return;
					}
					this.Zyklus(MotNr, new FishStep.MotS[]
					{
						FishStep.MotS.MotRLL,
						FishStep.MotS.MotLLL,
						FishStep.MotS.MotLRR,
						FishStep.MotS.MotRRR
					});
				}
				while (!base.GetInput(this.EndNrX(MotNr)))
				{
					if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
					{
						return;
					}
					this.Zyklus(MotNr, new FishStep.MotS[]
					{
						FishStep.MotS.MotRLR,
						FishStep.MotS.MotLLR,
						FishStep.MotS.MotLRR,
						FishStep.MotS.MotRRR
					});
				}
				while (base.GetInput(this.EndNrX(MotNr)))
				{
					this.Zyklus(MotNr, new FishStep.MotS[]
					{
						FishStep.MotS.MotLRR,
						FishStep.MotS.MotLLR,
						FishStep.MotS.MotRLR,
						FishStep.MotS.MotRRR
					});
				}
				while (!base.GetInput(this.EndNrY(MotNr)))
				{
					if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
					{
						return;
					}
					this.Zyklus(MotNr, new FishStep.MotS[]
					{
						FishStep.MotS.MotRRL,
						FishStep.MotS.MotLRL,
						FishStep.MotS.MotLRR,
						FishStep.MotS.MotRRR
					});
				}
				while (base.GetInput(this.EndNrY(MotNr)))
				{
					this.Zyklus(MotNr, new FishStep.MotS[]
					{
						FishStep.MotS.MotLRR,
						FishStep.MotS.MotLRL,
						FishStep.MotS.MotRRL,
						FishStep.MotS.MotRRR
					});
				}
				// The counts these steps change are overwritten just below, so the zero point lies
				// two diagonal steps from the switch edges.
				this.XpYpDiagonale(MotNr);
				this.XpYpDiagonale(MotNr);
				this.MotCntl[MotNr - 1].actPos = 0;
				this.MotCntl[MotNr + 1].actPos = 0;
			}
			catch (FishFaceException)
			{
				throw new FishFaceException("InterfaceProblem.PlotHome");
			}
		}

		public void PlotDelta(Out MotNr, int Xrel, int Yrel)
		{
			this.PlotDelta((int)MotNr, Xrel, Yrel);
		}

		/// <summary>
		/// Plots a straight line with an error term: each pass picks the X step, Y step or diagonal
		/// whose new deviation is smallest in absolute value, and ties go to the later choice. For
		/// Xrel 3 and Yrel 1 the passes are X (deviation 1), diagonal (-1), then X (0). The signs
		/// of Xrel and Yrel only choose direction.
		/// </summary>
		public void PlotDelta(int MotNr, int Xrel, int Yrel)
		{
			try
			{
				int xSteps = Math.Abs(Xrel);
				int ySteps = Math.Abs(Yrel);
				int xDone = 0;
				int yDone = 0;
				int deviation = 0;
				int stepCount = 0;
				// Counts passes, not movement: a step refused as out of range still counts, so the
				// loop can end at a limit.
				while (xDone != xSteps || yDone != ySteps)
				{
					if (FishFace.GetAsyncKeyState(Keys.Escape) != 0)
					{
						return;
					}
					// Stopping here or on Escape skips the final PlotChange.
					if (this.Endtaster(MotNr))
					{
						return;
					}
					// X-only error against diagonal error.
					if (Math.Abs(deviation + ySteps) < Math.Abs(deviation + ySteps - xSteps))
					{
						if (Xrel > 0)
						{
							this.XPlusSchritt(MotNr);
						}
						else
						{
							this.XMinusSchritt(MotNr);
						}
						xDone++;
						deviation += ySteps;
					}
					else
					{
						// Y-only error against diagonal error.
						if (Math.Abs(deviation - xSteps) < Math.Abs(deviation + ySteps - xSteps))
						{
							if (Yrel > 0)
							{
								this.YPlusSchritt(MotNr);
							}
							else
							{
								this.YMinusSchritt(MotNr);
							}
							yDone++;
							deviation -= xSteps;
						}
						else
						{
							if (Xrel > 0)
							{
								if (Yrel > 0)
								{
									this.XpYpDiagonale(MotNr);
								}
								else
								{
									this.XpYmDiagonale(MotNr);
								}
							}
							else
							{
								if (Yrel > 0)
								{
									this.XmYpDiagonale(MotNr);
								}
								else
								{
									this.XmYmDiagonale(MotNr);
								}
							}
							xDone++;
							yDone++;
							deviation += ySteps - xSteps;
						}
					}
					stepCount++;
					if (this.PlotChange != null && stepCount == 10)
					{
						stepCount = 0;
						this.PlotChange(this, MotNr, this.Xact(MotNr), this.Yact(MotNr));
					}
				}
				if (this.PlotChange != null)
				{
					this.PlotChange(this, MotNr, this.Xact(MotNr), this.Yact(MotNr));
				}
			}
			catch (FishFaceException)
			{
				throw new FishFaceException("InterfaceProblem.PlotDelta");
			}
		}

		public void PlotTo(Out MotNr, int Xabs, int Yabs)
		{
			this.PlotTo((int)MotNr, Xabs, Yabs);
		}

		public void PlotTo(int MotNr, int Xabs, int Yabs)
		{
			try
			{
				// The absolute target becomes a delta from the current counts: going from (10,4)
				// to (13,5) plots (3,1).
				this.PlotDelta(MotNr, Xabs - this.Xact(MotNr), Yabs - this.Yact(MotNr));
			}
			catch (FishFaceException)
			{
				throw new FishFaceException("InterfaceProblem.PlotTo");
			}
		}
	}
}
