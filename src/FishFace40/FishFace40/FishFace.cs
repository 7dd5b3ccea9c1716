/*
 * Wraps the umFish40.dll calls in methods that turn any negative native result into a
 * FishFaceException named after the method. OpenInterface stores the returned handle, every later
 * call passes it, and CloseInterface sets it back to -1. SetMotors writes the whole output word
 * and keeps a copy, so SetMotor can rewrite one motor's two-bit field and leave the rest as they
 * were.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace FishFace40
{
	public class FishFaceException : Exception
	{
		public FishFaceException(string Message) : base(Message)
		{
		}
	}

	public class FishFace
	{
		[DllImport("umFish40.dll")]
		private static extern int umOpenInterface(int ComNr);

		[DllImport("umFish40.dll")]
		private static extern int umCloseInterface(int Handle);

		[DllImport("umFish40.dll")]
		private static extern int umGetInput(int Handle, int InputNr);

		[DllImport("umFish40.dll")]
		private static extern int umSetMotors(int Handle, int MotorStatus);

		[DllImport("user32.dll")]
		protected static extern short GetAsyncKeyState(Keys vKey);

		private int Handle = -1;

		/// <summary>
		/// Changes only after umSetMotors succeeds, so a failed write leaves the last accepted word
		/// in place.
		/// </summary>
		private int outputs;

		public int Outputs
		{
			get
			{
				return this.outputs;
			}
		}

		public void OpenInterface(Port ComNr)
		{
			int handle = FishFace.umOpenInterface((int)ComNr);
			if (handle < 0)
			{
				throw new FishFaceException("InterfaceProblem.OpenInterface");
			}
			this.Handle = handle;
		}

		public void CloseInterface()
		{
			if (FishFace.umCloseInterface(this.Handle) < 0)
			{
				throw new FishFaceException("InterfaceProblem.CloseInterface");
			}
			this.Handle = -1;
		}

		public bool GetInput(int InputNr)
		{
			int input = FishFace.umGetInput(this.Handle, InputNr);
			if (input < 0)
			{
				throw new FishFaceException("InterfaceProblem.GetInput");
			}
			return input == 1;
		}

		public void SetMotors(int MotorStatus)
		{
			if (FishFace.umSetMotors(this.Handle, MotorStatus) < 0)
			{
				throw new FishFaceException("InterfaceProblem.SetMotors");
			}
			this.outputs = MotorStatus;
		}

		public void SetMotor(int MotNr, int Direction)
		{
			// Each motor owns two bits. For example, with outputs 0xFF, MotNr 3 and Direction 1,
			// shift is 4. Clearing bits 4–5 gives 0xCF, and ORing in 0x10 gives 0xDF.
			int shift = (MotNr - 1) * 2;
			this.SetMotors((this.outputs & ~(3 << shift)) | Direction << shift);
		}

		public void ClearMotors()
		{
			this.SetMotors(0);
		}

		public void Pause(int mSek)
		{
			Thread.Sleep(mSek);
		}
	}
}
