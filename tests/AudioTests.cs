/*
 * Drives the shared DriverInstance and the static RenviVio and IxvetoCSP102Helper calls against
 * the five [audio] sections of Devices.Audio, and checks each result by reading it back. The
 * constructor clears RenviVio's two jack-type filters and writes a fresh device file, so each test
 * starts from the file's values. Tests that need the endpoint list call Open, which initialises
 * the SDK, rebuilds the list and selects the head-tracking speaker; Dispose uninitialises the SDK
 * again. HeadTracking reads one property of that speaker and fails the test unless the read
 * returns CE_OK.
 */
using System;
using System.Collections.Generic;
using SOLNONIX;
using Xunit;
using static SOLNONIX.SolnoNix;

namespace Tests
{
    /// <summary>
    /// The audio driver's jobs through DriverInstance, RenviVio and IxvetoCSP102Helper, on the
    /// CmSolnoNix stand-in.
    /// </summary>
    public class AudioTests : IDisposable
    {
        /// <summary>
        /// getInstance hands every test the same object, so state a test leaves on it, such as the
        /// selected endpoint, is still there for the next test unless it is reset.
        /// </summary>
        readonly DriverInstance driver = DriverInstance.getInstance();

        public AudioTests()
        {
            // RenviVio_ReturnsItsErrorCodes sets strRenderJackType to Microphone; clearing both
            // filters here keeps that from reaching later tests, which rely on empty filters.
            RenviVio.strRenderJackType = "";
            RenviVio.strCaptureJackType = "";
            Devices.Use(Devices.Audio);
        }

        public void Dispose()
        {
            driver.SDKUninit();
        }

        void Open()
        {
            Assert.True(driver.SDKInit());
            driver.RefreshDeviceList();
            Assert.True(driver.FindHeadTrackingEndpoint("Ixveto CSP-102"));
        }

        int HeadTracking(string property)
        {
            // -1 is none of the values the tests expect, so a read that writes nothing fails the
            // Equal check that follows.
            int value = -1;
            Assert.Equal(CmErr.CE_OK, driver.GetHeadTrackingProperty(property, ref value));
            return value;
        }

        [Fact]
        public void RefreshDeviceList_ListsEveryEndpointWithItsFields()
        {
            Assert.True(driver.SDKInit());
            driver.RefreshDeviceList();

            // Five [audio] sections give five entries in file order. Index 3 is Speakers (Ixveto
            // CSP-102), the only section that sets the extra-info, instance-ID and symbolic-link
            // fields.
            Assert.Equal(5, driver.JackDeviceList.Count);
            JackDeviceInfo speaker = driver.JackDeviceList[3];
            Assert.Equal("Speakers (Ixveto CSP-102)", speaker.deviceFriendlyName);
            Assert.Equal(CmJackType.CJT_Speaker, speaker.jackType);
            Assert.Equal(CmDataFlow.CDF_Render, speaker.dataFlow);
            Assert.Equal(@"USB\VID_0D8C&PID_024A\Render", speaker.deviceId);
            Assert.Equal("USB audio", speaker.extraInfo);
            Assert.Equal(@"USB\VID_0D8C&PID_024A\6&1", speaker.instanceID);
            Assert.Equal(@"\\?\USB#VID_0D8C&PID_024A#6&1", speaker.symbolicLink);
            Assert.Equal(CmDataFlow.CDF_Capture, driver.JackDeviceList[4].dataFlow);
            Assert.True(driver.SDKUninit());
        }

        [Fact]
        public void RefreshDeviceList_LeavesTheListEmptyWhenTheRebuildFails()
        {
            Assert.True(driver.SDKInit());
            driver.RefreshDeviceList();
            // With CM_DEVICES naming a missing file the second rebuild fails, and the entries from
            // the first rebuild must not survive it.
            Devices.UseMissing();
            driver.RefreshDeviceList();

            Assert.Empty(driver.JackDeviceList);
        }

        [Fact]
        public void FindHeadTrackingEndpoint_PicksTheRenderSpeakerWhoseNameHoldsTheText()
        {
            Open();

            // Not the Headset earphone nor the capture endpoint of the same name.
            Assert.Equal((IntPtr)driver.JackDeviceList[3].audioEndpointObj, driver.headTrackingEndpointObj);
            // A name that no endpoint holds returns false and leaves the earlier selection in
            // place, as the next assert checks.
            Assert.False(driver.FindHeadTrackingEndpoint("Ixveto CSP-103"));
            Assert.Equal((IntPtr)driver.JackDeviceList[3].audioEndpointObj, driver.headTrackingEndpointObj);
        }

