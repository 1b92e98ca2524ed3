/*
 * Holds the fields of one device-list entry as a plain mutable record. The constructor sets every
 * string to "" rather than null, the enums to their zero members and audioEndpointObj to a zero
 * handle. A fresh instance can therefore be read without null checks.
 */
using System;
using static SOLNONIX.SolnoNix;

namespace SOLNONIX
{
    // 设备列表中JD设备对象
    public class JackDeviceInfo
    {
        public int deviceListIndex;
        public CmJackType jackType;
        public CmDataFlow dataFlow;
        public DEVICESTATE deviceState;
        public string deviceFriendlyName;//AudioEndpointFriendlyName
        public string deviceId;//主声卡驱动下audioEndpointObj的deviceID
        public string extraInfo;         //描述
        public string instanceID;        //JD设备实例id
        public string symbolicLink;      //路径
        public ulong zalrerelDSP0;//整型CmediaDSP0
        public int maxChannels;//最大声道数
        /// <summary>
        /// nint is the same type as IntPtr, so IntPtr.Zero assigns without a cast.
        /// </summary>
        public nint audioEndpointObj;
        public JackDeviceInfo()
        {
            deviceListIndex = 0;
            jackType = CmJackType.CJT_Unknown;
            dataFlow = CmDataFlow.CDF_Render;
            deviceState = DEVICESTATE.UnknowState;
            deviceFriendlyName = "";
            deviceId = "";
            extraInfo = "";
            instanceID = "";
            symbolicLink = "";
            zalrerelDSP0 = 0;
            maxChannels = 0;
            audioEndpointObj = IntPtr.Zero;

        }

    }
}
