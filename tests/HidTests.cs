/*
 * Checks how DriverInstance finds the head tracker's HID endpoint, delivers its reports and
 * reports endpoints that arrive or leave, using device files from Devices. Where a test needs the
 * endpoint, it calls HIDSDKInit, RefreshHIDEndpoints and OnHIDInit in that order. The constructor
 * clears HIDEndpoint because the shared instance keeps it from the previous test, and Dispose
 * uninitialises both SDKs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SOLNONIX;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The head tracker's jobs through DriverInstance, on the CmHIDSDK stand-in.
    /// </summary>
    public class HidTests : IDisposable
    {
        readonly DriverInstance driver = DriverInstance.getInstance();

        public HidTests()
        {
            driver.HIDEndpoint = IntPtr.Zero;
        }

        public void Dispose()
        {
            driver.HIDSDKUninit();
            driver.SDKUninit();
        }

        [Fact]
        public void OnHIDInit_PicksTheEndpointWithTheVidPidAndReportID()
        {
            // Each of OtherHid's three sections matches the tracker in two of VID, PID and report
            // ID but not the third, so only the fourth section, Tracker's, qualifies.
            Devices.Use(Devices.OtherHid + Devices.Tracker);
            Assert.True(driver.HIDSDKInit(0x0D8C, 0x024A));
            driver.RefreshHIDEndpoints();

            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.OnHIDInit(IntPtr.Zero));
            Assert.Equal(driver.HIDEndpointsList[3], driver.HIDEndpoint);
            Assert.True(driver.HIDSDKUninit());
        }

        [Fact]
        public void OnHIDInit_FindsNothingWhenNoEndpointMatches()
        {
            Devices.Use(Devices.OtherHid);
            Assert.True(driver.HIDSDKInit(0x0D8C, 0x024A));
            driver.RefreshHIDEndpoints();

            Assert.Equal(HIDSDK.CmErr.CE_DeviceNotFound, driver.OnHIDInit(IntPtr.Zero));
            // On failure HIDEndpoint stays zero; this check holds only because the constructor
            // reset it.
            Assert.Equal(IntPtr.Zero, driver.HIDEndpoint);
        }

        [Fact]
        public void OnHIDInit_LooksForTheVidPidOfTheHeadTrackingEndpoint()
        {
            Devices.Use(Devices.Audio + Devices.Tracker);
            // No [hid] section has VID and PID 0x1111, so success shows that the search used the
            // VID_0D8C and PID_024A in the selected speaker's device ID instead.
            Assert.True(driver.HIDSDKInit(0x1111, 0x1111));
            Assert.True(driver.SDKInit());
            driver.RefreshDeviceList();
            Assert.True(driver.FindHeadTrackingEndpoint("Ixveto CSP-102"));
            driver.RefreshHIDEndpoints();

            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.OnHIDInit(IntPtr.Zero));
        }

        [Fact]
        public void DataCallback_GetsTheReportsThatToAnglesReads()
        {
            Devices.Use(Devices.Tracker);
            driver.HIDSDKInit(0x0D8C, 0x024A);
            driver.RefreshHIDEndpoints();
            driver.OnHIDInit(IntPtr.Zero);
            var reports = new List<byte[]>();
            HIDSDK.fp_NotifyEventHIDData callback = (sdkObj, endpoint, eventID, data, dataSize, userData) =>
            {
                var report = new byte[dataSize];
                Marshal.Copy(data, report, 0, dataSize);
                if (eventID == HIDSDK.CmHIDEventID.CHEID_DataArrival && userData == (IntPtr)7) reports.Add(report);
            };

            // Registering delivers Tracker's three Report lines before the call returns, which is
            // why the count is checked right after it. userData 7 lets the callback ignore
            // deliveries made for any other registration.
            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.SetHIDEventCallbackValue(new HIDSDK.CmValueEventCallbackHIDData { callback = callback, userData = (IntPtr)7 }));

            Assert.Equal(3, reports.Count);
            int yaw = 0, pitch = 0, roll = 0;
            // The second report is expected to give -90, 15 and 0.
            Assert.Equal(0, driver.ToAngles(reports[1], ref yaw, ref pitch, ref roll));
            Assert.Equal(new[] { -90, 15, 0 }, new[] { yaw, pitch, roll });
            // The third report has only two bytes, so ToAngles returns -1 and leaves yaw at the
            // -90 from the previous call.
            Assert.Equal(-1, driver.ToAngles(reports[2], ref yaw, ref pitch, ref roll));
            Assert.Equal(-90, yaw);
            var registered = new HIDSDK.CmValueEventCallbackHIDData();
            // The data callback is read back for a given endpoint, unlike the removal/arrival
            // callback below.
            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.GetHIDEventCallbackValue(driver.HIDEndpoint, ref registered));
            Assert.Equal((IntPtr)7, registered.userData);
            Assert.NotNull(registered.callback);
            GC.KeepAlive(callback);
        }

        [Fact]
        public void RemovalArrivalCallback_HearsWhatARebuildFindsGoneOrNew()
        {
            string path = Devices.Use(Devices.Tracker);
            driver.HIDSDKInit(0x0D8C, 0x024A);
            var heard = new List<HIDSDK.CmHIDEventID>();
            HIDSDK.fp_NotifyEventHIDRemovalArrival callback = (sdkObj, eventID, userData) => heard.Add(eventID);
            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.SetHIDEventCallbackValue(new HIDSDK.CmValueEventCallbackHIDRemovalArrival { callback = callback, userData = (IntPtr)9 }));

            // The first rebuild after registering raises nothing.
            driver.RefreshHIDEndpoints();
            Assert.Empty(heard);
            // The first 70 characters of OtherHid hold one more [hid] section, which gives two
            // endpoints and one arrival. Writing that section alone then drops Tracker's endpoint
            // and raises one removal.
            File.WriteAllText(path, Devices.Tracker + Devices.OtherHid.Substring(0, 70));
            driver.RefreshHIDEndpoints();
            Assert.Equal("CHEID_DeviceArrival", string.Join(",", heard));
            Assert.Equal(2, driver.HIDEndpointsList.Count);
            File.WriteAllText(path, Devices.OtherHid.Substring(0, 70));
            driver.RefreshHIDEndpoints();
            Assert.Equal("CHEID_DeviceArrival,CHEID_DeviceRemoval", string.Join(",", heard));
            Assert.Single(driver.HIDEndpointsList);

            var registered = new HIDSDK.CmValueEventCallbackHIDRemovalArrival();
            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.GetHIDEventCallbackValue(ref registered));
            Assert.Equal((IntPtr)9, registered.userData);
            GC.KeepAlive(callback);
        }

        [Fact]
        public void LogSettings_FileGetsALineForEachLaterCall()
        {
            Devices.Use(Devices.Tracker);
            string log = Path.GetTempFileName();
            var settings = new HIDSDK.CmValueLogSettings { logType = (int)HIDSDK.CmLogType.CLT_File, filePath = log };

            // Logging is set before HIDSDKInit, so the init, the rebuild and the get all write to
            // the file. The default struct then replaces these settings before the assertions run.
            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.SetLogSettings(IntPtr.Zero, settings));
            driver.HIDSDKInit(0x0D8C, 0x024A);
            driver.RefreshHIDEndpoints();
            var read = new HIDSDK.CmValueLogSettings();
            Assert.Equal(HIDSDK.CmErr.CE_OK, driver.GetLogSettings(IntPtr.Zero, ref read));
            driver.SetLogSettings(IntPtr.Zero, new HIDSDK.CmValueLogSettings());

            Assert.Equal((int)HIDSDK.CmLogType.CLT_File, read.logType);
            Assert.Equal(log, read.filePath);
            string written = File.ReadAllText(log);
            Assert.Contains("CmHIDSDKInit", written);
            Assert.Contains("CmRebuildDeviceList", written);
            Assert.Contains("CmGetLogSettings", written);
        }
    }
}
