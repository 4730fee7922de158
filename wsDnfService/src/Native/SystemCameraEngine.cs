/*
 * Enables or disables camera devices through SetupAPI. Disable and Enable both go through
 * ChangeCameraState, which first lists present devices of the camera class as friendly-name and
 * instance-ID pairs. For each pair it then scans every installed device and applies a
 * class-install property change to the first device whose instance ID, description or hardware IDs
 * satisfy a match on that instance ID. Each routine opens its own device information set and
 * destroys it before returning, so no handle is kept between calls. Failures never reach callers,
 * because the top-level call swallows every exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace wsDnfService.Native
{
	public class SystemCameraEngine {
		/// <summary>
		/// Install function code put in the class-install header so that SetupDiChangeState
		/// performs a property change; StateChange then selects enable (1) or disable (2).
		/// </summary>
		private const uint DIF_PROPERTYCHANGE = 18U;
		private const uint DICS_DISABLE = 2U;
		private const uint DICS_ENABLE = 1U;
		//
		//Summary:
		//     ' Device information set is a global state change
		private const uint DICS_FLAG_GLOBAL = 1U;
		//
		//Summary:
		//     ' Return only devices that are currently present in a system.
		private const uint DIGCF_PRESENT = 2U;
		//
		//Summary:
		//     ' Return list of installed devices for ALL device setup classes or all device
		//interface classes
		private const uint DIGCF_ALLCLASSES = 4U;
		//
		//Summary:
		//     ' The data is invalid
		private const uint ERROR_INVALID_DATA = 13U;
		//
		//Summary:
		//     ' No more items are available
		private const uint ERROR_NO_MORE_ITEMS = 259U;
		//
		//Summary:
		//     ' Element not found
		private const uint ERROR_ELEMENT_NOT_FOUND = 1168U;
		/// <summary>
		/// Static property keys that every constructor call fills in; both share one format GUID
		/// and differ only in pid, 2 for the description and 3 for hardware IDs.
		/// </summary>
		private static DEVPROPKEY DEVPKEY_Device_DeviceDesc;
		//
		//Summary:
		//     ' DEVPKEY_Device_HardwareIds from devpkey.h 
		private static DEVPROPKEY DEVPKEY_Device_HardwareIds;

		public const int CM_DEVCAP_HARDWAREDISABLED = 256;
		//
		//Summary:
		//     ' Return devices that support device interfaces For the specifIed device interface
		//classes.
		public const int DIGCF_DEVICEINTERFACE = 16;
		public const int ERROR_INSUFFICIENT_BUFFER = 122;
		/// <summary>
		/// Property codes passed as uint to the registry-property reads in ReturnDevices and the
		/// toggle loop; they equal the enum members of the same names.
		/// </summary>
		public const int SPDRP_DEVICEDESC = 0;
		public const int SPDRP_FRIENDLYNAME = 12;
		public const int SPDRP_LOCATION_INFORMATION = 13;
		/// <summary>
		/// Packing applied to SP_DEVINFO_DATA below.
		/// </summary>
		public const int PACK_SIZE = 1;
		private const int CR_SUCCESS = 0;
		private const int CM_PROB_DISABLED = 22;
		private const int CM_PROB_HARDWARE_DISABLED = 29;

		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		/// <summary>
		/// Class filter handed by reference to ReturnDevices; because it is not empty, that method
		/// takes the DIGCF_PRESENT branch and lists only devices currently attached.
		/// </summary>
		public Guid GUID_Camera_Device = new Guid("ca3e7ab9-b4c3-4ae6-8251-579ef933890f");

		/// <summary>
		/// Wide-character form used by the toggle routine with an empty class GUID and
		/// DIGCF_ALLCLASSES, so the set spans every installed device class.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern IntPtr SetupDiGetClassDevsW([In] ref Guid ClassGuid, [MarshalAs(UnmanagedType.LPWStr)] string Enumerator, IntPtr parent, uint flags);

		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiDestroyDeviceInfoList(IntPtr handle);
		/// <summary>
		/// Overload taking a uint index and an out struct, used by the toggle loop; the Int32 and
		/// ref overload below serves ReturnDevices.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, out SP_DEVINFO_DATA deviceInfoData);
		/// <summary>
		/// Attaches the property-change parameters to the device so that the following
		/// SetupDiChangeState call applies them.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA deviceInfoData, [In] ref SP_PROPCHANGE_PARAMS classInstallParams, uint ClassInstallParamsSize);
		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiChangeState(IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA deviceInfoData);
		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiGetDevicePropertyW(IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA DeviceInfoData, [In] ref DEVPROPKEY propertyKey, out uint propertyType, IntPtr propertyBuffer, uint propertyBufferSize, out uint requiredSize, uint flags);
		/// <summary>
		/// Raw-buffer form used by GetStringPropertyForDevice; it reports the registry type and the
		/// number of bytes the value needs.
		/// </summary>
		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiGetDeviceRegistryPropertyW(IntPtr DeviceInfoSet, [In] ref SP_DEVINFO_DATA DeviceInfoData, uint Property, out uint PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize);
		/// <summary>
		/// Byte-array overload that returns the registry type; getDWORDProp reads a four-byte value
		/// through it.
		/// </summary>
		[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryProperty", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, IntPtr propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);
		[DllImport("shell32")]
		private static extern bool IsUserAnAdmin();
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool SetupDiGetDeviceProperty([In()] IntPtr hDevInfo, [In()] ref SP_DEVINFO_DATA deviceInfoData, [In()] ref DEVPROPKEY propertyKey, [In(), Out()] ref DEVPROPTYPE propertyType, [In(), Out()] byte[] propertyBuffer, [In()] uint propertyBufferSize, [In(), Out()] ref uint requiredSize, [In] uint flags = 0);
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr Enumerator, IntPtr hwndParent, DiGetClassFlags flags);
		[DllImport("Setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, System.Int32 MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);
		/// <summary>
		/// StringBuilder overload used to read the friendly name and the description; passing 0 and
		/// IntPtr.Zero for the type and size pointers sends null pointers, so neither value is
		/// returned.
		/// </summary>
		[DllImport("Setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, uint Property, uint PropertyRegDataType, StringBuilder PropertyBuffer, uint PropertyBufferSize, IntPtr RequiredSize);
		[DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern Int32 CM_Get_DevNode_Registry_Property(IntPtr dnDevInst, UInt32 ulProperty, ref uint pulRegDataType, IntPtr Buffer, ref uint pulLength, UInt32 ulFlags);
		[DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern Int32 CM_Get_DevNode_Status(ref UInt32 pulStatus, ref UInt32 pulProblemNumber, IntPtr dnDevInst, UInt32 ulFlags);
		/// <summary>
		/// Called twice per device: first with a null buffer to learn RequiredSize, then with a
		/// StringBuilder of that size.
		/// </summary>
		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool SetupDiGetDeviceInstanceId(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, StringBuilder DeviceInstanceId, int DeviceInstanceIdSize, out int RequiredSize);

		/// <summary>
		/// Header that leads every class-install parameter block; its cbSize must be the header's
		/// own size (8 bytes), not the size of the whole block.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SP_CLASSINSTALL_HEADER
		{
			public uint cbSize;
			public uint InstallFunction;
		}
		//
		//Summary:
		//     ' DEVPROPKEY from devpropdef.h
		private struct DEVPROPKEY
		{
			public Guid fmtid;
			public uint pid;
		}
		//
		//Summary:
		//     ' DEVPROPTYPE from devpropdef.h
		[Flags()]
		private enum DEVPROPTYPE : ulong
		{
			/// <summary>
			/// Modifier bits sit above the low 12 type bits: DEVPROP_MASK_TYPE 4095 (0x0FFF)
			/// selects the base type and DEVPROP_MASK_TYPEMOD 61440 (0xF000) the modifier.
			/// </summary>
			DEVPROP_TYPEMOD_ARRAY = 4096,
			DEVPROP_TYPEMOD_LIST = 8192,
			DEVPROP_TYPE_EMPTY = 0,
			DEVPROP_TYPE_NULL = 1,
			DEVPROP_TYPE_SBYTE = 2,
			DEVPROP_TYPE_BYTE = 3,
			DEVPROP_TYPE_INT16 = 4,
			DEVPROP_TYPE_UINT16 = 5,
			DEVPROP_TYPE_INT32 = 6,
			DEVPROP_TYPE_UINT32 = 7,
			DEVPROP_TYPE_INT64 = 8,
			DEVPROP_TYPE_UINT64 = 9,
			DEVPROP_TYPE_FLOAT = 10,
			DEVPROP_TYPE_DOUBLE = 11,
			DEVPROP_TYPE_DECIMAL = 12,
			DEVPROP_TYPE_GUID = 13,
			DEVPROP_TYPE_CURRENCY = 14,
			DEVPROP_TYPE_DATE = 15,
			DEVPROP_TYPE_FILETIME = 16,
			DEVPROP_TYPE_BOOLEAN = 17,
			DEVPROP_TYPE_STRING = 18,
			/// <summary>
			/// 18 | 8192 = 8210, a list of strings.
			/// </summary>
			DEVPROP_TYPE_STRING_LIST = DEVPROP_TYPE_STRING | DEVPROP_TYPEMOD_LIST,
			DEVPROP_TYPE_SECURITY_DESCRIPTOR = 19,
			DEVPROP_TYPE_SECURITY_DESCRIPTOR_STRING = 20,
			DEVPROP_TYPE_DEVPROPKEY = 21,
			DEVPROP_TYPE_DEVPROPTYPE = 22,
			/// <summary>
			/// 3 | 4096 = 4099, an array of bytes.
			/// </summary>
			DEVPROP_TYPE_BINARY = DEVPROP_TYPE_BYTE | DEVPROP_TYPEMOD_ARRAY,
			DEVPROP_TYPE_ERROR = 23,
			//
			//Summary:
			//     ' Ntstatus.h
			DEVPROP_TYPE_NTSTATUS = 24,
			DEVPROP_TYPE_STRING_INDIRECT = 25,
			MAX_DEVPROP_TYPE = 25,
			MAX_DEVPROP_TYPEMOD = 8192,
			DEVPROP_MASK_TYPE = 4095,
			DEVPROP_MASK_TYPEMOD = 61440
		}

		/// <summary>
		/// Registry data types compared against the type a property read reports; getDWORDProp
		/// accepts only REG_DWORD (4).
		/// </summary>
		public enum RegType : uint
		{
			REG_BINARY = 3,
			REG_DWORD = 4,
			REG_EXPAND_SZ = 2,
			REG_MULTI_SZ = 7,
			REG_SZ = 1
		}

		[Flags()]
		public enum DiGetClassFlags : uint
		{
			DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
			DIGCF_PRESENT = 0x00000002,
			DIGCF_ALLCLASSES = 0x00000004,
			DIGCF_PROFILE = 0x00000008,
			DIGCF_DEVICEINTERFACE = 0x00000010,
		}

		/// <summary>
		/// Cast to uint for the Property argument; the toggle loop reads SPDRP_HARDWAREID (1)
		/// through it.
		/// </summary>
		private enum SetupDiGetDeviceRegistryPropertyEnum : uint
		{
			SPDRP_DEVICEDESC = 0x00000000,        // DeviceDesc (R/W)
			SPDRP_HARDWAREID = 0x00000001,        // HardwareID (R/W)
			SPDRP_COMPATIBLEIDS = 0x00000002,        // CompatibleIDs (R/W)
			SPDRP_UNUSED0 = 0x00000003,        // unused
			SPDRP_SERVICE = 0x00000004,        // Service (R/W)
			SPDRP_UNUSED1 = 0x00000005,        // unused
			SPDRP_UNUSED2 = 0x00000006,        // unused
			SPDRP_CLASS = 0x00000007,        // Class (R--tied to ClassGUID)
			SPDRP_CLASSGUID = 0x00000008,        // ClassGUID (R/W)
			SPDRP_DRIVER = 0x00000009,        // Driver (R/W)
			SPDRP_CONFIGFLAGS = 0x0000000A,        // ConfigFlags (R/W)
			SPDRP_MFG = 0x0000000B,        // Mfg (R/W)
			SPDRP_FRIENDLYNAME = 0x0000000C,        // FriendlyName (R/W)
			SPDRP_LOCATION_INFORMATION = 0x0000000D,        // LocationInformation (R/W)
			SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E,        // PhysicalDeviceObjectName (R)
			SPDRP_CAPABILITIES = 0x0000000F,        // Capabilities (R)
			SPDRP_UI_NUMBER = 0x00000010,        // UiNumber (R)
			SPDRP_UPPERFILTERS = 0x00000011,        // UpperFilters (R/W)
			SPDRP_LOWERFILTERS = 0x00000012,        // LowerFilters (R/W)
			SPDRP_BUSTYPEGUID = 0x00000013,        // BusTypeGUID (R)
			SPDRP_LEGACYBUSTYPE = 0x00000014,        // LegacyBusType (R)
			SPDRP_BUSNUMBER = 0x00000015,        // BusNumber (R)
			SPDRP_ENUMERATOR_NAME = 0x00000016,        // Enumerator Name (R)
			SPDRP_SECURITY = 0x00000017,        // Security (R/W, binary form)
			SPDRP_SECURITY_SDS = 0x00000018,        // Security (W, SDS form)
			SPDRP_DEVTYPE = 0x00000019,        // Device Type (R/W)
			SPDRP_EXCLUSIVE = 0x0000001A,        // Device is exclusive-access (R/W)
			SPDRP_CHARACTERISTICS = 0x0000001B,        // Device Characteristics (R/W)
			SPDRP_ADDRESS = 0x0000001C,        // Device Address (R)
			SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D,        // UiNumberDescFormat (R/W)
			SPDRP_DEVICE_POWER_DATA = 0x0000001E,        // Device Power Data (R)
			SPDRP_REMOVAL_POLICY = 0x0000001F,        // Removal Policy (R)
			SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020,       // Hardware Removal Policy (R)
			SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021,       // Removal Policy Override (RW)
			SPDRP_INSTALL_STATE = 0x00000022,       // Device Install State (R)
			SPDRP_LOCATION_PATHS = 0x00000023,        // Device Location Paths (R)
			SPDRP_BASE_CONTAINERID = 0x00000024,       // Base ContainerID (R)
		}

		/// <summary>
		/// A pack of 1 leaves no padding, giving 4 + 16 + 4 + 8 = 32 bytes in a 64-bit process;
		/// SetupAPI checks cbSize against this size before filling the rest.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = PACK_SIZE, CharSet = CharSet.Unicode)]
		public struct SP_DEVINFO_DATA
		{
			/// <summary>
			/// Must hold Marshal.SizeOf of this struct before the first enumeration call.
			/// </summary>
			public uint cbSize;
			public Guid ClassGuid;
			public int DevInst;
			public IntPtr Reserved;
		}

		/// <summary>
		/// Property-change block passed to SetupDiSetClassInstallParams: an 8-byte header plus
		/// three uints, 20 bytes in total.
		/// </summary>
		private struct SP_PROPCHANGE_PARAMS
		{
			public SP_CLASSINSTALL_HEADER ClassInstallHeader;
			/// <summary>
			/// Holds DICS_ENABLE or DICS_DISABLE.
			/// </summary>
			public uint StateChange;
			/// <summary>
			/// DICS_FLAG_GLOBAL applies the change across hardware profiles, which is why HwProfile
			/// is left at 0.
			/// </summary>
			public uint Scope;
			public uint HwProfile;
		}
		//
		//Summary:
		//     ' Initialize global GUID constants.
		public SystemCameraEngine()
		{
			// Assigns static fields from an instance constructor, so each new instance rewrites
			// the same two keys with the same values.
			DEVPKEY_Device_DeviceDesc = new DEVPROPKEY();
			DEVPKEY_Device_DeviceDesc.fmtid = new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0);
			DEVPKEY_Device_DeviceDesc.pid = 2;
			DEVPKEY_Device_HardwareIds = new DEVPROPKEY();
			DEVPKEY_Device_HardwareIds.fmtid = new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0);
			DEVPKEY_Device_HardwareIds.pid = 3;
		}
		//
		//Summary:
		//     ' Convenience function for the SetupDi'Get'...Property functions that require
		//a DWORD result.  If the function succeeds, returns the property value, else returns
		//0.
		private static UInt32 getDWORDProp(IntPtr h, SP_DEVINFO_DATA da, SetupDiGetDeviceRegistryPropertyEnum prop)
		{
			UInt32 requiredSize = 0;
			UInt32 regType = 0;
			// Four-byte buffer: a property larger than a DWORD makes the call fail, and the method
			// then throws.
			byte[] value = new byte[sizeof(UInt32)];
			// Only UInt32 (DWORD) data is of interest here.
			if (!SetupDiGetDeviceRegistryProperty(h, ref da, (uint)prop, out regType, value, (uint)sizeof(UInt32), out requiredSize))
			{
				throw new InvalidOperationException("Error getting DWORD property");
			}
			// A successful read is still rejected unless the type is REG_DWORD and exactly 4 bytes
			// were written; for example, a 2-byte value fails the size check.
			if ((regType != (uint)RegType.REG_DWORD) || (requiredSize != (uint)sizeof(UInt32)))
			{
				throw new InvalidOperationException("Property is not a REG_DWORD");
			}
			// Decodes in the machine's byte order, which is little-endian on Windows x86 and x64.
			return BitConverter.ToUInt32(value, 0);
		}

		/// <summary>
		/// Both public entry points share one path; the bool selects DICS_DISABLE (true) or
		/// DICS_ENABLE (false).
		/// </summary>
		public void Disable()
		{
			ChangeCameraState(true);
		}

		public void Enable()
		{
			ChangeCameraState(false);
		}

		/// <summary>
		/// Resolves camera instance IDs first and then toggles each one in a separate full-system
		/// scan, so n cameras cost n enumerations of every installed device.
		/// </summary>
		private void ChangeCameraState(bool disable)
		{
			// Any exception from either phase is caught and dropped; callers get neither a result
			// nor an error.
			try
			{
				List<KeyValuePair<string, string>> cameras = ReturnDevices(ref GUID_Camera_Device);
				for (int i = 0; i < cameras.Count; i++)
				{
					// The lambda runs synchronously inside the toggle call, so cameras[i] there
					// refers to the current index. It upper-cases the candidate string and tests
					// whether it contains this camera's instance ID, so the ID also matches when
					// it appears as a substring of a longer hardware-ID string.
					ToggleDeviceEnabledStatusByInstanceID((n) => n.ToUpperInvariant().Contains(cameras[i].Value), disable);
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns (friendly name, instance ID) pairs for devices in the class; the list is empty
		/// when the set handle is zero or no device has a friendly name.
		/// </summary>
		private List<KeyValuePair<string, string>> ReturnDevices(ref Guid FilterGuid)
		{
			List<KeyValuePair<string, string>> WebcamlistToReturn = new List<KeyValuePair<string, string>>();
			IntPtr DeviceInfoSet = IntPtr.Zero;

			// An empty GUID asks for all classes, while any other GUID restricts the set to
			// present devices of that class.
			if (FilterGuid == Guid.Empty)
			{
				DeviceInfoSet = SetupDiGetClassDevs(ref FilterGuid, IntPtr.Zero, IntPtr.Zero, DiGetClassFlags.DIGCF_ALLCLASSES);
			}
			else
			{
				DeviceInfoSet = SetupDiGetClassDevs(ref FilterGuid, IntPtr.Zero, IntPtr.Zero, DiGetClassFlags.DIGCF_PRESENT);
			}

			if (DeviceInfoSet != IntPtr.Zero)
			{
				SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
				// SetupAPI rejects the struct unless cbSize is set before enumeration begins.
				DeviceInfoData.cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA));

				// Get information for all the devices belonging to the requested device information set
				int MemberIndex = 0;
				// Enumeration ends when SetupDiEnumDeviceInfo returns false, which normally
				// happens once MemberIndex passes the last device.
				while (SetupDiEnumDeviceInfo(DeviceInfoSet, MemberIndex, ref DeviceInfoData) == true)
				{
					StringBuilder temp = new StringBuilder(260);
					temp.Capacity = 260;

					// Only devices that expose a friendly name are returned; devices that have
					// only a description are written to the console and skipped.
					if (SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, (uint)SPDRP_FRIENDLYNAME, 0, temp, (uint)temp.Capacity, IntPtr.Zero))
					{
						int RequiredSize = 0;
						// The instance ID becomes the pair's Value, and ChangeCameraState matches
						// against it in the toggle pass.
						SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, null, 0, out RequiredSize);
						var instanceID = new StringBuilder(RequiredSize);
						SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DeviceInfoData, instanceID, RequiredSize, out RequiredSize);
						WebcamlistToReturn.Add(new KeyValuePair<string, string>(temp.ToString(), instanceID.ToString()));
					}
					else if (SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, (uint)SPDRP_DEVICEDESC, 0, temp, (uint)temp.Capacity, IntPtr.Zero))
					{
						Console.WriteLine(DeviceInfoData.ClassGuid);
						Console.WriteLine("Device Description : {0}", temp.ToString());
					}
					MemberIndex++;
				}
				// The set is released before returning, because the list holds only managed
				// strings.
				SetupDiDestroyDeviceInfoList(DeviceInfoSet);
			}
			return WebcamlistToReturn;
		}

		/// <summary>
		/// Scans every installed device, stops at the first one whose instance ID, description or
		/// hardware IDs satisfy the filter, and applies an enable or disable to that device alone.
		/// </summary>
		private void ToggleDeviceEnabledStatusByInstanceID(Func<string, bool> filter, bool disable = true)
		{
			IntPtr devInfo = IntPtr.Zero;
			Guid guid = Guid.Empty;
			try
			{
				// Because no DIGCF_PRESENT flag is given, the set also includes devices that are
				// not currently attached.
				devInfo = SetupDiGetClassDevsW(ref guid, null, IntPtr.Zero, DIGCF_ALLCLASSES);
				CheckError("SetupDiGetClassDevs", -1);

				var devdata = new SP_DEVINFO_DATA();
				devdata.cbSize = (uint)Marshal.SizeOf(devdata);

				// The index has no bound; the loop ends with a return when no items remain or with
				// a break on a match, which leaves devdata on the matched device.
				for (uint i = 0; ; i++)
				{
					SetupDiEnumDeviceInfo(devInfo, i, out devdata);
					// Error 259 after the call marks the end of the set; reaching it means nothing
					// matched, so the method returns without changing any device.
					if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
					{
						CheckError("No device found matching filter.", 851967);
						CheckError("SetupDiEnumDeviceInfo", -1);
						return;
					}

					StringBuilder temp = new StringBuilder(260);
					temp.Capacity = 260;

					// For a device with a friendly name, the instance ID is tested; if that test
					// fails, the hardware-ID test below still runs.
					if (SetupDiGetDeviceRegistryProperty(devInfo, ref devdata, (uint)SPDRP_FRIENDLYNAME, 0, temp, (uint)temp.Capacity, IntPtr.Zero))
					{
						int RequiredSize = 0;
						SetupDiGetDeviceInstanceId(devInfo, ref devdata, null, 0, out RequiredSize);
						var instanceID = new StringBuilder(RequiredSize);
						SetupDiGetDeviceInstanceId(devInfo, ref devdata, instanceID, RequiredSize, out RequiredSize);

						Console.WriteLine("Device Name : {0}", temp.ToString());
						Console.WriteLine("DeviceID: " + instanceID.ToString());

						if (instanceID.ToString() != null && filter(instanceID.ToString()))
							break;
					}
					else if (SetupDiGetDeviceRegistryProperty(devInfo, ref devdata, (uint)SPDRP_DEVICEDESC, 0, temp, (uint)temp.Capacity, IntPtr.Zero))
					{
						Console.WriteLine(devdata.ClassGuid);
						Console.WriteLine("Device Description : {0}", temp.ToString());

						// For a device with only a description, that text is tested before falling
						// through to the hardware IDs.
						if (temp.ToString() != null && filter(temp.ToString()))
						{
							break;
						}
					}

					// Last test for each device: the hardware-ID property read as raw UTF-16 text;
					// a null result skips the test.
					var names = GetStringPropertyForDevice(devInfo, devdata, (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID);
					if (names != null && filter(names))
						break;
				}

				// devdata now identifies the matched device, and this block carries a property
				// change to the chosen state.
				var parms = new SP_PROPCHANGE_PARAMS();
				parms.ClassInstallHeader = new SP_CLASSINSTALL_HEADER();
				parms.ClassInstallHeader.cbSize = (uint)Marshal.SizeOf(parms.ClassInstallHeader);
				parms.ClassInstallHeader.InstallFunction = DIF_PROPERTYCHANGE;
				parms.StateChange = disable ? DICS_DISABLE : DICS_ENABLE;
				parms.Scope = DICS_FLAG_GLOBAL;
				parms.HwProfile = 0;
				// The order matters, because SetupDiChangeState acts on the parameters attached
				// here.
				SetupDiSetClassInstallParams(devInfo, ref devdata, ref parms, (uint)Marshal.SizeOf(parms));
				CheckError("SetupDiSetClassInstallParams", -1);
				SetupDiChangeState(devInfo, ref devdata);
				CheckError("SetupDiChangeState", -1);
			}finally
			{
				// Runs on every exit, including the no-match return.
				if (devInfo != IntPtr.Zero)
				{
					SetupDiDestroyDeviceInfoList(devInfo);
				}
			}
		}

		private void CheckError(string message, int lasterror = -1)
		{
			var realerror = (lasterror != -1 ? lasterror : Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// Reads a registry property into a 512-byte native buffer and decodes it as UTF-16; a
		/// multi-string value keeps its embedded null separators in the returned string.
		/// </summary>
		private string GetStringPropertyForDevice(IntPtr info, SP_DEVINFO_DATA devdata, UInt32 propId)
		{
			UInt32 proptype;

			IntPtr buffer = IntPtr.Zero;
			try
			{
				UInt32 bufferSize = 512;
				buffer = Marshal.AllocHGlobal((int)bufferSize);
				UInt32 reqsize = 0;
				SetupDiGetDeviceRegistryPropertyW(info, ref devdata, propId, out proptype, buffer, bufferSize, out reqsize);
				// The byte count is clamped to the buffer: a value needing 600 bytes has only its
				// first 512 bytes (256 UTF-16 characters) copied.
				if (reqsize > bufferSize)
					reqsize = bufferSize;
				byte[] bytes = new byte[reqsize];
				Marshal.Copy(buffer, bytes, 0, (int)reqsize);
				// Marshal.Copy is not a native call, so the last error still reflects the property
				// read.
				int lasterror = Marshal.GetLastWin32Error();
				// ERROR_INVALID_DATA (13) means the device lacks the property, so null is returned
				// and the caller skips the test.
				if (lasterror == ERROR_INVALID_DATA)
				{
					return null;
				}
				CheckError("SetupDiGetDeviceProperty", lasterror);
				return Encoding.Unicode.GetString(bytes);
			}
			finally
			{
				// The buffer is freed on every path, including the null return.
				if (buffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
		}
	}

}
