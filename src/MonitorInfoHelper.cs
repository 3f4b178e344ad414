/*
 * Looks up a readable monitor name for a Windows Forms screen by joining two sources: the WMI
 * WmiMonitorID records and the Win32 display-device data for that screen. The WMI names are read
 * once into a static cache keyed by instance name. Each lookup then takes the second
 * backslash-separated segment of the screen's monitor device ID and looks for a cached instance
 * name containing it. When any step fails or finds nothing, the screen's device name without its
 * leading prefix is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

public static class MonitorInfoHelper
{
	/// <summary>
	/// Stays null until the first lookup. After that it is never rebuilt, so monitors attached
	/// later are not picked up.
	/// </summary>
	private static Dictionary<string, string> _monitorNamesCache;

	[DllImport("user32.dll", EntryPoint = "EnumDisplayDevices")]
	private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

	private static void InitializeMonitorNames()
	{
		// Load-once guard. A failed query still leaves a non-null empty cache, so the query is not
		// retried.
		if (_monitorNamesCache != null) return;
		_monitorNamesCache = new Dictionary<string, string>();
		try
		{
			using (var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorID"))
			using (var monitors = searcher.Get())
			foreach (ManagementObject monitor in monitors)
			using (monitor)
			{
				if (!(monitor["InstanceName"] is string instanceName)) continue;
				if (!(monitor["UserFriendlyName"] is ushort[] nameChars)) continue;
				// UserFriendlyName arrives as one character code per ushort. Each code is cut to a
				// byte, decoded as ASCII, and the NUL padding at the end is trimmed.
				string friendlyName = Encoding.ASCII.GetString(nameChars.Select(c => (byte)c).ToArray()).Trim('\0');
				_monitorNamesCache[instanceName] = friendlyName;
			}
		}
		catch (Exception)
		{
			_monitorNamesCache = new Dictionary<string, string>();
		}
	}

	public static string GetMonitorFriendlyName(Screen screen)
	{
		InitializeMonitorNames();
		try
		{
			var device = new DISPLAY_DEVICE();
			// The native call reads cb to learn the structure size, so it has to be set before the
			// call.
			device.cb = Marshal.SizeOf(device);
			// The return value is ignored. If the call fails, DeviceID stays null and the code
			// falls through to the fallback name.
			EnumDisplayDevices(screen.DeviceName, 0, ref device, 0);
			if (!string.IsNullOrEmpty(device.DeviceID))
			{
				string[] parts = device.DeviceID.Split('\\');
				if (parts.Length > 1)
				{
					string monitorId = parts[1];
					// FirstOrDefault on a dictionary returns a default pair whose Value is null,
					// which the next check treats as no match.
					var match = _monitorNamesCache.FirstOrDefault(kv => kv.Key.Contains(monitorId));
					if (!string.IsNullOrEmpty(match.Value))
					{
						return match.Value;
					}
				}
			}
		}
		catch
		{
		}
		// For example, a device name of \\.\DISPLAY1 becomes DISPLAY1.
		return screen.DeviceName.Replace("\\\\.\\", "");
	}

	private struct DISPLAY_DEVICE
	{
		[MarshalAs(UnmanagedType.U4)]
		public int cb;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string DeviceName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string DeviceString;
		[MarshalAs(UnmanagedType.U4)]
		public uint StateFlags;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string DeviceID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string DeviceKey;
	}
}
