/*
 * Tests the prerequisite checks and the manager that runs them. Each test starts and ends with the
 * application registry key deleted, because the checks keep state there: the last-run stamp and
 * the saved BIOS persistence state. Fakes replace the network interfaces, the BIOS attribute and
 * whole checks. This lets the metered-connection rule, the persistence fallbacks and the manager's
 * order and error handling be tested without hardware.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.BiosAttributes;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Core.Prerequisite_Checkers;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class PrerequisiteTests : IDisposable
    {
        public PrerequisiteTests()
        {
            // Clearing in both the constructor and Dispose means each test starts with no stamp or
            // saved state, whatever an earlier test or run left.
            TestEnvironment.ClearRegistry();
        }

        public void Dispose()
        {
            TestEnvironment.ClearRegistry();
        }

        [Fact]
        public async Task LastRunTime_NoStamp_AllowsAndStamps_ThenBlocksWithinADay()
        {
            var check = new CheckApplicationLastRunTime();

            // With no stamp, the check passes and writes the current time as LastRuntime, which
            // the next lines read back.
            Assert.True(await check.IsMetAsync());
            var stamp = (string)RegistryManager.ReadValue(ApplicationData.RegistryKey, "LastRuntime");
            Assert.True(DateTime.Now - DateTime.Parse(stamp, CultureInfo.InvariantCulture) < TimeSpan.FromMinutes(1));

            // A second call right away finds a stamp under a day old and fails.
            Assert.False(await check.IsMetAsync());
        }

        [Fact]
        public async Task LastRunTime_StampOlderThanADay_Allows()
        {
            RegistryManager.CreateRegistryKey(ApplicationData.RegistryKey);
            // 25 hours back is past the one-day limit; the stamp uses the same yyyy-MM-dd HH:mm:ss
            // form the service tests write.
            RegistryManager.WriteValue(ApplicationData.RegistryKey, "LastRuntime", DateTime.Now.AddHours(-25).ToString("yyyy-MM-dd HH:mm:ss"));

            Assert.True(await new CheckApplicationLastRunTime().IsMetAsync());
        }

        [Fact]
        public async Task BiosPersistence_ReadThroughWmi_EnabledIsOnAndSaved()
        {
            // The attribute is read from the WMI data file that TestEnvironment points
            // WMI_DATA_FILE at, whose persistence value is Enabled.
            Assert.True(await new CheckBIOS_PersistenceEnabled().IsMetAsync());

            Assert.Equal("Enabled", RegistryManager.ReadValue(ApplicationData.RegistryKey, "PersistenceState"));
        }

        [Fact]
        public void BiosPersistence_ValuesAndFallbacks()
        {
            var check = new CheckBIOS_PersistenceEnabled();

            // The value is matched ignoring case, and a match saves Enabled as PersistenceState.
            Assert.True(check.IsBIOSPersistenceEnabled(new FakeAttribute("eNaBlEd")));
            Assert.Equal("Enabled", RegistryManager.ReadValue(ApplicationData.RegistryKey, "PersistenceState"));

            // Unreadable: the saved state decides.
            Assert.True(check.IsBIOSPersistenceEnabled(new FakeAttribute(null)));

            // Any other text is off and clears the saved state.
            Assert.False(check.IsBIOSPersistenceEnabled(new FakeAttribute("Disabled")));
            // The saved value is removed rather than overwritten, so the next unreadable read has
            // nothing to fall back on.
            Assert.Null(RegistryManager.ReadValue(ApplicationData.RegistryKey, "PersistenceState"));

            // Unreadable with nothing saved: off.
            Assert.False(check.IsBIOSPersistenceEnabled(new FakeAttribute(null)));
        }

        [Fact]
        public async Task Factory_MatchesNamesIgnoringCase_ManagerStopsAtFirstFalse()
        {
            // First returns false, so the manager stops there: Second is never called, Other was
            // not requested, and the unknown name matches no check and causes no exception.
            var first = new FakeCheck("First", false);
            var second = new FakeCheck("Second", true);
            var other = new FakeCheck("Other", true);
            var factory = new PrerequisiteManagerFactory(new IPrerequisiteCheck[] { first, other, second });

            Assert.False(await factory.Create(new[] { "FIRST", "second", "unknown" }).AreAllPrerequisitesMetAsync());
            Assert.Equal(1, first.Calls);
            Assert.Equal(0, second.Calls);
            Assert.Equal(0, other.Calls);

            // Names match ignoring case, and a run where every selected check passes returns true;
            // Second's count rises to one.
            Assert.True(await factory.Create(new[] { "other", "SECOND" }).AreAllPrerequisitesMetAsync());
            Assert.Equal(1, second.Calls);
        }

        [Fact]
        public async Task Manager_CheckThatThrows_IsNotMet()
        {
            // A null result makes FakeCheck throw from IsMetAsync; the manager must turn that into
            // false instead of letting it escape.
            var manager = new PrerequisiteManager(new IPrerequisiteCheck[] { new FakeCheck("Throws", null) });

            Assert.False(await manager.AreAllPrerequisitesMetAsync());
        }

        [Fact]
        public async Task MeteredConnection_LoopbackAndTunnelAreSkipped_SlowAdapterIsMetered()
        {
            // Speed is in bits per second: the Ethernet adapter runs at 1 Gbit/s and the wireless
            // one at 10 Mbit/s, which counts as metered. The loopback and tunnel speeds are lower
            // still, so passing with them present shows those types are skipped.
            var loopback = new FakeInterface(NetworkInterfaceType.Loopback, 0);
            var tunnel = new FakeInterface(NetworkInterfaceType.Tunnel, 100_000);
            var fast = new FakeInterface(NetworkInterfaceType.Ethernet, 1_000_000_000);
            var slow = new FakeInterface(NetworkInterfaceType.Wireless80211, 10_000_000);

            Assert.True(await new MeteredConnectionChecker(new FakeNetwork(loopback, tunnel, fast)).IsMetAsync());
            Assert.False(await new MeteredConnectionChecker(new FakeNetwork(loopback, slow)).IsMetAsync());
        }

        /// <summary>
        /// Hands the checker a fixed list of interfaces and always reports the network as
        /// available.
        /// </summary>
        private sealed class FakeNetwork : INetworkInterfaceWrapper
        {
            private readonly NetworkInterface[] _interfaces;

            public FakeNetwork(params NetworkInterface[] interfaces)
            {
                _interfaces = interfaces;
            }

            public bool GetIsNetworkAvailable() => true;

            public NetworkInterface[] GetAllNetworkInterfaces() => _interfaces;
        }

        /// <summary>
        /// Overrides only type, speed and status; every other member keeps the NetworkInterface
        /// base behaviour.
        /// </summary>
        private sealed class FakeInterface : NetworkInterface
        {
            public FakeInterface(NetworkInterfaceType type, long speed)
            {
                NetworkInterfaceType = type;
                Speed = speed;
            }

            public override NetworkInterfaceType NetworkInterfaceType { get; }

            public override long Speed { get; }

            /// <summary>
            /// Every fake is up, so only type and speed decide the outcome.
            /// </summary>
            public override OperationalStatus OperationalStatus => OperationalStatus.Up;
        }

        private sealed class FakeAttribute : IBiosAttribute
        {
            private readonly string _value;

            public FakeAttribute(string value)
            {
                _value = value;
            }

            public string Class => "EnumerationAttribute";

            public string Name => "DcsdSwDvc";

            public string CurrentValue
            {
                // A null value stands for an unreadable attribute, and reading it throws.
                get => _value ?? throw new InvalidOperationException("unreadable");
                // Any write throws, so a check that tried to change the attribute would fail the
                // test.
                set => throw new NotSupportedException();
            }
        }

        private sealed class FakeCheck : IPrerequisiteCheck
        {
            private readonly bool? _result;

            public FakeCheck(string name, bool? result)
            {
                Name = name;
                _result = result;
            }

            public string Name { get; }

            public int Calls { get; private set; }

            public Task<bool> IsMetAsync()
            {
                Calls++;
                // Throws synchronously before any task exists, so the manager has to guard the
                // call itself and not only the awaited task.
                return _result.HasValue ? Task.FromResult(_result.Value) : throw new InvalidOperationException("check failed");
            }
        }
    }
}
