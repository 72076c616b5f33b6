using System;

namespace Util
{
    /// <summary>
    /// WMI class names
    /// </summary>
    public enum WindowsAPIType
    {
        Win32_PhysicalMemory,
        Win32_Processor,
        win32_DiskDrive,
        Win32_ComputerSystemProduct,
        Win32_DesktopMonitor,
        Win32_VideoController,
        Win32_OperatingSystem,
        Win32_NetworkAdapterConfiguration,
    }

    /// <summary>
    /// WMI property names
    /// </summary>
    public enum WindowsAPIKeys
    {
        /// <summary>
        /// System name
        /// </summary>
        Name,
        VideoProcessor,
        AdapterRAM,
        ScreenWidth,
        ScreenHeight,
        Version,
        Size,
        /// <summary>
        /// physical memory capacity
        /// </summary>
        Capacity,
        NumberOfCores,
        /// <summary>
        /// Server Vendor
        /// </summary>
        Vendor


    }
}
