/*
 * Declares the managed side of a native HID SDK loaded from CmHIDSDK.dll: result and event enums,
 * value structs, callback delegates and stdcall entry points. A session starts with CmHIDSDKInit,
 * which writes an SDK handle through its ref argument. That handle is the first argument of the
 * device-list, endpoint, property and callback calls, and CmHIDSDKUninit takes it at the end.
 * Endpoints are reached by rebuilding the list, reading a count and fetching handles by index.
 * Property and callback values cross as an IntPtr, so the caller copies a value struct into
 * unmanaged memory before the call and reads it back after. These enums and structs are separate
 * types from the like-named ones in SolnoNix, so values must be cast or copied to move between the
 * two.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLNONIX
{
public static class HIDSDK
{
    
    /// <summary>
    /// Members take implicit values from 0, so CE_OK is 0. Every entry point returns this type, so
    /// the declaration order fixes the numbers that native return codes are compared against.
    /// </summary>
    public enum CmErr
    {
        CE_OK,
        CE_UnknownError,
        CE_LicensingError,
        CE_Unsupported,
        CE_DeviceNotFound,
        CE_InvalidParameter,
        CE_PropertyGetSetError
    }

    
    /// <summary>
    /// Passed as the eventID argument of both callback delegates, numbered 0 to 3 in declaration
    /// order.
    /// </summary>
    public enum CmHIDEventID
    {
        CHEID_Unknown,
        CHEID_DeviceRemoval,
        CHEID_DeviceArrival,
        CHEID_DataArrival
    }

    
    public enum CmLogType
    {
        CLT_None,
        CLT_Console,
        CLT_File,
        CLT_Callback
    }

    
    /// <summary>
    /// With CharSet.Unicode and ByValTStr, filePath is laid out inline as a 512-character UTF-16
    /// buffer. A path therefore keeps at most 511 characters plus its terminator, and longer ones
    /// are cut.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CmValueLogSettings
    {
        public int logType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string filePath;

        /// <summary>
        /// The delegate is marshaled as a raw function pointer. The managed delegate must stay
        /// referenced for as long as native code may call it, or the garbage collector can reclaim
        /// it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public fp_LogCallback callback;

        public IntPtr userData;
    }

    public struct CmValueOperationINT32
    {
        public int value;

        public int operation;
    }

    public struct CmValueINT32
    {
        public int value;
    }

    /// <summary>
    /// dataSize counts the bytes at data; the struct holds only the pointer, not the buffer.
    /// </summary>
    public struct CmValueVariableSizedArrayBYTE
    {
        public int dataSize;

        public IntPtr data;
    }

    public delegate void fp_LogCallback([MarshalAs(UnmanagedType.LPWStr)] string log, IntPtr userData);

    /// <summary>
    /// data points to dataSize bytes; copy them out, for example with Marshal.Copy, to keep them in
    /// managed memory.
    /// </summary>
    public delegate void fp_NotifyEventHIDData(IntPtr sdkObj, IntPtr hidEndpointObj, CmHIDEventID eventID, IntPtr data, int dataSize, IntPtr userData);

    public delegate void fp_NotifyEventHIDRemovalArrival(IntPtr sdkObj, CmHIDEventID eventID, IntPtr userData);

    /// <summary>
    /// Because set calls take an IntPtr, this struct has to be copied into unmanaged memory with
    /// Marshal.StructureToPtr before it is handed over.
    /// </summary>
    public struct CmValueEventCallbackHIDData
    {
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public fp_NotifyEventHIDData callback;

        public IntPtr userData;
    }

    public struct CmValueEventCallbackHIDRemovalArrival
    {
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public fp_NotifyEventHIDRemovalArrival callback;

        public IntPtr userData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CmValueString
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string value;
    }

    /// <summary>
    /// Same 512 as the SizeConst literals above. The attributes don't read this constant, so
    /// changing one means changing the others too.
    /// </summary>
    public const int gStringBufferMaxCount = 512;

    /// <summary>
    /// Matches the DllImport literal, but the attributes don't reference it.
    /// </summary>
    public const string DLLPath = "CmHIDSDK.dll";

    /// <summary>
    /// Writes the new SDK handle into sdkObj; the other device calls take that handle as their
    /// first argument.
    /// </summary>
    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmHIDSDKInit(ref IntPtr sdkObj);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmHIDSDKUninit(IntPtr sdkObj);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmRebuildDeviceList(IntPtr sdkObj);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmGetHIDEndpointCount(IntPtr sdkObj, ref int count);

    /// <summary>
    /// index runs from 0 to the count from CmGetHIDEndpointCount minus one, and the endpoint handle
    /// is written through the ref argument.
    /// </summary>
    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmGetHIDEndpointByIndex(IntPtr sdkObj, int index, ref IntPtr hidEndpointObj);

    /// <summary>
    /// property is a name marshaled as a null-terminated UTF-16 pointer, and value points at a
    /// caller-allocated struct.
    /// </summary>
    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmGetProperty(IntPtr sdkObj, IntPtr hidEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmSetProperty(IntPtr sdkObj, IntPtr hidEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmGetHIDEndpointEventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, IntPtr value);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmSetHIDEndpointEventCallback(IntPtr sdkObj, IntPtr hidEndpointObj, IntPtr value);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmGetEventCallbackHIDRemovalArrival(IntPtr sdkObj, IntPtr value);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmSetEventCallbackHIDRemovalArrival(IntPtr sdkObj, IntPtr value);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmGetLogSettings(IntPtr logSettings);

    [DllImport("CmHIDSDK.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern CmErr CmSetLogSettings(IntPtr logSettings);
}
}
