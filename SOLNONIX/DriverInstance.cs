/*
 * Wraps two native SDKs behind one process-wide object: an audio-endpoint SDK (SolnoNix), whose
 * handle is sdkObj, and a HID SDK, whose handle is HIDsdkObj. Callers first init each SDK and then
 * rebuild its device list. FindHeadTrackingEndpoint then chooses an audio endpoint by name and
 * reads VID and PID from its device ID, and OnHIDInit picks the HID endpoint matching those IDs.
 * Head-tracking setters shift values into non-negative ranges before writing them to the chosen
 * audio endpoint. Every property call copies a value struct into unmanaged memory, calls native
 * code, and copies the result back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SOLNONIX
{
    /// <summary>
    /// One shared instance is reached through getInstance. All handles, lists and chosen endpoints
    /// live in its fields, so every caller reads and changes the same state.
    /// </summary>
    public class DriverInstance
    {
        /// <summary>
        /// Created eagerly when the class is first used. Because the constructor is private, this
        /// is the only instance that can exist.
        /// </summary>
        private static DriverInstance instance = new DriverInstance();

        /// <summary>
        /// OnHIDInit compares endpoints against these IDs. HIDSDKInit sets them, and
        /// FindHeadTrackingEndpoint overwrites them when the chosen jack's device ID carries VID_
        /// or PID_ tokens, so whichever call runs later decides the match.
        /// </summary>
        private ushort HIDVID;
        private ushort HIDPID;

        /// <summary>
        /// Input report ID an endpoint must report as its InputValueCapReportID to be picked by
        /// OnHIDInit.
        /// </summary>
        private const int HIDInputReportID = 0x55;
        /// <summary>
        /// Filled by RefreshDeviceList with one entry per endpoint whose handle lookup succeeded,
        /// and searched in order by FindHeadTrackingEndpoint.
        /// </summary>
        public List<JackDeviceInfo> JackDeviceList = new List<JackDeviceInfo>();
        /// <summary>
        /// Raw HID endpoint handles from RefreshHIDEndpoints. OnHIDInit scans them in this order
        /// and keeps the first match.
        /// </summary>
        public List<IntPtr> HIDEndpointsList = new List<IntPtr>();
        /// <summary>
        /// Every head-tracking getter and setter targets this audio endpoint. It stays zero until
        /// FindHeadTrackingEndpoint matches, and while it is zero those calls return
        /// CE_UnknownError without reaching native code.
        /// </summary>
        public IntPtr headTrackingEndpointObj = IntPtr.Zero;
        /// <summary>
        /// The HID endpoint chosen by OnHIDInit. SetHIDEventCallbackValue for HID data uses this
        /// field instead of taking a handle argument.
        /// </summary>
        public IntPtr HIDEndpoint = IntPtr.Zero;

        /// <summary>
        /// Audio SDK handle. The audio property and event-callback wrappers check it against zero
        /// first, so they do nothing before SDKInit succeeds or after SDKUninit clears it.
        /// </summary>
        private IntPtr sdkObj = IntPtr.Zero;
        /// <summary>
        /// HID SDK handle. The HID property and callback wrappers check it against zero in the same
        /// way as sdkObj.
        /// </summary>
        private IntPtr HIDsdkObj = IntPtr.Zero;

        private DriverInstance() { }

        public static DriverInstance getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Zeroes sdkObj, then lets the native init write the new handle into it by ref. Returns
        /// true only for CE_OK. On failure sdkObj is not cleared again, so it holds whatever the
        /// native call left there.
        /// </summary>
        public bool SDKInit()
        {
            sdkObj = IntPtr.Zero;
            SolnoNix.CmErr ret = SolnoNix.CmVelvoniaONEInit(ref sdkObj);
            if (ret != SolnoNix.CmErr.CE_OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the audio SDK. sdkObj is zeroed only on CE_OK; after a failed uninit it keeps
        /// its old value, and the guarded wrappers still pass their non-zero check.
        /// </summary>
        public bool SDKUninit()
        {
            SolnoNix.CmErr ret = SolnoNix.CmVelvoniaONEUninit(sdkObj);
            if (ret != SolnoNix.CmErr.CE_OK)
            {
                return false;
            }
            sdkObj = IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// Stores the IDs that OnHIDInit will look for before creating the handle, so they are kept
        /// even when init fails. A later FindHeadTrackingEndpoint may replace them.
        /// </summary>
        public bool HIDSDKInit(ushort hidVid, ushort hidPid)
        {
            HIDVID = hidVid;
            HIDPID = hidPid;

            HIDsdkObj = IntPtr.Zero;
            var ret = HIDSDK.CmHIDSDKInit(ref HIDsdkObj);
            if (ret != HIDSDK.CmErr.CE_OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors SDKUninit for the HID handle: HIDsdkObj is zeroed only when the native uninit
        /// returns CE_OK.
        /// </summary>
        public bool HIDSDKUninit()
        {
            var ret = HIDSDK.CmHIDSDKUninit(HIDsdkObj);
            if (ret != HIDSDK.CmErr.CE_OK)
            {
                return false;
            }
            HIDsdkObj = IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// Rebuilds the audio endpoint list and snapshots each endpoint into a JackDeviceInfo. The
        /// list is cleared first, so a failed rebuild or count leaves it empty rather than stale. A
        /// failed property read is logged and that field keeps its default, but the entry is still
        /// added.
        /// </summary>
        public void RefreshDeviceList()
        {
            JackDeviceList.Clear();

            SolnoNix.CmErr ret = SolnoNix.CmRebuildDeviceList(sdkObj);
            Console.WriteLine("CmRebuildDeviceList");

            if (ret == SolnoNix.CmErr.CE_OK)
            {
                int count = 0;
                ret = SolnoNix.CmGetAudioEndpointCount(sdkObj, ref count);
                Console.WriteLine(string.Format("CmGetAudioEndpointCount, count: {0}", count));

                if (ret == SolnoNix.CmErr.CE_OK)
                {
                    // Entries are added only when the handle lookup succeeds, so list positions
                    // can drift from deviceListIndex. For example, with count 3 and index 1
                    // failing, the list holds two entries, with indexes 0 and 2.
                    for (int index = 0; index < count; index++)
                    {
                        IntPtr audioEndpointObj = IntPtr.Zero;
                        JackDeviceInfo jackInfo = new JackDeviceInfo();
                        jackInfo.deviceListIndex = index;
                        ret = SolnoNix.CmGetAudioEndpointByIndex(sdkObj, index, ref audioEndpointObj);
                        Console.WriteLine(string.Format("CmGetAudioEndpointByIndex, index: {0}, audioEndpointObj: {1}", index, audioEndpointObj));
                        if (ret == SolnoNix.CmErr.CE_OK)
                        {
                            jackInfo.audioEndpointObj = audioEndpointObj;

                            // Device Friendly Name
                            SolnoNix.CmValueString valueString = new SolnoNix.CmValueString();
                            // The calls pass SolnoNix value types, so overload resolution routes
                            // them to the sdkObj wrappers rather than the HID ones.
                            if ((ret = GetProperty(audioEndpointObj, "GetDeviceFriendlyName", ref valueString)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.deviceFriendlyName = valueString.value;
                                Console.WriteLine(string.Format("GetDeviceFriendlyName, audioEndpointObj: {0}, GetDeviceFriendlyName: {1}", audioEndpointObj, valueString.value));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetDeviceFriendlyName Failed, audioEndpointObj: {0}, ErrorCode: {1}", audioEndpointObj, ret.ToString()));
                            }

                            // Jack Type
                            SolnoNix.CmValueINT32 cmValueINT32 = new SolnoNix.CmValueINT32();
                            // The native INT32 is cast straight to the enum. A value with no named
                            // member is kept as the raw number.
                            if ((ret = GetProperty(audioEndpointObj, "GetJackType", ref cmValueINT32)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.jackType = (SolnoNix.CmJackType)cmValueINT32.value;
                                Console.WriteLine(string.Format("GetJackType, FriendlyName: {0}, GetJackType: {1}", jackInfo.deviceFriendlyName, cmValueINT32.value.ToString()));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetJackType Failed, FriendlyName: {0}, ErrorCode: {1}", jackInfo.deviceFriendlyName, ret.ToString()));
                            }

                            // DataFlow
                            SolnoNix.CmValueINT32 cmValueDataFlow = new SolnoNix.CmValueINT32();
                            if ((ret = GetProperty(audioEndpointObj, "GetDataFlow", ref cmValueDataFlow)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.dataFlow = (SolnoNix.CmDataFlow)cmValueDataFlow.value;
                                Console.WriteLine(string.Format("GetDataFlow, FriendlyName: {0}, GetDataFlow: {1}", jackInfo.deviceFriendlyName, cmValueDataFlow.value));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetDataFlow Failed, FriendlyName: {0}, ErrorCode: {1}", jackInfo.deviceFriendlyName, ret.ToString()));
                            }

                            // Device Id
                            SolnoNix.CmValueString cmValueDeviceId = new SolnoNix.CmValueString();
                            if ((ret = GetProperty(audioEndpointObj, "GetDeviceID", ref cmValueDeviceId)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.deviceId = cmValueDeviceId.value;
                                Console.WriteLine(string.Format("GetDeviceID, FriendlyName: {0}, GetDeviceID: {1}", jackInfo.deviceFriendlyName, cmValueDeviceId.value));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetDeviceID Failed, FriendlyName: {0}, ErrorCode: {1}", jackInfo.deviceFriendlyName, ret.ToString()));
                            }

                            // ExtraInfo
                            SolnoNix.CmValueString cmValueExtraInfo = new SolnoNix.CmValueString();
                            if ((ret = GetProperty(audioEndpointObj, "GetExtraInfo", ref cmValueExtraInfo)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.extraInfo = cmValueExtraInfo.value;
                                Console.WriteLine(string.Format("GetExtraInfo, FriendlyName: {0}, GetExtraInfo: {1}", jackInfo.deviceFriendlyName, cmValueExtraInfo.value));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetExtraInfo Failed, FriendlyName: {0}, ErrorCode: {1}", jackInfo.deviceFriendlyName, ret.ToString()));
                            }

                            // InstanceID
                            SolnoNix.CmValueString cmValueInstanceID = new SolnoNix.CmValueString();
                            if ((ret = GetProperty(audioEndpointObj, "GetInstanceID", ref cmValueInstanceID)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.instanceID = cmValueInstanceID.value;
                                Console.WriteLine(string.Format("GetInstanceID, FriendlyName: {0}, GetInstanceID: {1}", jackInfo.deviceFriendlyName, cmValueInstanceID.value));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetInstanceID Failed, FriendlyName: {0}, ErrorCode: {1}", jackInfo.deviceFriendlyName, ret.ToString()));
                            }

                            // SymbolicLink
                            SolnoNix.CmValueString cmValueSymbolicLink = new SolnoNix.CmValueString();
                            if ((ret = GetProperty(audioEndpointObj, "GetSymbolicLink", ref cmValueSymbolicLink)) == SolnoNix.CmErr.CE_OK)
                            {
                                jackInfo.symbolicLink = cmValueSymbolicLink.value;
                                Console.WriteLine(string.Format("GetSymbolicLink, FriendlyName: {0}, GetSymbolicLink: {1}", jackInfo.deviceFriendlyName, cmValueSymbolicLink.value));
                            }
                            else
                            {
                                Console.WriteLine(string.Format("GetSymbolicLink Failed, FriendlyName: {0}, ErrorCode: {1}", jackInfo.deviceFriendlyName, ret.ToString()));
                            }
                            // Reached even when some property reads above failed, so any string
                            // field of the entry may still hold its default.
                            JackDeviceList.Add(jackInfo);
                        }
                        else
                        {
                            Console.WriteLine(string.Format("CmGetAudioEndpointByIndex Failed, index: {0}, audioEndpointObj: {1}, ErrorCode: {2}", index, audioEndpointObj, ret.ToString()));
                        }
                    }
                }
                else
                {
                    Console.WriteLine(string.Format("CmGetAudioEndpointCount Failed, ErrorCode: {0}", ret.ToString()));
                }
            }
            else
            {
                Console.WriteLine(string.Format("CmRebuildDeviceList Failed, ErrorCode: {0}", ret.ToString()));
            }

        }

        /// <summary>
        /// Like RefreshDeviceList, this clears HIDEndpointsList first, so it holds only the handles
        /// of this rebuild.
        /// </summary>
        public void RefreshHIDEndpoints()
        {
            HIDEndpointsList.Clear();
            // If the rebuild or the count fails, nothing is added and the list stays empty. A
            // failed lookup for one index drops that handle without a log line, unlike
            // RefreshDeviceList.
            HIDSDK.CmErr ret = HIDSDK.CmRebuildDeviceList(HIDsdkObj);
            Console.WriteLine(string.Format("CmRebuildDeviceList, HIDsdkObj: {0}", HIDsdkObj));

            if (ret == HIDSDK.CmErr.CE_OK)
            {
                int count = 0;
                ret = HIDSDK.CmGetHIDEndpointCount(HIDsdkObj, ref count);
                Console.WriteLine(string.Format("CmGetHIDEndpointCount, HIDsdkObj: {0}, count: {1}", HIDsdkObj, count));

                if (ret == HIDSDK.CmErr.CE_OK)
                {
                    for (int index = 0; index < count; index++)
                    {
                        IntPtr HIDEndpointObj = IntPtr.Zero;
                        ret = HIDSDK.CmGetHIDEndpointByIndex(HIDsdkObj, index, ref HIDEndpointObj);
                        Console.WriteLine(string.Format("CmGetHIDEndpointByIndex, HIDsdkObj: {0}, index: {1}, hidEndpointObj: {2}", HIDsdkObj, index, HIDEndpointObj));
                        if (ret == HIDSDK.CmErr.CE_OK)
                        {
                            HIDEndpointsList.Add(HIDEndpointObj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first HID endpoint whose VendorID and ProductID equal HIDVID and HIDPID and
        /// whose InputValueCapReportID equals HIDInputReportID, and stores it in HIDEndpoint.
        /// Returns CE_OK only on a match; an empty list, no match, or failed reads all give
        /// CE_DeviceNotFound, and HIDEndpoint then keeps its old value. HIDSDKInit and
        /// RefreshHIDEndpoints must run first.
        /// </summary>
        public HIDSDK.CmErr OnHIDInit(IntPtr hwnd)
        {
            HIDSDK.CmErr ret = HIDSDK.CmErr.CE_DeviceNotFound;
            if (HIDEndpointsList.Count != 0)
            {
                foreach (IntPtr hidEndpointObj in HIDEndpointsList)
                {
                    // Fresh structs for each endpoint, so values read from a previous endpoint
                    // never carry into this comparison.
                    HIDSDK.CmValueINT32 cmValueVID = new HIDSDK.CmValueINT32();
                    HIDSDK.CmValueINT32 cmValuePID = new HIDSDK.CmValueINT32();
                    HIDSDK.CmValueOperationINT32 InputValueCapReportID = new HIDSDK.CmValueOperationINT32();
                    // The reads are nested: a failed VendorID read skips ProductID and the report
                    // ID for this endpoint.
                    if ((ret = GetProperty(hidEndpointObj, "VendorID", ref cmValueVID)) == HIDSDK.CmErr.CE_OK)
                    {
                        if ((ret = GetProperty(hidEndpointObj, "ProductID", ref cmValuePID)) == HIDSDK.CmErr.CE_OK)
                        {
                            if ((ret = GetProperty(hidEndpointObj, "InputValueCapReportID", ref InputValueCapReportID)) == HIDSDK.CmErr.CE_OK)
                            {
                                // The INT32 values are compared with the ushort fields after
                                // widening. For example, with HIDVID 0x1234 and HIDPID 0x5678, an
                                // endpoint with those IDs but report ID 0x54 is passed over.
                                if ((cmValueVID.value == HIDVID) && (cmValuePID.value == HIDPID) && (InputValueCapReportID.value == HIDInputReportID))
                                {
                                    ret = HIDSDK.CmErr.CE_OK;
                                    HIDEndpoint = hidEndpointObj;
                                    Console.WriteLine(string.Format("Found HID device. Vid: {0}, Pid: {1}.", cmValueVID.value, cmValuePID.value));
                                    // break skips the reset below, so ret leaves the loop as
                                    // CE_OK.
                                    break;
                                }
                            }
                        }
                    }

                    // Runs for every endpoint that did not match, including those whose reads
                    // failed, so after the loop ret is CE_DeviceNotFound unless break ran.
                    ret = HIDSDK.CmErr.CE_DeviceNotFound;
                }
                if (ret != HIDSDK.CmErr.CE_OK)
                {
                    Console.WriteLine("HID Device not found");
                }
            }
            return ret;
        }

        #region HeadTracking Diagnostics
        /// <summary>
        /// Takes the first four-hex-digit group after "VID_" and after "PID_" in the jack's
        /// deviceId and writes each through its ref argument. For example, a deviceId containing
        /// "VID_00FF&amp;PID_0102" yields VID 255 and PID 258. If a token is missing, that argument
        /// keeps its value. The prefixes match case-sensitively, but the digits may be either case.
        /// </summary>
        private void FindJackDeviceVIDPID(JackDeviceInfo Jack, ref UInt16 VID, ref UInt16 PID)
        {
            string deviceId = Jack.deviceId;

            // Only four digits are captured, so "VID_12345" yields 0x1234.
            Regex vidRegex = new Regex(@"VID_([0-9A-Fa-f]{4})");
            Match match = vidRegex.Match(deviceId);

            if (match.Success)
            {
                ushort vidValue;
                // NumberStyles.HexNumber parses bare hex digits with no 0x prefix.
                if (ushort.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, null, out vidValue))
                {
                    Console.WriteLine("HIDVID as ushort: " + vidValue.ToString());
                    VID = vidValue;
                }
                else
                {
                    Console.WriteLine("Failed to convert VID to ushort.");
                }
            }
            else
            {
                Console.WriteLine("VID not found in the input string.");
            }

            Regex pidRegex = new Regex(@"PID_([0-9A-Fa-f]{4})");
            match = pidRegex.Match(deviceId);

            if (match.Success)
            {
                ushort pidValue;
                if (ushort.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, null, out pidValue))
                {
                    Console.WriteLine("HIDPID as ushort: " + pidValue.ToString());
                    PID = pidValue;
                }
                else
                {
                    Console.WriteLine("Failed to convert PID to ushort.");
                }
            }
            else
            {
                Console.WriteLine("PID not found in the input string.");
            }
        }

        /// <summary>
        /// Scans JackDeviceList in order and takes the first render speaker whose friendly name
        /// contains the target as an ordinal, case-sensitive substring; an empty target matches the
        /// first render speaker. On a match it stores the endpoint handle and refreshes HIDVID and
        /// HIDPID. With no match, headTrackingEndpointObj and the IDs stay as they were.
        /// RefreshDeviceList must have run first.
        /// </summary>
        public bool FindHeadTrackingEndpoint(string targetDeviceFriendlyName)
        {
            bool bFind = false;
            // find target device and save device obj
            for (int i = 0; i < JackDeviceList.Count; i++)
            {
                string deviceFriendlyName = JackDeviceList[i].deviceFriendlyName;
                SolnoNix.CmDataFlow dataFlow = JackDeviceList[i].dataFlow;
                SolnoNix.CmJackType jackType = JackDeviceList[i].jackType;

                // compare
                if ((deviceFriendlyName.Contains(targetDeviceFriendlyName)) &&
                    (dataFlow == SolnoNix.CmDataFlow.CDF_Render) &&
                    (jackType == SolnoNix.CmJackType.CJT_Speaker))
                {
                    // Save headTrackingEndpointObj
                    headTrackingEndpointObj = JackDeviceList[i].audioEndpointObj;
                    // The fields are passed by ref, so the parser overwrites the IDs that
                    // OnHIDInit compares; run this before OnHIDInit for the jack's IDs to take
                    // effect.
                    FindJackDeviceVIDPID(JackDeviceList[i], ref HIDVID, ref HIDPID);
                    bFind = true;
                    Console.WriteLine("[FindHeadTrackingEndpoint] Found HeadTracking Endpoint");
                    break;
                }
            }
            if (!bFind)
            {
                Console.WriteLine("[FindHeadTrackingEndpoint] NOT Found HeadTracking Endpoint");
            }
            return bFind;
        }

        /// <summary>
        /// Writes each angle to the head-tracking endpoint offset by 180, so a yaw of -30 is sent
        /// as 150 and a yaw of 90 as 270. The inputs are not clamped, and the method reports
        /// nothing about each write's result.
        /// </summary>
        public void SetHeadAngleToAPO(int Yaw, int Pitch, int Roll)
        {
            
            SolnoNix.CmValueINT32 cmValueInt32_Yaw = new SolnoNix.CmValueINT32();
            cmValueInt32_Yaw.value = Yaw + 180;
            SetProperty(headTrackingEndpointObj, "HeadTracking_OrientationYaw", cmValueInt32_Yaw);

            SolnoNix.CmValueINT32 cmValueInt32_Pitch = new SolnoNix.CmValueINT32();
            cmValueInt32_Pitch.value = Pitch + 180;
            SetProperty(headTrackingEndpointObj, "HeadTracking_OrientationPitch", cmValueInt32_Pitch);

            SolnoNix.CmValueINT32 cmValueInt32_Roll = new SolnoNix.CmValueINT32();
            cmValueInt32_Roll.value = Roll + 180;
            SetProperty(headTrackingEndpointObj, "HeadTracking_OrientationRoll", cmValueInt32_Roll);
            
        }

        /// <summary>
        /// Clamps each horizontal offset into -99..99: 100 or more becomes 99, and -100 or less
        /// becomes -99. Each value is then mapped as value*10+1000, so the written range is
        /// 10..1990. For example, a posRight of 150 becomes 99 and is sent as 1990, and a posFront
        /// of -5 is sent as 950.
        /// </summary>
        public void SetHeadHPositionToAPO(int posRight, int posFront)
        {
            if (posRight >= 100)
            {
                posRight = 99;
            }
            else if (posRight <= -100)
            {
                posRight = -99;
            }

            if (posFront >= 100)
            {
                posFront = 99;
            }
            else if (posFront <= -100)
            {
                posFront = -99;
            }
            
            SolnoNix.CmValueINT32 cmValueInt32_RightValue = new SolnoNix.CmValueINT32();
            cmValueInt32_RightValue.value = posRight * 10 + 1000;
            
            SetProperty(headTrackingEndpointObj, "HeadTracking_PositionRight", cmValueInt32_RightValue);

            SolnoNix.CmValueINT32 cmValueInt32_FrontValue = new SolnoNix.CmValueINT32();
            cmValueInt32_FrontValue.value = posFront * 10 + 1000;
            SetProperty(headTrackingEndpointObj, "HeadTracking_PositionFront", cmValueInt32_FrontValue);

            Console.WriteLine(string.Format("Right Value: {0}, Front Value: {1}", cmValueInt32_RightValue.value, cmValueInt32_FrontValue.value));
        }

        /// <summary>
        /// Clamps the vertical offset to -80..80 and maps it as floor(value*12.5)+1000, giving
        /// 0..2000. Math.Floor rounds down even for negatives: 3 gives 37.5, then 37, sent as 1037,
        /// while -3 gives -37.5, then -38, sent as 962.
        /// </summary>
        public void SetHeadVPositionToAPO(int posTop)
        {
            if (posTop > 80)
            {
                posTop = 80;
            }
            else if (posTop < -80)
            {
                posTop = -80;
            }

            SolnoNix.CmValueINT32 cmValueInt32_TopValue = new SolnoNix.CmValueINT32();
            cmValueInt32_TopValue.value = Convert.ToInt32(Math.Floor(posTop * 12.5f)) + 1000;
            Console.WriteLine(string.Format("Top Value: {0}", cmValueInt32_TopValue.value));
            SetProperty(headTrackingEndpointObj, "HeadTracking_PositionTop", cmValueInt32_TopValue);         
        }

        /// <summary>
        /// Reads any INT32 property of the head-tracking endpoint by name. outValue is written only
        /// on CE_OK, so on failure the caller's value is left as it was.
        /// </summary>
        public SolnoNix.CmErr GetHeadTrackingProperty(string propertyName, ref int outValue)
        {
            SolnoNix.CmValueINT32 cmValueINT32 = new SolnoNix.CmValueINT32();
            var ret = GetProperty(headTrackingEndpointObj, propertyName, ref cmValueINT32);
            if (ret == SolnoNix.CmErr.CE_OK)
            {
                outValue = cmValueINT32.value;
            }
            return ret;
        }

        /// <summary>
        /// Writes the INT32 unchanged. Unlike the angle and position setters, no offset or clamping
        /// is applied, so inValue must already be in the encoded form.
        /// </summary>
        public SolnoNix.CmErr SetHeadTrackingProperty(string propertyName, int inValue)
        {
            SolnoNix.CmValueINT32 cmValueINT32 = new SolnoNix.CmValueINT32();
            cmValueINT32.value = inValue;
            return SetProperty(headTrackingEndpointObj, propertyName, cmValueINT32);
        }

        /// <summary>
        /// Decodes yaw, pitch and roll from a report of at least 16 bytes. Bytes 4-7, 8-11 and
        /// 12-15 each hold a 32-bit float, and bytes 0-3 are not read. For shorter input it returns
        /// -1 and leaves the outputs untouched; otherwise it returns 0.
        /// </summary>
        public int ToAngles(byte[] data, ref int outYaw, ref int outPitch, ref int outRoll)
        {
            byte[] byteYaw = new byte[4];
            byte[] bytePitch = new byte[4];
            byte[] byteRoll = new byte[4];

            float fYaw, fPitch, fRoll;

            if (data.Length >= 16)
            {
                // Each field is copied in reverse order before BitConverter.ToSingle, which reads
                // in the machine's byte order. On a little-endian machine this means the report
                // stores each float most-significant byte first.
                for (int i = 0; i < 4; i++)
                {
                    byteYaw[i] = data[7 - i];
                    bytePitch[i] = data[11 - i];
                    byteRoll[i] = data[15 - i];
                }
            }
            else
            {
                return -1;
            }

            fYaw = BitConverter.ToSingle(byteYaw, 0);
            fPitch = BitConverter.ToSingle(bytePitch, 0);
            fRoll = BitConverter.ToSingle(byteRoll, 0);

            // Convert.ToInt32 rounds to the nearest integer, sending halves to the even neighbour,
            // so 12.5 becomes 12 and 13.5 becomes 14. It throws OverflowException for NaN or for
            // values outside the Int32 range.
            outYaw = Convert.ToInt32(fYaw);
            outPitch = Convert.ToInt32(fPitch);
            outRoll = Convert.ToInt32(fRoll);

            return 0;
        }
        #endregion

        #region PropertyGet Func

        /// <summary>
        /// Shared marshalling step for the HID getters. It copies cmValue into an unmanaged block
        /// sized for T, lets CmGetProperty fill it, reads it back as a new T and frees the block.
        /// The status comes out through result. This overload differs from the SolnoNix one only in
        /// result's type, and that type picks between them.
        /// </summary>
        public static T GetProperty<T>(IntPtr sdkObj, IntPtr hidEndpointObj, string property, T cmValue, ref HIDSDK.CmErr result)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(cmValue, ptr, true);

            result = HIDSDK.CmGetProperty(sdkObj, hidEndpointObj, property, ptr);

            // The struct is read back before FreeHGlobal, because the block cannot be touched once
            // it is freed.
            var retValue = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);
            return retValue;
        }

        /// <summary>
        /// Same marshalling as the getter, but nothing is read back: the return value is the
        /// caller's own cmValue, not anything native code wrote into the block.
        /// </summary>
        public static T SetProperty<T>(IntPtr sdkObj, IntPtr hidEndpointObj, string property, T cmValue, ref HIDSDK.CmErr result)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(cmValue, ptr, true);

            result = HIDSDK.CmSetProperty(sdkObj, hidEndpointObj, property, ptr);

            Marshal.FreeHGlobal(ptr);
            return cmValue;
        }

        /// <summary>
        /// Guarded HID getter. If the endpoint or HIDsdkObj is zero, it returns CE_UnknownError and
        /// leaves cmValue as passed. Otherwise the caller's struct is sent as the starting contents
        /// and is replaced by the filled one. The HID getters below follow the same pattern.
        /// </summary>
        public HIDSDK.CmErr GetProperty(IntPtr hidEndpointObj, string property, ref HIDSDK.CmValueString cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((hidEndpointObj != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(HIDsdkObj, hidEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, HIDsdkObj: {0}, hidEndpointObj: {1}, Property: {2}, {3}", HIDsdkObj, hidEndpointObj, property, ToString(cmValue)));
            }
           
            return ret;
        }

        public HIDSDK.CmErr GetProperty(IntPtr hidEndpointObj, string property, ref HIDSDK.CmValueINT32 cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((hidEndpointObj != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                // This getter starts from a default struct instead of the caller's value, so
                // whatever cmValue held on entry never reaches native code.
                cmValue = GetProperty(HIDsdkObj, hidEndpointObj, property, default(HIDSDK.CmValueINT32), ref ret);
                Console.WriteLine(string.Format("CmGetProperty, HIDsdkObj: {0}, hidEndpointObj: {1}, Property: {2}, {3}", HIDsdkObj, hidEndpointObj, property, ToString(cmValue)));
            }
                
            return ret;
        }

        public HIDSDK.CmErr GetProperty(IntPtr hidEndpointObj, string property, ref HIDSDK.CmValueOperationINT32 cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((hidEndpointObj != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(HIDsdkObj, hidEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, HIDsdkObj: {0}, hidEndpointObj: {1}, Property: {2}, {3}", HIDsdkObj, hidEndpointObj, property, ToString(cmValue)));
            }
                
            return ret;
        }

        /// <summary>
        /// Reads a variable-size byte property into value. It hands over an unmanaged buffer of
        /// value.Length bytes, then copies cmValue.dataSize bytes back, so value must be at least
        /// as large as the size native code reports. On the guard path nothing is allocated.
        /// </summary>
        private HIDSDK.CmErr GetProperty(IntPtr hidEndpointObj, string property, ref byte[] value)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((hidEndpointObj != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                var cmValue = new HIDSDK.CmValueVariableSizedArrayBYTE()
                {
                    dataSize = value.Length,
                    data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * value.Length)
                };

                cmValue = GetProperty(HIDsdkObj, hidEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, HIDsdkObj: {0}, hidEndpointObj: {1}, Property: {2}, {3}", HIDsdkObj, hidEndpointObj, property, ToString(cmValue)));

                Marshal.Copy(cmValue.data, value, 0, cmValue.dataSize);
                Marshal.FreeHGlobal(cmValue.data);
            }
           
            return ret;
        }

        /// <summary>
        /// Reads the HID-data callback registration of the given endpoint: cmValue is marshalled
        /// in, filled by native code, copied back and logged. Both handles must be non-zero.
        /// </summary>
        public HIDSDK.CmErr GetHIDEventCallbackValue(IntPtr hidEndpointObj, ref HIDSDK.CmValueEventCallbackHIDData cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((hidEndpointObj != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HIDSDK.CmValueEventCallbackHIDData)));
                Marshal.StructureToPtr(cmValue, ptr, true);

                ret = HIDSDK.CmGetHIDEndpointEventCallback(HIDsdkObj, hidEndpointObj, ptr);

                cmValue = (HIDSDK.CmValueEventCallbackHIDData)Marshal.PtrToStructure(ptr, typeof(HIDSDK.CmValueEventCallbackHIDData));
                Marshal.FreeHGlobal(ptr);

                Console.WriteLine(string.Format("CmGetHIDEndpointEventCallback, HIDsdkObj: {0}, hidEndpointObj: {1}, {2}", HIDsdkObj, hidEndpointObj, ToString(cmValue)));
            }
            
            return ret;
        }

        /// <summary>
        /// Checks only HIDsdkObj, because the removal and arrival call takes the SDK handle and no
        /// endpoint.
        /// </summary>
        public HIDSDK.CmErr GetHIDEventCallbackValue(ref HIDSDK.CmValueEventCallbackHIDRemovalArrival cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((HIDsdkObj != IntPtr.Zero))
            {
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HIDSDK.CmValueEventCallbackHIDRemovalArrival)));
                Marshal.StructureToPtr(cmValue, ptr, true);

                ret = HIDSDK.CmGetEventCallbackHIDRemovalArrival(HIDsdkObj, ptr);

                cmValue = (HIDSDK.CmValueEventCallbackHIDRemovalArrival)Marshal.PtrToStructure(ptr, typeof(HIDSDK.CmValueEventCallbackHIDRemovalArrival));
                Marshal.FreeHGlobal(ptr);

                Console.WriteLine(string.Format("CmGetEventCallbackHIDRemovalArrival, HIDsdkObj: {0}, {1}", HIDsdkObj, ToString(cmValue)));
            }

            return ret;
        }
        #endregion

        #region PropertySet Func
        /// <summary>
        /// Copies value into a fresh unmanaged buffer, sends its pointer and size, logs it, and
        /// then frees the buffer. The log line reads from that buffer, so freeing has to come after
        /// it.
        /// </summary>
        private HIDSDK.CmErr SetProperty(IntPtr hidEndpointObj, string property, byte[] value)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((hidEndpointObj != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                var cmValue = new HIDSDK.CmValueVariableSizedArrayBYTE()
                {
                    dataSize = value.Length,
                    data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * value.Length)
                };

                Marshal.Copy(value, 0, cmValue.data, value.Length);

                cmValue = SetProperty(HIDsdkObj, hidEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmSetProperty, HIDsdkObj: {0}, hidEndpointObj: {1}, Property: {2}, {3}", HIDsdkObj, hidEndpointObj, property, ToString(cmValue)));

                Marshal.FreeHGlobal(cmValue.data);
            }
            
            return ret;
        }

        /// <summary>
        /// Registers the HID-data callback on HIDEndpoint, the endpoint chosen by OnHIDInit. Until
        /// OnHIDInit succeeds, it returns CE_UnknownError without calling native code.
        /// </summary>
        public HIDSDK.CmErr SetHIDEventCallbackValue(HIDSDK.CmValueEventCallbackHIDData cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((HIDEndpoint != IntPtr.Zero) &&
                (HIDsdkObj != IntPtr.Zero))
            {
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HIDSDK.CmValueEventCallbackHIDData)));
                Marshal.StructureToPtr(cmValue, ptr, false);

                ret = HIDSDK.CmSetHIDEndpointEventCallback(HIDsdkObj, HIDEndpoint, ptr);

                Marshal.FreeHGlobal(ptr);

                Console.WriteLine(string.Format("CmSetHIDEventCallback, HIDsdkObj: {0}, HIDEndpoint: {1}, {2}", this.HIDsdkObj, this.HIDEndpoint, ToString(cmValue)));
            }
            
            return ret;
        }

        /// <summary>
        /// SDK-wide removal and arrival registration, checked only on HIDsdkObj. The unmanaged copy
        /// is freed as soon as the call returns.
        /// </summary>
        public HIDSDK.CmErr SetHIDEventCallbackValue(HIDSDK.CmValueEventCallbackHIDRemovalArrival cmValue)
        {
            var ret = HIDSDK.CmErr.CE_UnknownError;
            if ((HIDsdkObj != IntPtr.Zero))
            {
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HIDSDK.CmValueEventCallbackHIDRemovalArrival)));
                Marshal.StructureToPtr(cmValue, ptr, false);

                ret = HIDSDK.CmSetEventCallbackHIDRemovalArrival(HIDsdkObj, ptr);

                Marshal.FreeHGlobal(ptr);

                Console.WriteLine(string.Format("CmSetHIDEventCallbackRemovalArrival, HIDsdkObj: {0}, {1}", this.HIDsdkObj, ToString(cmValue)));
            }

            return ret;
        }
        #endregion

        #region Log Func

        /// <summary>
        /// Reads the HID SDK's log settings. The native call takes only the settings pointer, and
        /// no handle check is made before it.
        /// </summary>
        public HIDSDK.CmErr GetLogSettings(IntPtr hidEndpointObj, ref HIDSDK.CmValueLogSettings cmValue)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HIDSDK.CmValueLogSettings)));
            Marshal.StructureToPtr(cmValue, ptr, true);

            var ret = HIDSDK.CmGetLogSettings(ptr);

            cmValue = (HIDSDK.CmValueLogSettings)Marshal.PtrToStructure(ptr, typeof(HIDSDK.CmValueLogSettings));
            Marshal.FreeHGlobal(ptr);

            Console.WriteLine(string.Format("CmGetLogSettings, {0}", ToString(cmValue)));

            return ret;
        }

        /// <summary>
        /// Writes log settings through the same single-pointer call. The unmanaged block is freed
        /// as soon as CmSetLogSettings returns.
        /// </summary>
        public HIDSDK.CmErr SetLogSettings(IntPtr hidEndpointObj, HIDSDK.CmValueLogSettings cmValue)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(HIDSDK.CmValueLogSettings)));
            Marshal.StructureToPtr(cmValue, ptr, false);

            var ret = HIDSDK.CmSetLogSettings(ptr);

            Marshal.FreeHGlobal(ptr);

            Console.WriteLine(string.Format("CmSetLogSettings, {0}", ToString(cmValue)));

            return ret;
        }
        #endregion

        #region Debug

        /// <summary>
        /// Formatters used only for the log lines. There is one overload per value struct, so each
        /// call resolves by its argument type.
        /// </summary>
        string ToString(HIDSDK.CmValueString value)
        {
            return string.Format("value: {0}", value.value);
        }

        string ToString(HIDSDK.CmValueINT32 value)
        {
            return string.Format("value: {0}", value.value);
        }

        string ToString(HIDSDK.CmValueOperationINT32 value)
        {
            return string.Format("value: {0}, operation: {1}", value.value, value.operation);
        }

        /// <summary>
        /// Reads dataSize bytes from the unmanaged data pointer, so it must run while that buffer
        /// is still allocated. Bytes print as spaced hex pairs; for example, 0x01 and 0xAB print as
        /// "01 AB".
        /// </summary>
        string ToString(HIDSDK.CmValueVariableSizedArrayBYTE value)
        {
            var data = new byte[value.dataSize];
            Marshal.Copy(value.data, data, 0, value.dataSize);
            return string.Format("dataSize: {0}, data: {1}", value.dataSize, BitConverter.ToString(data).Replace("-", " "));
        }

        string ToString(HIDSDK.CmValueEventCallbackHIDData value)
        {
            return string.Format("callback: {0}, userData: {1}", value.callback, value.userData);
        }

        string ToString(HIDSDK.CmValueEventCallbackHIDRemovalArrival value)
        {
            return string.Format("callback: {0}, userData: {1}", value.callback, value.userData);
        }

        string ToString(HIDSDK.CmValueLogSettings value)
        {
            return string.Format("type: {0}, filePath: {1}, callback: {2}, userData: {3}", value.logType, value.filePath, value.callback, value.userData);
        }

        #endregion
        #region PropertyGet Func

        /// <summary>
        /// SolnoNix counterpart of the generic getter above. It is chosen when the result argument
        /// is a SolnoNix.CmErr.
        /// </summary>
        public static T GetProperty<T>(IntPtr sdkObj, IntPtr audioEndpointObj, string property, T cmValue, ref SolnoNix.CmErr result)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(cmValue, ptr, true);

            result = SolnoNix.CmGetProperty(sdkObj, audioEndpointObj, property, ptr);

            var retValue = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);
            return retValue;
        }

        /// <summary>
        /// SolnoNix counterpart of the generic setter. It also returns the caller's own struct
        /// rather than anything read back.
        /// </summary>
        public static T SetProperty<T>(IntPtr sdkObj, IntPtr audioEndpointObj, string property, T cmValue, ref SolnoNix.CmErr result)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(cmValue, ptr, true);

            result = SolnoNix.CmSetProperty(sdkObj, audioEndpointObj, property, ptr);

            Marshal.FreeHGlobal(ptr);
            return cmValue;
        }

        /// <summary>
        /// Audio-side guarded getters. Each checks audioEndpointObj and sdkObj, returns
        /// CE_UnknownError without a native call if either is zero, and otherwise replaces cmValue
        /// with what native code wrote.
        /// </summary>
        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueString cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueINT32 cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                // The INT32 and range reads start from a default struct. The other audio getters
                // send the caller's cmValue as the starting contents.
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, default(SolnoNix.CmValueINT32), ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueRangeFloat cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, default(SolnoNix.CmValueRangeFloat), ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueChannelControlFloat cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                // The caller's cmValue, including its channel field, is what native code receives
                // with the request.
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueOperationINT32 cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueDeviceFormatINT32 cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        /// <summary>
        /// The caller's deviceFormat is sent in. The returned struct's value field is logged as the
        /// supported flag.
        /// </summary>
        public SolnoNix.CmErr GetProperty(IntPtr audioEndpointObj, string property, ref SolnoNix.CmValueIsSupportedDeviceFormat cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = GetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmGetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }
        #endregion

        #region PropertySet Func
        /// <summary>
        /// All the head-tracking setters go through this overload. Unlike the other setters it
        /// writes no log line, and when either handle is zero it returns CE_UnknownError without a
        /// native call.
        /// </summary>
        public SolnoNix.CmErr SetProperty(IntPtr audioEndpointObj, string property, SolnoNix.CmValueINT32 cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = SetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);

            }
            
            return ret;
        }

        /// <summary>
        /// Because the generic setter returns its input, the log line after the call shows the
        /// struct that was sent.
        /// </summary>
        public SolnoNix.CmErr SetProperty(IntPtr audioEndpointObj, string property, SolnoNix.CmValueChannelControlFloat cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = SetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmSetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr SetProperty(IntPtr audioEndpointObj, string property, SolnoNix.CmValueOperationINT32 cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = SetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmSetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }

        public SolnoNix.CmErr SetProperty(IntPtr audioEndpointObj, string property, SolnoNix.CmValueDeviceFormatINT32 cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((audioEndpointObj != IntPtr.Zero) &&
                (sdkObj != IntPtr.Zero))
            {
                cmValue = SetProperty(sdkObj, audioEndpointObj, property, cmValue, ref ret);
                Console.WriteLine(string.Format("CmSetProperty, sdkObj: {0}, audioEndpointObj: {1}, Property: {2}, {3}", sdkObj, audioEndpointObj, property, ToString(cmValue)));
            }
            
            return ret;
        }
        #endregion

        #region EventCallback Func
        /// <summary>
        /// Reads the audio SDK's registered callback and user data. It checks only sdkObj, because
        /// the call takes no endpoint.
        /// </summary>
        public SolnoNix.CmErr GetEventCallbackValue(ref SolnoNix.CmValueEventCallback cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((sdkObj != IntPtr.Zero))
            {
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SolnoNix.CmValueEventCallback)));
                Marshal.StructureToPtr(cmValue, ptr, true);

                ret = SolnoNix.CmGetEventCallback(sdkObj, ptr);

                cmValue = (SolnoNix.CmValueEventCallback)Marshal.PtrToStructure(ptr, typeof(SolnoNix.CmValueEventCallback));
                Marshal.FreeHGlobal(ptr);

                Console.WriteLine(string.Format("CmGetEventCallback, sdkObj: {0}, {1}", sdkObj, ToString(cmValue)));
            }

            return ret;
        }

        /// <summary>
        /// Registers the callback struct by value. The unmanaged copy is freed right after
        /// CmSetEventCallback returns.
        /// </summary>
        public SolnoNix.CmErr SetEventCallbackValue(SolnoNix.CmValueEventCallback cmValue)
        {
            var ret = SolnoNix.CmErr.CE_UnknownError;
            if ((sdkObj != IntPtr.Zero))
            {
                var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SolnoNix.CmValueEventCallback)));
                Marshal.StructureToPtr(cmValue, ptr, false);

                ret = SolnoNix.CmSetEventCallback(sdkObj, ptr);

                Marshal.FreeHGlobal(ptr);

                Console.WriteLine(string.Format("CmSetEventCallback, sdkObj: {0}, {1}", sdkObj, ToString(cmValue)));
            }

            return ret;
        }
        #endregion

        #region Log Func
        /// <summary>
        /// Private log helpers for the audio SDK. Like the HID versions, they make no handle check
        /// before the native call.
        /// </summary>
        private SolnoNix.CmErr GetLogSettings(ref SolnoNix.CmValueLogSettings cmValue)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SolnoNix.CmValueLogSettings)));
            Marshal.StructureToPtr(cmValue, ptr, true);

            var ret = SolnoNix.CmGetLogSettings(ptr);

            cmValue = (SolnoNix.CmValueLogSettings)Marshal.PtrToStructure(ptr, typeof(SolnoNix.CmValueLogSettings));
            Marshal.FreeHGlobal(ptr);

            Console.WriteLine(string.Format("CmGetLogSettings, {0}", ToString(cmValue)));

            return ret;
        }

        private SolnoNix.CmErr SetLogSettings(SolnoNix.CmValueLogSettings cmValue)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SolnoNix.CmValueLogSettings)));
            Marshal.StructureToPtr(cmValue, ptr, false);

            var ret = SolnoNix.CmSetLogSettings(ptr);

            Marshal.FreeHGlobal(ptr);

            Console.WriteLine(string.Format("CmSetLogSettings, {0}", ToString(cmValue)));

            return ret;
        }
        #endregion

        #region Debug

        /// <summary>
        /// Audio-side formatters matching the HID ones above.
        /// </summary>
        string ToString(SolnoNix.CmValueString value)
        {
            return string.Format("value: {0}", value.value);
        }

        string ToString(SolnoNix.CmValueINT32 value)
        {
            return string.Format("value: {0}", value.value);
        }

        /// <summary>
        /// Prints min, max and step in that order, without labels.
        /// </summary>
        string ToString(SolnoNix.CmValueRangeFloat value)
        {
            return string.Format("value: {0}, {1}, {2}", value.min, value.max, value.step);
        }

        string ToString(SolnoNix.CmValueChannelControlFloat value)
        {
            return string.Format("channel: {0}, value: {1}", value.channel, value.value);
        }

        string ToString(SolnoNix.CmValueOperationINT32 value)
        {
            return string.Format("value: {0}, operation: {1}", value.value, value.operation);
        }

        string ToString(SolnoNix.CmValueDeviceFormatINT32 value)
        {
            return string.Format("channels: {0}, bit depth: {1}, sample rate: {2}", value.channelNumber, value.bitDepth, value.sampleRate);
        }

        string ToString(SolnoNix.CmValueIsSupportedDeviceFormat value)
        {
            // Prints the supported flag first, then the channel count, bit depth and sample rate
            // of the format that was asked about.
            return string.Format("supported: {0}, channels: {1}, bit depth: {2}, sample rate: {3}", value.value, value.deviceFormat.channelNumber, value.deviceFormat.bitDepth, value.deviceFormat.sampleRate);
        }

        string ToString(SolnoNix.CmValueEventCallback value)
        {
            return string.Format("callback: {0}, userData: {1}", value.callback, value.userData);
        }

        string ToString(SolnoNix.CmValueLogSettings value)
        {
            return string.Format("type: {0}, filePath: {1}, callback: {2}, userData: {3}", value.logType, value.filePath, value.callback, value.userData);
        }
        #endregion
    }
}
