/*
 * Tests of the scan tab through the headless Phone: devices are put in range with radio commands,
 * the scan button is tapped, and the rows and labels that Show prints are compared. Disconnects
 * are checked against the rows and App's static flags, and the adapter's private event fields are
 * read by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using MotorNet.Host;
using Plugin.BLE;
using Xunit;

namespace MotorNet.Tests
{
    public class ConnectTests : PhoneTest
    {
        static Adapter adapter => CrossBluetoothLE.Current.Adapter;

        [Fact]
        public void ScanListsConnectedDevicesFirstAndEachOnce()
        {
            var english = new Phone(null, "en");
            english.Do("tap Scan");
            Assert.Contains("<Stop>", english.Show());
            english.Do("tap Stop");

            var phone = new Phone(null, "zh");
            phone.Do("radio Motor-A -60");
            phone.Do("radio Motor-B -70 connected");
            phone.Do("tap 扫描");
            phone.Do("tap 停止");
            phone.Do("tap 扫描");
            // Motor-B, put in range second, is listed first with its 已连接 mark; after two scans
            // each device has one row.
            Assert.EndsWith("<停止>\n0) Motor-B -70 已连接\n1) Motor-A -60\n", phone.Show());
            phone.Do("tap 停止");
        }

        [Fact]
        public void DisconnectAndLostConnectionUpdateRowsAndAppState()
        {
            var phone = new Phone(null, "zh");
            phone.Do("radio Motor-A -60 connected");
            phone.Do("radio Motor-B -70 connected");
            phone.Do("tap 扫描");

            phone.Do("drop 0");
            // After a requested disconnect the app still counts as connected and flags no loss.
            Assert.EndsWith("0) Motor-A -60\n1) Motor-B -70 已连接\n", phone.Show());
            Assert.True(App.isConnected);
            Assert.False(App.isConnectedLost);

            phone.Do("lose 1");
            // Only the lost connection clears isConnected and sets isConnectedLost.
            Assert.EndsWith("0) Motor-A -60\n1) Motor-B -70\n", phone.Show());
            Assert.False(App.isConnected);
            Assert.True(App.isConnectedLost);
            phone.Do("tap 停止");
        }

        [Fact]
        public void StopCancelsTheRunningScan()
        {
            var phone = new Phone(null, "zh");
            phone.Do("tap 扫描");
            Assert.True(adapter.IsScanning);

            phone.Do("tap 停止");
            // The cancelled scan ends in its await's continuation, which may run a moment later.
            Assert.True(SpinWait.SpinUntil(() => !adapter.IsScanning, 2000));
        }

        [Fact]
        public void NavigatingAgainDoesNotAddTheHandlersTwice()
        {
            var viewModel = new Phone(null, "zh").Tabs.Children[0].BindingContext;
            ((ConnectViewModel)viewModel).OnNavigatingTo(null);

            foreach (var handlers in new[] { "DeviceDiscovered", "DeviceDisconnected", "DeviceConnectionLost" })
            {
                // A field-like event keeps its handlers in a private field of that name; only
                // handlers targeting this view model are counted.
                var field = (Delegate)typeof(Adapter).GetField(handlers, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(adapter);
                Assert.Single(field.GetInvocationList(), handler => handler.Target == viewModel);
            }
        }

        [Fact]
        public void ReturningToTheTabDuringAScanKeepsStop()
        {
            var phone = new Phone(null, "zh");
            phone.Do("tap 扫描");
            phone.Do("tab 1");
            phone.Do("tab 0");

            // Returning to the tab mid-scan must not reset the button to 扫描.
            Assert.Contains("<停止>", phone.Show());
            phone.Do("tap 停止");
            Assert.Contains("<扫描>", phone.Show());
        }
    }
}
