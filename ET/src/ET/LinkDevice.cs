using System;
using System.Runtime.InteropServices;

namespace ET
{
	#region Structure
	
	/// <summary>
	/// With Pack=1 this is 33 bytes. bBuffer marks where input data starts, and data longer than
	/// one byte runs past the end of this struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	internal struct SendCmdInParams      // when used in SendCmdOutParams
	{
		public uint   cBufferSize;       // buffer size in bytes
		public IdeRegs  irDriveRegs;        // structure with drive register values
		public byte    bDriveNumber;       // physical drive number to send command to
					                        //  (0,1,2,3).
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=3)]
		public byte [] bReserved;			// for a future feature.
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=4)]
		public uint [] dwReserved; 			// for a future feature.
		public byte bBuffer;				// input buffer.
	}

	/// <summary>
	/// The layout is 4 + 12 + 258 = 274 bytes. Identify data lands directly in bBuffer, so
	/// IdSector's layout fixes every offset after byte 16.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	internal struct SendCmdOutParams
	{
		public uint cBufferSize;
		public DriverStatus DriverStatus;
		public IdSector bBuffer;
	}
	
	/// <summary>
	/// These are eight one-byte registers in this fixed order, 8 bytes in total.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	internal struct IdeRegs
	{
		public byte bFeaturesReg;     // used for specifying SMART "commands".
		public byte bSectorCountReg;  // IDE sector count register
		public byte bSectorNumberReg; // IDE sector number register
		public byte bCylLowReg;       // IDE low order cylinder value
		public byte bCylHighReg;      // IDE high order cylinder value
		public byte bDriveHeadReg;    // IDE drive/head register
		public byte bCommandReg;      // Actual IDE command.
		public byte bReserved;        // reserved for future use.  Must be zero.
	}

	/// <summary>
	/// This is 24 bytes: four single bytes, one uint, then four reserved uints.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	internal struct GetVersionOutParams
	{
		public byte  bVersion;      // Binary driver version.
		public byte  bRevision;     // Binary driver revision.
		public byte  bReserved;     // Not used.
		public byte  bIDEDeviceMap; // Bit map of IDE devices.
		public uint fCapabilities; // Bit mapped field of driver capabilities.
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=4)]
		public uint [] dwReserved; 	// For future use.
	}

	/// <summary>
	/// This is 12 bytes with Pack=1, and it sits between cBufferSize and the data in
	/// SendCmdOutParams.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,Pack=1)]
	internal struct DriverStatus
	{
		// error code from driver,
		// or 0 if no error.
		public byte bDriverError;
		// Contents of IDE _Error register 
		// _after_ Read/Write command. (IDE)
		// Contents of SCSI _Sense Key_ (SCSI).
		public byte bIDEStatus;
		// 2 bytes Reserved.
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=2)]
		public byte [] bReserved;
		// 2 UInt32's Reserved.
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=2)]
		public uint [] dwReserved;
	}
	
	#endregion
	
	/// <summary>
	/// Serializable lets instances be copied by value through serialization.
	/// </summary>
	[Serializable]
	public struct HardDiskInfo
	{
		public String  ModuleNumber;        /* Hard disk module number*/
		public String  Firmware;            /* hard disk firmware version*/
		public String  SerialNumber;        /* Hard disk serial number*/
		public UInt32 Capacity;            /* Hard disk capacity*/
	}
}

#region Internal
/// <summary>
/// There is no StructLayout attribute, but C# structs default to sequential layout. It holds eight
/// uints in 32 bytes, each capped at 4,294,967,295.
/// </summary>
public struct MEMORY_INFO {
	public uint dwLength;     		/* 記憶體資訊結構的長度 */
	public uint dwMemoryLoad;  	    /* 使用中的記憶體百分比 */	
	public uint dwTotalPhys;  	    /* 實體記憶體的總容量 */	
	public uint dwAvailPhys;		/* 可使用的實體記憶體大小 */
	public uint dwTotalPageFile;	/* 頁的總數 */
	public uint dwAvailPageFile;    /* 可用的頁數 */
	public uint dwTotalVirtual;     /* 虛擬記憶體的總量 */
	public uint dwAvailVirtual;	    /* 可使用的虛擬記憶體量 */
}
#endregion
