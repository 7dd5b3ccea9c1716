/*
 * Shared value types for the interface library: a device description record, plus enums for input
 * and output numbers, serial ports, motor direction, speed, infrared codes and keys, and interface
 * type codes. Several enums give more than one name to the same value.
 */
using System;
using System.Runtime.InteropServices;

namespace FishFace40
{
	public struct DeviceData
	{
		public string Name;

		public int Type;

		public int SerialNr;

		public string Firmware;
	}

	public enum Wait
	{
		Ende,
		Time,
		NotHalt,
		ESC
	}

	/// <summary>
	/// Numbering restarts at 1 for each input family: A1, AX, D1 and I1 are all 1, and I1..I32 run
	/// from 1 to 32.
	/// </summary>
	public enum Inp
	{
		A1 = 1,
		A2,
		AV,
		AZ,
		AX = 1,
		AY = 2,
		AXS1,
		AXS2,
		AXS3,
		D1 = 1,
		D2,
		I1 = 1,
		I2,
		I3,
		I4,
		I5,
		I6,
		I7,
		I8,
		I9,
		I10,
		I11,
		I12,
		I13,
		I14,
		I15,
		I16,
		I17,
		I18,
		I19,
		I20,
		I21,
		I22,
		I23,
		I24,
		I25,
		I26,
		I27,
		I28,
		I29,
		I30,
		I31,
		I32
	}

	/// <summary>
	/// M and O numbers overlap, so M1 and O1 are both 1; FishStep casts these to int motor numbers.
	/// </summary>
	public enum Out
	{
		M1 = 1,
		M2,
		M3,
		M4,
		M5,
		M6,
		M7,
		M8,
		M9,
		M10,
		M11,
		M12,
		M13,
		M14,
		M15,
		M16,
		O1 = 1,
		O2,
		O3,
		O4,
		O5,
		O6,
		O7,
		O8,
		O9,
		O10,
		O11,
		O12,
		O13,
		O14,
		O15,
		O16,
		O17,
		O18,
		O19,
		O20,
		O21,
		O22,
		O23,
		O24,
		O25,
		O26,
		O27,
		O28,
		O29,
		O30,
		O31,
		O32
	}

	public enum Port
	{
		COM1 = 1,
		COM2,
		COM3,
		COM4
	}

	/// <summary>
	/// Off is 0, On and Left are 1, Right is 2.
	/// </summary>
	public enum Dir
	{
		Aus,
		Off = 0,
		Ein,
		On = 1,
		Links = 1,
		Left = 1,
		Rechts,
		Right = 2
	}

	/// <summary>
	/// Eight levels 0..7, with Half at 4 and Full at 7.
	/// </summary>
	public enum Speed
	{
		Off,
		L1,
		L2,
		L3,
		Half,
		L5,
		L6,
		Full = 7
	}

	public enum IRCode
	{
		All,
		Code1,
		Code2
	}

	public enum IFTypen
	{
		ftROBO_first_USB = 0,
		ftIntelligent_IF = 10,
		ftIntelligent_IF_Slave = 20,
		ftROBO_IF_IIM = 50,
		ftROBO_IF_USB = 60,
		ftROBO_IF_COM = 70,
		rfROBO_IF_Over_RF = 80,
		ftROBO_IO_Extension = 90,
		ftROBO_RF_Datalink = 110
	}

	public enum IRKeys
	{
		M3R = 1,
		M3L,
		M1,
		M2,
		M3,
		Code2,
		M1BW,
		M1FW,
		M2L,
		M2R,
		Code1
	}
}
