/*
 * Declares the managed side of the audio-endpoint SDK in CmSolnoNix.dll, which RenviVio uses
 * through a static import. CmVelvoniaONEInit writes an SDK handle, and CmRebuildDeviceList
 * refreshes its endpoint list. CmGetAudioEndpointCount and CmGetAudioEndpointByIndex walk that
 * list, and CmGetProperty or CmSetProperty exchange a value struct with one endpoint by property
 * name. Every value, including event callbacks and license data, crosses as an IntPtr, so callers
 * marshal the struct into unmanaged memory first. The enums take implicit values from 0 and the
 * structs use sequential field order, so reordering members changes what native code sees.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLNONIX
{
/// <summary>
/// P/Invoke declarations for CmSolnoNix.dll, whose layouts and enum values must match the native
/// SDK exactly.
/// </summary>
public static class SolnoNix
{
	/// <summary>
	/// CE_OK is 0; RenviVio treats any other value as failure.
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
	/// Numbered 0 to 20 in declaration order. GetTargetAudioEndpoint compares the raw "GetJackType"
	/// integer against these, and ToJackType's strings map onto them.
	/// </summary>
	public enum CmJackType
	{
		CJT_Unknown,
		CJT_Speaker,
		CJT_Microphone,
		CJT_Line,
		CJT_SPDIF,
		CJT_Aux,
		CJT_CDPlayer,
		CJT_Headphone,
		CJT_StereoMix,
		CJT_HDMI,
		CJT_DesktopMicrophone,
		CJT_SPDIFInRCA,
		CJT_SpeakerQuarter,
		CJT_Headset,
		CJT_DesktopSpeaker,
		CJT_FrontMic,
		CJT_FrontHeadphone,
		CJT_EchoSuppressingSpeakerphone,
		CJT_SpeakerPhone,
		CJT_MicrophoneArray,
		CJT_CommunicationSpeaker
	}

	/// <summary>
	/// CDF_Render is 0 and CDF_Capture is 1; both are compared directly with the integer that
	/// "GetDataFlow" returns.
	/// </summary>
	public enum CmDataFlow
	{
		CDF_Render,
		CDF_Capture
	}

	/// <summary>
	/// Delivered as the eventID argument of fp_NotifyEvent.
	/// </summary>
	public enum CmEventID
	{
		CEID_Default,
		CEID_PropertyValue,
		CEID_DeviceActive,
		CEID_DeviceDisabled,
		CEID_DeviceNotPresent,
		CEID_DeviceUnplugged,
		CEID_DefaultDevice,
		CEID_DefaultCommunicationDevice,
		CEID_DefaultFormat,
		CEID_VolumeControl
	}

	public enum CmLogType
	{
		CLT_None,
		CLT_Console,
		CLT_File,
		CLT_Callback
	}

	/// <summary>
	/// The field order, float then int, is part of the layout the native side reads.
	/// </summary>
	public struct CmValueChannelControlFloat
	{
		public float value;

		public int channel;
	}

	public struct CmValueDeviceFormatINT32
	{
		public int channelNumber;

		public int bitDepth;

		public int sampleRate;
	}

	/// <summary>
	/// The signature that CmValueEventCallback.callback is marshaled to; RenviVio's
	/// SetEventCallbackValue registers it.
	/// </summary>
	public delegate void fp_NotifyEvent(IntPtr sdkObj, IntPtr audioEndpointObj, CmEventID eventID, IntPtr userData);

	public struct CmValueEventCallback
	{
		[MarshalAs(UnmanagedType.FunctionPtr)]
		public fp_NotifyEvent callback;

		public IntPtr userData;
	}

	public struct CmValueGUID
	{
		public Guid value;
	}

	public struct CmValueINT32
	{
		public int value;
	}

	/// <summary>
	/// Sequential layout places the three ints of deviceFormat inline right after value, 16 bytes
	/// in all.
	/// </summary>
	public struct CmValueIsSupportedDeviceFormat
	{
		public int value;

		public CmValueDeviceFormatINT32 deviceFormat;
	}

	/// <summary>
	/// filePath is a 512-character inline UTF-16 buffer, so paths longer than 511 characters are
	/// cut.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct CmValueLogSettings
	{
		public int logType;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
		public string filePath;

		[MarshalAs(UnmanagedType.FunctionPtr)]
		public fp_LogCallback callback;

		public IntPtr userData;
	}

	public struct CmValueOperationINT32
	{
		public int value;

		public int operation;
	}

	public struct CmValueRangeFloat
	{
		public float min;

		public float max;

		public float step;
	}

	/// <summary>
	/// Same 512-character inline buffer. RenviVio reads friendly names and device IDs through it,
	/// so longer ones arrive truncated to 511 characters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct CmValueString
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
		public string value;
	}

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmActivateLicense(IntPtr sdkObj, IntPtr value);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetActivatedLicenseByIndex(IntPtr sdkObj, int index, IntPtr value);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetActivatedLicenseCount(IntPtr sdkObj, ref int count);

	/// <summary>
	/// index runs from 0 to count minus one, as RenviVio's loop uses, and the handle is written
	/// through the ref argument.
	/// </summary>
	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetAudioEndpointByIndex(IntPtr sdkObj, int index, ref IntPtr audioEndpointObj);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetAudioEndpointCount(IntPtr sdkObj, ref int count);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetEventCallback(IntPtr sdkObj, IntPtr value);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetLogSettings(IntPtr logSettings);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmGetProperty(IntPtr sdkObj, IntPtr audioEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

	/// <summary>
	/// RenviVio calls this right after init and before any enumeration.
	/// </summary>
	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmRebuildDeviceList(IntPtr sdkObj);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmSetEventCallback(IntPtr sdkObj, IntPtr value);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmSetLogSettings(IntPtr logSettings);

	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmSetProperty(IntPtr sdkObj, IntPtr audioEndpointObj, [MarshalAs(UnmanagedType.LPWStr)] string property, IntPtr value);

	/// <summary>
	/// Writes a new SDK object into sdkObj. Every successful init must be paired with
	/// CmVelvoniaONEUninit on that same handle.
	/// </summary>
	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmVelvoniaONEInit(ref IntPtr sdkObj);

	/// <summary>
	/// Takes the handle by value, so the caller's variable still holds it afterwards and has to be
	/// zeroed by hand, as SetEventCallbackValue does.
	/// </summary>
	[DllImport("CmSolnoNix.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public static extern CmErr CmVelvoniaONEUninit(IntPtr sdkObj);

	public const string DLLPath = "CmSolnoNix.dll";

	/// <summary>
	/// Equals the SizeConst literals on the string fields. The attributes don't read it, so all of
	/// them must change together.
	/// </summary>
	public const int gStringBufferMaxCount = 512;

	public delegate void fp_LogCallback([MarshalAs(UnmanagedType.LPWStr)] string log, IntPtr userData);
}
}
