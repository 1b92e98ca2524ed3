/*
 * Finds one audio endpoint through the SolnoNix SDK and reads or writes its integer properties,
 * checks whether a device ID exists, and registers an event callback. Each public property or
 * lookup call opens its own SDK object, rebuilds the device list, searches it with
 * GetTargetAudioEndpoint and releases the object before returning, so no handle survives between
 * those calls. The search filters by data flow, name, device ID and the jack types held in the
 * static fields, which later searches read until the fields are changed. Property values travel
 * through an unmanaged buffer in the generic helpers, and outcomes are reported as small negative
 * codes.
 */
using System;
using System.Runtime.InteropServices;
using static SOLNONIX.SolnoNix;

namespace SOLNONIX
{
    // 设备状态
    public enum DEVICESTATE
    {
        /// <summary>
        /// The numbers are explicit and jump from 4 to 8, so casting any other integer yields a
        /// value with no member name.
        /// </summary>
        UnknowState = 0,
        Active = 1,
        Nopresent = 2,
        Disabled = 3,
        Unplugged = 4,
        JDUnplugged = 8
    }
    public class RenviVio
    {
        /// <summary>
        /// Set by GetTargetAudioEndpoint from the last string it read, which is the device ID when
        /// a device ID was given and otherwise the friendly name or "".
        /// </summary>
        public static string strFoundDeviceID = "";                 // deviceFriendlyName,deviceId的值来自AudioEndpoint
        /// <summary>
        /// A static filter. "" turns the render jack-type check off; any other text is mapped by
        /// ToJackType and must equal the endpoint's jack type. Because it is static, it affects
        /// every render search in the process until it is reset.
        /// </summary>
        public static string strRenderJackType = "";                // 与strDeviceFriendlyName,strDeviceId共同定位AudioEndpoint
        /// <summary>
        /// The capture counterpart of strRenderJackType, checked only when the search is for
        /// CDF_Capture.
        /// </summary>
        public static string strCaptureJackType = "";                // 与strDeviceFriendlyName,strDeviceId共同定位AudioEndpoint
        /// <summary>
        /// Moves a value struct through native memory: allocates a buffer of T's size, copies
        /// propValStruct in, lets CmGetProperty fill it, reads it back and frees it. The struct is
        /// returned whatever result holds, so callers must check result before using it.
        /// </summary>
        private static T GetProperty<T>(IntPtr sdkObj, IntPtr audioEndpointObj, String property, T propValStruct, ref CmErr result)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(propValStruct, intPtr, true);
            result = CmGetProperty(sdkObj, audioEndpointObj, property, intPtr);
            T t = Marshal.PtrToStructure<T>(intPtr);
            Marshal.FreeHGlobal(intPtr);
            return t;
        }
        /// <summary>
        /// Same round trip as the get helper but calls CmSetProperty. The read-back copy is
        /// returned, though the public SetProperty ignores it.
        /// </summary>
        private static T SetProperty<T>(IntPtr sdkObj, IntPtr audioEndpointObj, String property, T propValStruct, ref CmErr result)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(propValStruct, intPtr, true);
            result = CmSetProperty(sdkObj, audioEndpointObj, property, intPtr);
            T t = Marshal.PtrToStructure<T>(intPtr);
            Marshal.FreeHGlobal(intPtr);
            return t;
        }
        /// <summary>
        /// With either handle zero, nothing is called, pvs is left as it was and CE_UnknownError
        /// comes back. A zeroed struct is always sent, so the incoming pvs content never reaches
        /// the SDK.
        /// </summary>
        private static CmErr GetProperty(IntPtr sdkObj, IntPtr audioEndpointObj, String property, /*in out*/ ref CmValueINT32 pvs)
        {
            CmErr result = CmErr.CE_UnknownError;
            if (audioEndpointObj != IntPtr.Zero && sdkObj != IntPtr.Zero)
            {
                pvs = GetProperty(sdkObj, audioEndpointObj, property, default(CmValueINT32), ref result);
            }
            return result;
        }
        /// <summary>
        /// Unlike the INT32 overload, the current pvs content is what gets sent.
        /// </summary>
        private static CmErr GetProperty(IntPtr sdkObj, IntPtr audioEndpointObj, String property, /*in out*/ ref CmValueString pvs)
        {
            CmErr result = CmErr.CE_UnknownError;
            if (audioEndpointObj != IntPtr.Zero && sdkObj != IntPtr.Zero)
            {
                pvs = GetProperty(sdkObj, audioEndpointObj, property, pvs, ref result);
            }
            return result;
        }
        /// <summary>
        /// Exact, case-sensitive match: "Speaker" gives CJT_Speaker, while "speaker" or any
        /// unlisted text gives CJT_Unknown.
        /// </summary>
        static private CmJackType ToJackType(String strJackType)
        {
            if (strJackType == "Speaker") { return CmJackType.CJT_Speaker; }
            else if (strJackType == "Microphone") { return CmJackType.CJT_Microphone; }
            else if (strJackType == "Line") { return CmJackType.CJT_Line; }
            else if (strJackType == "SPDIF") { return CmJackType.CJT_SPDIF; }
            else if (strJackType == "Aux") { return CmJackType.CJT_Aux; }
            else if (strJackType == "CDPlayer") { return CmJackType.CJT_CDPlayer; }
            else if (strJackType == "Headphone") { return CmJackType.CJT_Headphone; }
            else if (strJackType == "StereoMix") { return CmJackType.CJT_StereoMix; }
            else if (strJackType == "HDMI") { return CmJackType.CJT_HDMI; }
            else if (strJackType == "DesktopMicrophone") { return CmJackType.CJT_DesktopMicrophone; }
            else if (strJackType == "SPDIFInRCA") { return CmJackType.CJT_SPDIFInRCA; }
            else if (strJackType == "SpeakerQuarter") { return CmJackType.CJT_SpeakerQuarter; }
            else if (strJackType == "Headset") { return CmJackType.CJT_Headset; }
            else if (strJackType == "DesktopSpeaker") { return CmJackType.CJT_DesktopSpeaker; }
            else if (strJackType == "FrontMic") { return CmJackType.CJT_FrontMic; }
            else if (strJackType == "FrontHeadphone") { return CmJackType.CJT_FrontHeadphone; }
            else if (strJackType == "EchoSuppressingSpeakerphone") { return CmJackType.CJT_EchoSuppressingSpeakerphone; }
            else if (strJackType == "SpeakerPhone") { return CmJackType.CJT_SpeakerPhone; }
            else if (strJackType == "MicrophoneArray") { return CmJackType.CJT_MicrophoneArray; }
            else if (strJackType == "CommunicationSpeaker") { return CmJackType.CJT_CommunicationSpeaker; }
            return CmJackType.CJT_Unknown;
        }
        /// <summary>
        /// Walks endpoints in SDK index order and returns the first one that passes every filter.
        /// It returns IntPtr.Zero when the count can't be read or no endpoint passes. An empty
        /// friendlyName or deviceID skips that filter; with both empty and no jack-type filter for
        /// the flow, the first endpoint of that flow is returned.
        /// </summary>
        private static IntPtr GetTargetAudioEndpoint(IntPtr sdkObj,
            CmDataFlow dataFlow,
            string friendlyName,
            string deviceID)
        {
            IntPtr audioEndpointObj = IntPtr.Zero;
            int count = 0;
            if (CmErr.CE_OK != CmGetAudioEndpointCount(sdkObj, ref count))
            {
                return audioEndpointObj;
            }
            else
            {
                for (int i = 0; i < count; ++i)
                {
                    // An endpoint whose handle can't be fetched is skipped, and the loop goes on.
                    if (CmErr.CE_OK == CmGetAudioEndpointByIndex(sdkObj, i, ref audioEndpointObj))
                    {
                        // 验证datafolow 
                        CmValueINT32 pvs = default(CmValueINT32);
                        // A failed data-flow read rejects the endpoint just like a mismatch.
                        if (CmErr.CE_OK == GetProperty(sdkObj, audioEndpointObj, "GetDataFlow", ref pvs) && pvs.value == (int)dataFlow)
                        {
                            // 验证friendly Name
                            CmValueString pvs1 = default(CmValueString);
                            if (friendlyName != "")
                            {
                                // This is a substring match, so "Speaker" also matches "Speakers
                                // (USB)". A failed name read rejects the endpoint.
                                if (CmErr.CE_OK != GetProperty(sdkObj, audioEndpointObj, "GetDeviceFriendlyName", ref pvs1) || !pvs1.value.Contains(friendlyName))
                                {
                                    continue;
                                }
                            }
                            // 验证 deviceID
                            if (deviceID != "")
                            {
                                // Reusing pvs1 here overwrites the friendly name, which is why
                                // strFoundDeviceID holds the ID when one was given.
                                if (CmErr.CE_OK != GetProperty(sdkObj, audioEndpointObj, "GetDeviceID", ref pvs1) || !pvs1.value.Contains(deviceID))
                                {
                                    continue;
                                }
                            }
                            // 验证 JackType
                            if (dataFlow == CmDataFlow.CDF_Render && strRenderJackType != "")
                            {
                                // The return code is ignored. A zeroed struct is sent, so a
                                // failed read that leaves it as it was compares as CJT_Unknown.
                                GetProperty(sdkObj, audioEndpointObj, "GetJackType", ref pvs);
                                // An unlisted jack-type name maps to CJT_Unknown (0), so only
                                // endpoints whose read gives 0 pass. For example, "Speakers"
                                // matches no speaker jack.
                                if (pvs.value != (int)ToJackType(strRenderJackType))
                                {
                                    continue;
                                }
                            }
                            if (dataFlow == CmDataFlow.CDF_Capture && strCaptureJackType != "")
                            {
                                GetProperty(sdkObj, audioEndpointObj, "GetJackType", ref pvs);
                                if (pvs.value != (int)ToJackType(strCaptureJackType))
                                {
                                    continue;
                                }
                            }

                            // A "??" is needed because pvs1 stays default, with a null value, when
                            // both filters are empty.
                            strFoundDeviceID = pvs1.value ?? "";
                            return audioEndpointObj;
                        }
                    }
                }
            }
            // Reached when the list is empty or every endpoint was rejected.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Writes the integer _value to the property named key on the first matching endpoint.
        /// Codes: 0 success, -1 init failed, -2 list rebuild failed, -3 no matching endpoint, -4
        /// set failed, -5 release failed. A release failure replaces any earlier code, so a missing
        /// endpoint plus a failed release returns -5, not -3.
        /// </summary>
        public static int SetProperty(
           string key,
           int _value,
           CmDataFlow dataFlow,
           string deviceFriendlyName,
           string deviceID)
        {
            int _result = 0;
            IntPtr sdkObj = IntPtr.Zero;
            // 直接获取 AudioEndPointObj 
            if (CmErr.CE_OK != CmVelvoniaONEInit(ref sdkObj))
            {
                // No handle exists yet, so this exit skips the release.
                return -1;
            }

            if (CmErr.CE_OK != CmRebuildDeviceList(sdkObj))
            {
                _result = -2;
            }
            else
            {
                // 设置指定audioEndpoint属性值
                IntPtr audioEndpointObj = GetTargetAudioEndpoint(
                    sdkObj,
                  dataFlow,
                  deviceFriendlyName,
                  deviceID);
                if (audioEndpointObj == IntPtr.Zero)
                {
                    _result = -3;
                }
                else
                {
                    CmErr result = CmErr.CE_UnknownError;
                    CmValueINT32 pvs = new CmValueINT32();
                    pvs.value = _value;
                    SetProperty(sdkObj, audioEndpointObj, key, pvs, ref result);
                    if (CmErr.CE_OK != result)
                    {
                        _result = -4;
                    }
                }
            }

            // Runs on every path after a successful init, including the -2, -3 and -4 ones.
            if (CmErr.CE_OK != CmVelvoniaONEUninit(sdkObj))
            {
                return -5;
            }

            return _result;
        }

        /// <summary>
        /// Reads the property named key from the first matching endpoint into _value, with the same
        /// codes as SetProperty.
        /// </summary>
        public static int GetProperty(
           string key,
           ref int _value,
           CmDataFlow dataFlow,
           string deviceFriendlyName,
           string deviceID)
        {
            int _result = 0;
            IntPtr sdkObj = IntPtr.Zero;
            // 直接获取 AudioEndPointObj 
            if (CmErr.CE_OK != CmVelvoniaONEInit(ref sdkObj))
            {
                return -1;
            }

            if (CmErr.CE_OK != CmRebuildDeviceList(sdkObj))
            {
                _result = -2;
            }
            else
            {
                // 读取指定audioEndpoint属性值
                IntPtr audioEndpointObj = GetTargetAudioEndpoint(
                    sdkObj,
                  dataFlow,
                  deviceFriendlyName,
                  deviceID);
                if (audioEndpointObj == IntPtr.Zero)
                {
                    _result = -3;
                }
                else
                {
                    CmErr result = CmErr.CE_UnknownError;
                    CmValueINT32 pvs = GetProperty(sdkObj, audioEndpointObj, key, default(CmValueINT32), ref result);
                    if (CmErr.CE_OK != result)
                    {
                        _result = -4;
                    }
                    else
                    {
                        // _value changes only here, yet a later release failure can still return
                        // -5 after it was set.
                        _value = pvs.value;
                    }
                }
            }

            if (CmErr.CE_OK != CmVelvoniaONEUninit(sdkObj))
            {
                return -5;
            }

            return _result;
        }

        /// <summary>
        /// Searches render endpoints first, and capture ones only if none matched, using a
        /// substring match on the device ID. deviceExist is set to false only after the list is
        /// rebuilt, so on -1 or -2 it keeps the caller's value. The static jack-type filters also
        /// apply, so an ID on an endpoint with another jack type reports false. An empty deviceID
        /// reports true if any endpoint of either flow passes.
        /// </summary>
        public static int CheckDeviceIDExist(string deviceID, ref bool deviceExist)
        {
            int _result = 0;
            IntPtr sdkObj = IntPtr.Zero;
            // 直接获取 AudioEndPointObj 
            if (CmErr.CE_OK != CmVelvoniaONEInit(ref sdkObj))
            {
                return -1;
            }

            if (CmErr.CE_OK != CmRebuildDeviceList(sdkObj))
            {
                _result = -2;
            }
            else
            {
                deviceExist = false;
                // 搜索播放设备
                IntPtr audioEndpointObj = GetTargetAudioEndpoint(
                    sdkObj,
                  CmDataFlow.CDF_Render,
                  "",
                  deviceID);
                if (audioEndpointObj != IntPtr.Zero)
                {
                    deviceExist = true;
                    _result = 0;
                }                       
                else
                {
                    // 搜索录音设备
                    audioEndpointObj = GetTargetAudioEndpoint(
                        sdkObj,
                      CmDataFlow.CDF_Capture,
                      "",
                      deviceID);
                    if (audioEndpointObj != IntPtr.Zero)
                    {
                        deviceExist = true;
                        _result = 0;
                    }
                  
                }
            }

            if (CmErr.CE_OK != CmVelvoniaONEUninit(sdkObj))
            {
                return -5;
            }

            return _result;
        }

        /// <summary>
        /// On success the caller owns sdkObj and must pass it to CloseEventCallbackValue; when the
        /// callback can't be set, it is released here and zeroed. The result of init is ignored,
        /// and only a non-zero handle is checked.
        /// </summary>
        public static CmErr SetEventCallbackValue(
            ref IntPtr sdkObj,
            CmValueEventCallback cmValue)
        {
            //  初始化sdk obj

            CmErr result = CmErr.CE_UnknownError;

            CmVelvoniaONEInit(ref sdkObj);
            if (sdkObj != IntPtr.Zero)
            {
                // 为结构体cmValue分配内存
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CmValueEventCallback)));
                // 将结构体转换成指针
                Marshal.StructureToPtr(cmValue, ptr, false);
                // 设置事件回调
                result = CmSetEventCallback(sdkObj, ptr);
                // 最后释放Ptr
                Marshal.FreeHGlobal(ptr);
                // On failure the handle is released and zeroed here, so the caller must not close
                // it again.
                if (CmErr.CE_OK != result)
                {
                    CmVelvoniaONEUninit(sdkObj);
                    sdkObj = IntPtr.Zero;
                }
            }

            return result;
        }

        /// <summary>
        /// Releases the handle that SetEventCallbackValue left set and returns the SDK's result
        /// unchanged.
        /// </summary>
        public static CmErr CloseEventCallbackValue(IntPtr sdkObj)
        {
            // 释放sdk对象
            return CmVelvoniaONEUninit(sdkObj);
        }
    }
}
