using System;
using System.Runtime.InteropServices;
using SOLNONIX;
using static SOLNONIX.SolnoNix;

namespace Example
{
    /// <summary>
    /// Runs the library's jobs once, in the order a head-tracking caller takes them, on the devices
    /// of the file that CM_DEVICES names.
    /// </summary>
    internal class Program
    {
        static void Main(string[] args)
        {
            DriverInstance driver = DriverInstance.getInstance();
            driver.SDKInit();
            driver.RefreshDeviceList();
            foreach (JackDeviceInfo jack in driver.JackDeviceList)
            {
                Console.WriteLine(string.Format("[Example] Endpoint: {0}, data flow: {1}, jack type: {2}, device ID: {3}", jack.deviceFriendlyName, jack.dataFlow, jack.jackType, jack.deviceId));
            }

            // The VID/PID that OnHIDInit looks for come from the head-tracking endpoint's device ID.
            driver.HIDSDKInit(0, 0);
            driver.FindHeadTrackingEndpoint("Ixveto CSP-102");
            driver.RefreshHIDEndpoints();
            driver.OnHIDInit(IntPtr.Zero);

            // Kept in a local until the end of Main, as long as the native side holds its pointer.
            HIDSDK.CmValueEventCallbackHIDData dataCallback = new HIDSDK.CmValueEventCallbackHIDData();
            dataCallback.callback = (sdkObj, hidEndpointObj, eventID, data, dataSize, userData) =>
            {
                byte[] report = new byte[dataSize];
                Marshal.Copy(data, report, 0, dataSize);
                int yaw = 0, pitch = 0, roll = 0;
                if (eventID == HIDSDK.CmHIDEventID.CHEID_DataArrival && driver.ToAngles(report, ref yaw, ref pitch, ref roll) == 0)
                {
                    driver.SetHeadAngleToAPO(yaw, pitch, roll);
                }
            };
            driver.SetHIDEventCallbackValue(dataCallback);

            int headYaw = 0, headPitch = 0, headRoll = 0;
            driver.GetHeadTrackingProperty("HeadTracking_OrientationYaw", ref headYaw);
            driver.GetHeadTrackingProperty("HeadTracking_OrientationPitch", ref headPitch);
            driver.GetHeadTrackingProperty("HeadTracking_OrientationRoll", ref headRoll);
            Console.WriteLine(string.Format("[Example] Driver head angles (degrees + 180): yaw {0}, pitch {1}, roll {2}", headYaw, headPitch, headRoll));

            bool enable = false;
            int setResult = IxvetoCSP102Helper.SetAINREnable(0, CmDataFlow.CDF_Render, true);
            int getResult = IxvetoCSP102Helper.GetAINREnable(0, CmDataFlow.CDF_Render, ref enable);
            Console.WriteLine(string.Format("[Example] AI noise reduction on playback: set {0}, get {1}, enabled: {2}", setResult, getResult, enable));

            driver.HIDSDKUninit();
            driver.SDKUninit();
            GC.KeepAlive(dataCallback.callback);
        }
    }
}
