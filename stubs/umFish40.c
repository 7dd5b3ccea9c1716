/* Stand-in for the fischertechnik interface driver umFish40.dll and the interface behind it:
   a plotter wired the way FishStep drives one at MotNr 1. M1 is the common coil, M2 the X
   motor's coil, M3 the Y motor's coil; I1 is the X end switch, I5 the Y end switch.
   The interface answers on COM1 only. */

static int handle = -1;
/* each axis's position in quarter steps; home is at 0 or behind */
static int quarters[2] = { 40, 40 };

/* (M1, own output) with L = 01, R = 10: RR, LR, LL, RL are the quarter phases 0..3, -1 is off */
static int phase(int m1, int own)
{
	static const int phases[4] = { 2, 1, 3, 0 };
	if (m1 != 1 && m1 != 2 || own != 1 && own != 2)
	{
		return -1;
	}
	return phases[(m1 - 1) * 2 + own - 1];
}

int umOpenInterface(int ComNr)
{
	if (ComNr != 1)
	{
		return -1;
	}
	handle = 1;
	return handle;
}

int umCloseInterface(int Handle)
{
	if (Handle != handle || Handle < 0)
	{
		return -1;
	}
	handle = -1;
	return 0;
}

int umGetInput(int Handle, int InputNr)
{
	if (Handle != handle || Handle < 0)
	{
		return -1;
	}
	if (InputNr == 1 || InputNr == 5)
	{
		return quarters[InputNr / 5] <= 0;
	}
	return 0;
}

int umSetMotors(int Handle, int MotorStatus)
{
	int axis;
	if (Handle != handle || Handle < 0)
	{
		return -1;
	}
	for (axis = 0; axis < 2; axis++)
	{
		int to = phase(MotorStatus & 3, MotorStatus >> (axis + 1) * 2 & 3);
		/* the rotor follows a phase one quarter ahead or behind it */
		int step = (to - (quarters[axis] & 3) + 4) & 3;
		if (to >= 0 && step == 1)
		{
			quarters[axis]++;
		}
		if (to >= 0 && step == 3)
		{
			quarters[axis]--;
		}
	}
	return 0;
}