        [Fact]
        public void HeadPose_ReachesTheDriverOffsetClampedAndFloored()
        {
            Open();

            // Each angle comes back with 180 added: -90 gives 90, 0 gives 180 and 180 gives 360.
            driver.SetHeadAngleToAPO(-90, 0, 180);
            Assert.Equal(new[] { 90, 180, 360 }, new[] { HeadTracking("HeadTracking_OrientationYaw"), HeadTracking("HeadTracking_OrientationPitch"), HeadTracking("HeadTracking_OrientationRoll") });

            // 100 and -120 are read back as 1990 on the right axis and 10 on the front axis.
            // Below, -3 gives 962 and 81 stops at 2000.
            driver.SetHeadHPositionToAPO(100, -120);
            Assert.Equal(1990, HeadTracking("HeadTracking_PositionRight"));
            Assert.Equal(10, HeadTracking("HeadTracking_PositionFront"));

            driver.SetHeadVPositionToAPO(-3);
            Assert.Equal(962, HeadTracking("HeadTracking_PositionTop"));
            driver.SetHeadVPositionToAPO(81);
            Assert.Equal(2000, HeadTracking("HeadTracking_PositionTop"));
        }

        [Fact]
        public void Properties_RoundTripThroughTheEndpoint()
        {
            Open();
            IntPtr endpoint = driver.headTrackingEndpointObj;

            // A direct write is read back unchanged, without the conversion that the
            // SetHead...ToAPO calls apply.
            Assert.Equal(CmErr.CE_OK, driver.SetHeadTrackingProperty("HeadTracking_PositionTop", 1234));
            Assert.Equal(1234, HeadTracking("HeadTracking_PositionTop"));

            // Volume is stored as a value and a channel (0.5 and 1 in the file), so both fields
            // are checked after the round trip.
            var volume = new CmValueChannelControlFloat { value = 0.25f, channel = 2 };
            Assert.Equal(CmErr.CE_OK, driver.SetProperty(endpoint, "Volume", volume));
            var read = new CmValueChannelControlFloat();
            Assert.Equal(CmErr.CE_OK, driver.GetProperty(endpoint, "Volume", ref read));
            Assert.Equal(0.25f, read.value);
            Assert.Equal(2, read.channel);

            // VolumeRange is only read; its three numbers come from the file's VolumeRange line in
            // min, max, step order.
            var range = new CmValueRangeFloat();
            Assert.Equal(CmErr.CE_OK, driver.GetProperty(endpoint, "VolumeRange", ref range));
            Assert.Equal(new[] { -96f, 0f, 0.5f }, new[] { range.min, range.max, range.step });
        }

        [Fact]
        public void Properties_FailWithoutAnEndpointOrForAnUnknownName()
        {
            Open();
            int value = 7;

            // An unknown property name gives CE_Unsupported and leaves the caller's 7 untouched; a
            // zero endpoint handle gives CE_UnknownError instead.
            Assert.Equal(CmErr.CE_Unsupported, driver.GetHeadTrackingProperty("HeadTracking_Unknown", ref value));
            Assert.Equal(CmErr.CE_UnknownError, driver.SetProperty(IntPtr.Zero, "HeadTracking_PositionTop", new CmValueINT32()));
            Assert.Equal(7, value);
        }

        [Fact]
        public void EventCallback_HearsAPropertyChange()
        {
            Open();
            var heard = new List<Tuple<IntPtr, CmEventID>>();
            fp_NotifyEvent callback = (sdkObj, endpoint, eventID, userData) => heard.Add(Tuple.Create(endpoint, eventID));
            // userData 42 is a marker: the read-back below shows that the registered struct, not a
            // default one, is returned.
            Assert.Equal(CmErr.CE_OK, driver.SetEventCallbackValue(new CmValueEventCallback { callback = callback, userData = (IntPtr)42 }));

            // Setting a property on the selected speaker is expected to raise exactly one
            // CEID_PropertyValue event, for that endpoint.
            driver.SetHeadTrackingProperty("HeadTracking_PositionTop", 1100);

            Assert.Equal(new[] { Tuple.Create(driver.headTrackingEndpointObj, CmEventID.CEID_PropertyValue) }, heard);
            var registered = new CmValueEventCallback();
            Assert.Equal(CmErr.CE_OK, driver.GetEventCallbackValue(ref registered));
            Assert.Equal((IntPtr)42, registered.userData);
            Assert.NotNull(registered.callback);
            // Registering an empty struct clears the callback while the delegate is still alive;
            // KeepAlive holds the delegate until that point.
            driver.SetEventCallbackValue(new CmValueEventCallback());
            GC.KeepAlive(callback);
        }

        [Fact]
        public void RenviVio_SetThenGetByFilter()
        {
            int value = 0;

            // Both filters must hold. The name text also matches the Headset Earphone section, but
            // only the speaker's device ID contains VID_0D8C, so the value 1 lands on the speaker.
            Assert.Equal(0, RenviVio.SetProperty("AI_Playback_NR_Enable", 1, CmDataFlow.CDF_Render, "Ixveto CSP-102", "VID_0D8C"));
            Assert.Equal(0, RenviVio.GetProperty("AI_Playback_NR_Enable", ref value, CmDataFlow.CDF_Render, "Ixveto CSP-102", "VID_0D8C"));
            Assert.Equal(1, value);
            // Reading the headset gives 0, which shows the set did not touch it.
            Assert.Equal(0, RenviVio.GetProperty("AI_Playback_NR_Enable", ref value, CmDataFlow.CDF_Render, "Headset", ""));
            Assert.Equal(0, value);
        }

