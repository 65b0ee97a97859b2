/*
 * Describes, field for field, the drive identification block that SendCmdOutParams carries in its
 * bBuffer field, so the marshaller can copy it into managed fields. Pack=1 stops any padding from
 * being inserted, and the ByValArray sizes fix the inline array lengths, so the marshaled struct
 * totals 258 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace ET
{
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	internal struct IdSector
	{
		public UInt16  wGenConfig;
		public UInt16  wNumCyls;
		public UInt16  wReserved;
		public UInt16  wNumHeads;
		public UInt16  wBytesPerTrack;
		public UInt16  wBytesPerSector;
		public UInt16  wSectorsPerTrack;
		public UInt16  wVendorUnique1;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=3)]
		public UInt16 []  wVendorUnique2;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=20)]
		public byte [] sSerialNumber;
		public UInt16  wBufferType;
		public UInt16  wBufferSize;
		public UInt16  wECCSize;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=8)]
		public byte [] sFirmwareRev;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=40)]
		public byte [] sModelNumber;
		public UInt16  wMoreVendorUnique;
		public UInt16  wDoubleWordIO;
		public UInt16  wCapabilities;
		public UInt16  wReserved1;
		public UInt16  wPIOTiming;
		public UInt16  wDMATiming;
		public UInt16  wBS;
		public UInt16  wNumCurrentCyls;
		public UInt16  wNumCurrentHeads;
		public UInt16  wNumCurrentSectorsPerTrack;
		public UInt32  ulCurrentSectorCapacity;
		public UInt16  wMultSectorStuff;
		/// <summary>
		/// With Pack=1 this 32-bit field starts at byte offset 122, which is not a multiple of 4,
		/// and no padding is added before it.
		/// </summary>
		public UInt32  ulTotalAddressableSectors;
		public UInt16  wSingleWordDMA;
		public UInt16  wMultiWordDMA;
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=128)]
		public byte [] bReserved;
	}
}