        [Fact]
        public void RenviVio_ReturnsItsErrorCodes()
        {
            int value = 5;

            // -3 means no endpoint passed the filters (no ID contains VID_9999), -4 an unknown
            // property name, and -2 further down a device list that can't be built. value keeps
            // its 5 through all of them.
            Assert.Equal(-3, RenviVio.SetProperty("AI_NR_Enable", 1, CmDataFlow.CDF_Capture, "Ixveto CSP-102", "VID_9999"));
            Assert.Equal(-4, RenviVio.GetProperty("AI_Unknown", ref value, CmDataFlow.CDF_Capture, "Ixveto CSP-102", ""));
            // With the render jack-type filter set to Microphone, no render endpoint passes, so
            // the lookup fails with -3.
            RenviVio.strRenderJackType = "Microphone";
            Assert.Equal(-3, RenviVio.GetProperty("AI_Playback_NR_Enable", ref value, CmDataFlow.CDF_Render, "Ixveto CSP-102", ""));
            RenviVio.strRenderJackType = "";
            // Its name holds the ID filter's text, but its device ID can't be read.
            Devices.Use("[audio]\nGetDeviceFriendlyName=Speakers (USB)\nGetDataFlow=0\nAI_Playback_NR_Enable=0\n");
            Assert.Equal(-3, RenviVio.GetProperty("AI_Playback_NR_Enable", ref value, CmDataFlow.CDF_Render, "Speakers", "USB"));
            Devices.UseMissing();
            Assert.Equal(-2, RenviVio.GetProperty("AI_NR_Enable", ref value, CmDataFlow.CDF_Capture, "", ""));
            Assert.Equal(5, value);
        }

        [Theory]
        [InlineData(@"USB\VID_0D8C&PID_024A\Render", true)]
        [InlineData(@"USB\VID_0D8C&PID_024A\Capture", true)]
        [InlineData(@"USB\VID_9999", false)]
        public void RenviVio_CheckDeviceIDExist(string deviceID, bool exists)
        {
            // found starts as the opposite of the expected answer, so the test fails if
            // CheckDeviceIDExist returns 0 without writing it.
            bool found = !exists;

            Assert.Equal(0, RenviVio.CheckDeviceIDExist(deviceID, ref found));
            Assert.Equal(exists, found);
        }

        [Fact]
        public void RenviVio_EventCallbackHearsASetUntilClosed()
        {
            int heard = 0;
            fp_NotifyEvent callback = (sdkObj, endpoint, eventID, userData) => heard += eventID == CmEventID.CEID_PropertyValue ? 1 : 0;
            IntPtr sdk = IntPtr.Zero;

            // The registration fills in sdk, and CloseEventCallbackValue needs that handle to
            // unregister.
            Assert.Equal(CmErr.CE_OK, RenviVio.SetEventCallbackValue(ref sdk, new CmValueEventCallback { callback = callback }));
            RenviVio.SetProperty("AI_NR_Enable", 1, CmDataFlow.CDF_Capture, "Ixveto CSP-102", "VID_0D8C");
            Assert.Equal(1, heard);
            Assert.Equal(CmErr.CE_OK, RenviVio.CloseEventCallbackValue(sdk));
            // After closing, the second set must not reach the callback, so heard stays at 1.
            RenviVio.SetProperty("AI_NR_Enable", 0, CmDataFlow.CDF_Capture, "Ixveto CSP-102", "VID_0D8C");
            Assert.Equal(1, heard);
            GC.KeepAlive(callback);
        }

        [Fact]
        public void AINREnable_ModesReachTheirOwnEndpoints()
        {
            // Each flag starts opposite to the value it should receive, so a read that writes
            // nothing fails.
            bool usb = false, headset = true;

            // A mode 0 set is read back as true through mode 0 but as false through mode 1, so the
            // two modes reach different endpoints. Mode 2 returns -9 for both set and get.
            Assert.Equal(0, IxvetoCSP102Helper.SetAINREnable(0, CmDataFlow.CDF_Render, true));
            Assert.Equal(0, IxvetoCSP102Helper.GetAINREnable(0, CmDataFlow.CDF_Render, ref usb));
            Assert.Equal(0, IxvetoCSP102Helper.GetAINREnable(1, CmDataFlow.CDF_Render, ref headset));
            Assert.True(usb);
            Assert.False(headset);
            Assert.Equal(-9, IxvetoCSP102Helper.SetAINREnable(2, CmDataFlow.CDF_Render, true));
            Assert.Equal(-9, IxvetoCSP102Helper.GetAINREnable(2, CmDataFlow.CDF_Render, ref usb));
        }
    }
}
