/*
 * Starts SmartFanSensordService against simulated hubs, a temporary hwmon folder and the test
 * registry, then checks what the service does on its own. It covers applying a default profile to
 * a hub without one, feeding the CPU reading to a curve that selects it, publishing readings
 * through the SmartFanSensord mediator, and handling hubs that appear and disappear. The
 * constructor prepares the folder and disables hub 0, and Dispose stops the service and removes
 * the folder. The service works on timers, so most checks poll through WaitUntil, which gives up
 * after 15 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.HardwareMonitor.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware.Mainboard;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using SmartFanSensord;
using SmartFanSensord.Management;
using Xunit;

namespace SmartFan.Tests
{
    /// <summary>
    /// SmartFanSensord's jobs, through the service its Main starts, on simulated hubs, a hwmon
    /// folder with a board reading of 20 degrees and a CPU reading of 70, and a registry of its own.
    /// </summary>
    public class SensordTests : IDisposable
    {
        /// <summary>
        /// Used as the first fan's input in WriteProfile and ConverterSendsTheCurveOfTheMode. With
        /// it, the fan follows the 70 degree CPU reading, as the motherboard test shows.
        /// </summary>
        private const int MB_CPU_SELECTION = 2;
        /// <summary>
        /// The input WriteProfile gives every fan but the first: the hub's own first input.
        /// </summary>
        private const int HUB_INPUT_SELECTION = 64;

        private readonly string m_hwmonFolder;
        /// <summary>
        /// Set only by StartService. Tests that never start the service leave it null, and Dispose
        /// then skips the stop and the wait.
        /// </summary>
        private SmartFanSensordService m_service;

        public SensordTests()
        {
            TestRegistry.Use();
            // The GUID keeps instances apart. SMARTFAN_HWMON_DIR points at this folder, and hwmon0
            // sits inside it.
            m_hwmonFolder = Path.Combine(Path.GetTempPath(), "smartfan-hwmon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(m_hwmonFolder, "hwmon0"));
            File.WriteAllText(Path.Combine(m_hwmonFolder, "hwmon0", "name"), "coretemp\n");
            // Values are in millidegrees: temp1 is the 20 degree Board reading and temp2 the 70
            // degree CPU reading. The CPU reading is the one the publishing tests expect first.
            File.WriteAllText(Path.Combine(m_hwmonFolder, "hwmon0", "temp1_input"), "20000\n");
            File.WriteAllText(Path.Combine(m_hwmonFolder, "hwmon0", "temp1_label"), "Board\n");
            File.WriteAllText(Path.Combine(m_hwmonFolder, "hwmon0", "temp2_input"), "70000\n");
            File.WriteAllText(Path.Combine(m_hwmonFolder, "hwmon0", "temp2_label"), "CPU\n");
            Environment.SetEnvironmentVariable("SMARTFAN_HWMON_DIR", m_hwmonFolder);
            Environment.SetEnvironmentVariable("SMARTFAN_HUB_COUNT", "1");
            // Every test reaches the hubs through FanHubDeviceManagement.Instance, so hub 0 is
            // switched off here. The IsEnable checks then show that the service turned it on.
            Hub(0).Enable(false);
        }

        public void Dispose()
        {
            if (m_service != null)
            {
                m_service.Dispose();
                // The service's one-shot profile checks (500 ms) and a running tick may still
                // touch the registry; let them end before the next test wipes it.
                Thread.Sleep(1000);
            }
            // Restores one hub in case the rescan test stopped before setting the count back.
            Environment.SetEnvironmentVariable("SMARTFAN_HUB_COUNT", "1");
            Directory.Delete(m_hwmonFolder, true);
        }

        [Fact]
        public void HubWithoutProfileGetsTheDefaultProfileAndItsCurves()
        {
            SmartFanControlConfig standard = null;
            new SmartFanMultiCurveConfigProfileModulator().GetProfile((SmartFanBasicModes)SmartFanLevels.Data, false, out standard);

            // The checks below run as soon as Start returns, so the default profile and curves
            // must already be in place by then.
            StartService();

            // Below the default curve's fan-off temperature of the hub's own input the fans stop;
            // at full speed they would turn 2000 RPM.
            Assert.True(Hub(0).IsEnable());
            // Three fans, all at 0.
            Assert.Equal(new float[] { 0, 0, 0 }, FanSpeeds(Hub(0)));
            for (int i = 0; i < Hub(0).FanControlCount; i++)
            {
                SmartFanMultiCurveConfig config = ReadCurrentProfile(0, i);
                Assert.Equal(FanConfigMode.SmartMode, config.Mode);
                // The expected default is the Data level's preset, fetched above by casting the
                // level to a basic mode.
                Assert.Equal(standard, config.SmartModeConfig);
            }
        }

        [Fact]
        public void MotherboardTemperatureIsFedWhileACurveTakesItAndStopsAfter()
        {
            // Fan 0 follows the CPU selection, and the other fans follow the hub input.
            WriteProfile(0, MB_CPU_SELECTION);
            // A 200 ms motherboard interval lets the fed reading arrive well within WaitUntil's 15
            // seconds.
            new SmartFanTimerPreferences().WriteHardwareMonitorInterval4Motherboard(200);

            StartService();

            // The first fan's curve follows the 70 degree CPU reading: full speed.
            Assert.True(WaitUntil(() => FanSpeeds(Hub(0))[0] == 2000));
            // Fan 1 reads the hub's own input and stays stopped, so the 2000 comes only from the
            // fed CPU reading.
            Assert.Equal(0, FanSpeeds(Hub(0))[1]);

            WriteProfile(0, HUB_INPUT_SELECTION);
            // Once no curve selects the motherboard input, the published readings must stop
            // changing. Each IsPublishing call takes one second of the 15 allowed.
            Assert.True(WaitUntil(() => !IsPublishing()));
        }

        [Fact]
        public void ReadingsArePublishedWhileTheConsoleAsks()
        {
            RegMotherboardMediator consoleMediator = new RegMotherboardMediator("SmartFanSensord");
            List<HardwareMonitoredData> received = null;
            ManualResetEvent receivedEvent = new ManualResetEvent(false);

            new SmartFanTimerPreferences().WriteInterval4FanHub(200);
            new SmartFanTimerPreferences().WriteHardwareMonitorInterval4Motherboard(200);
            // The user-interface flag is set before the service starts, as the console would set
            // it, so the service sees a user from the start.
            consoleMediator.WriteUseFlag(HardwareMonitorUseFlags.UserInterface);
            consoleMediator.DataAvailable += (sender, e) => { received = e.NewData; receivedEvent.Set(); };

            StartService();

            // Ten seconds are allowed for the first notification at 200 ms intervals.
            Assert.True(receivedEvent.WaitOne(10000));
            Assert.Equal("CPU", received[0].Title);
            Assert.Equal(70, received[0].Value);
            Assert.Equal(SensorTypes.Temperature, received[0].Type);
            // The readings keep changing while the flag stays set.
            Assert.True(IsPublishing());
        }

        [Fact]
        public void ReadingsArePublishedOnceAtStartWithoutAUser()
        {
            List<HardwareMonitoredData> published = new List<HardwareMonitoredData>();

            // No use flag is set and no curve takes the CPU input, yet the store must still hold a
            // reading from start-up.
            StartService();

            Assert.True(new RegMotherboardMediator("SmartFanSensord").Read(ref published));
            Assert.Equal("CPU", published[0].Title);
            Assert.Equal(70, published[0].Value);
        }

        [Fact]
        public void RescanAppliesProfilesToANewHubAndKeepsServingAfterOneGoesAway()
        {
            // A 200 ms hub interval lets hub changes be noticed quickly.
            new SmartFanTimerPreferences().WriteInterval4FanHub(200);
            StartService();

            // A second hub appears while the service runs. It starts disabled, and the service
            // must enable it and store a smart-mode profile for it.
            Environment.SetEnvironmentVariable("SMARTFAN_HUB_COUNT", "2");
            Hub(1).Enable(false);
            Assert.True(WaitUntil(() => Hub(1).IsEnable()));
            Assert.True(WaitUntil(() => ReadCurrentProfile(1, 0).Mode == FanConfigMode.SmartMode));

            Environment.SetEnvironmentVariable("SMARTFAN_HUB_COUNT", "1");
            // After hub 1 goes away, 600 ms is three 200 ms intervals. Disabling hub 0 afterwards
            // checks that the service still enables the hub that remains.
            Thread.Sleep(600);
            Hub(0).Enable(false);
            Assert.True(WaitUntil(() => Hub(0).IsEnable()));
        }

        [Fact]
        public void IntervalsDefaultTo5000AndAreWrittenBack()
        {
            SmartFanTimerPreferences preferences = new SmartFanTimerPreferences();
            int fanHub = 0;
            int motherboard = 0;
            int graphicsCard = 0;

            // On a fresh registry each interval reads 5000.
            preferences.ReadInterval4FanHub(out fanHub);
            preferences.ReadHardwareMonitorInterval4Motherboard(out motherboard);
            preferences.ReadHardwareMonitorInterval4GraphicsCard(out graphicsCard);
            Assert.Equal(new[] { 5000, 5000, 5000 }, new[] { fanHub, motherboard, graphicsCard });

            Assert.True(preferences.WriteInterval4FanHub(1000));
            Assert.True(preferences.WriteHardwareMonitorInterval4Motherboard(2000));
            Assert.True(preferences.WriteHardwareMonitorInterval4GraphicsCard(3000));
            // A new instance reads the values back, so the writes reached the registry and not
            // only the first object.
            preferences = new SmartFanTimerPreferences();
            preferences.ReadInterval4FanHub(out fanHub);
            preferences.ReadHardwareMonitorInterval4Motherboard(out motherboard);
            preferences.ReadHardwareMonitorInterval4GraphicsCard(out graphicsCard);
            Assert.Equal(new[] { 1000, 2000, 3000 }, new[] { fanHub, motherboard, graphicsCard });
        }

        [Fact]
        public void ConverterSendsTheCurveOfTheMode()
        {
            SmartFanMultiCurveConfig config = new SmartFanMultiCurveConfig();
            FanControlConfig hardwareConfig = new FanControlConfig();
            config.TemperatureInputSelection = MB_CPU_SELECTION;
            config.SmartModeConfig.FanConfig.TemperatureLimitValueOfFanFullSpeed = 70;
            config.FixedModeConfig.FanConfig.TemperatureLimitValueOfFanFullSpeed = 100;

            // In fixed mode the fixed curve's full-speed limit, 100, is sent along with the input
            // selection.
            config.Mode = FanConfigMode.FixedMode;
            Assert.True(SmartFanSensord.Utilities.HIDDataConverter.To(config, ref hardwareConfig));
            Assert.Equal(100, hardwareConfig.MainFanConfig.TemperatureLimitValueOfFanFullSpeed);
            Assert.Equal(MB_CPU_SELECTION, hardwareConfig.MainFanConfig.TemperatureInputSelection);

            // Disable mode sends the smart curve's 70 rather than the fixed curve's 100. The same
            // hardwareConfig is reused, so the 70 overwrites the earlier 100.
            config.Mode = FanConfigMode.Disable;
            Assert.True(SmartFanSensord.Utilities.HIDDataConverter.To(config, ref hardwareConfig));
            Assert.Equal(70, hardwareConfig.MainFanConfig.TemperatureLimitValueOfFanFullSpeed);
        }

        private void StartService()
        {
            m_service = new SmartFanSensordService();
            // The service is kept in m_service so Dispose can stop it even when an assertion
            // fails.
            Assert.True(m_service.Start());
        }

        private static IFanControlHubBase Hub(int sequenceIndex)
        {
            List<IFanControlHubBase> hubs = new List<IFanControlHubBase>();
            FanHubDeviceManagement.Instance.Get(ref hubs);
            // The hub list is fetched afresh on every call, and index n is the hub with sequence
            // number n.
            return hubs[sequenceIndex];
        }

        private static float[] FanSpeeds(IFanControlHubBase hub)
        {
            List<HIDHardwareMonitorData> datas = new List<HIDHardwareMonitorData>();
            hub.GetHardwareMonitor(ref datas);
            // Keeps only the fan sensors, in the order the hub reports them.
            return datas.FindAll(a => a.Type == SensorTypes.Fan).ConvertAll(a => a.Value).ToArray();
        }

        private static FanHubDeviceInfo DeviceInfo(int sequenceIndex)
        {
            IFanControlHubBase hub = Hub(sequenceIndex);
            FanHubDeviceInfo info = null;
            // Builds the key in the same way as the console tests' constructor, from the live
            // hub's vendor, product ID and counts.
            FanHubDeviceInfoConverter.To((uint)sequenceIndex, hub.Vendor, hub.ProductID, (uint)hub.FanControlCount, (uint)hub.TemperatureInCount, ref info);
            return info;
        }

        private static SmartFanMultiCurveConfig ReadCurrentProfile(int sequenceIndex, int fanIndex)
        {
            FanHubDeviceInfo info = DeviceInfo(sequenceIndex);
            uint groupIndex = 0;
            SmartFanMultiCurveConfig config = new SmartFanMultiCurveConfig();
            // The selected group is read first, and the current profile is opened for that group.
            new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, info).Read(ref groupIndex);
            new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, info, groupIndex, false).Read(fanIndex, ref config);
            return config;
        }

        /// <summary>
        /// Stores group 0 as the hub's profile: the standard curve on every fan, the first fan on
        /// the given input and the others on the hub's own first input.
        /// </summary>
        private static void WriteProfile(int sequenceIndex, int firstFanSelection)
        {
            FanHubDeviceInfo info = DeviceInfo(sequenceIndex);
            FanHubProfileRegisterCurrent current = null;
            SmartFanControlConfig standard = null;

            new SmartFanMultiCurveConfigProfileModulator().GetProfile(SmartFanBasicModes.Standard, false, out standard);
            // Group 0 is selected before its curves are written.
            new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, info).Write(0);
            current = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, info, 0, false);
            for (int i = 0; i < info.FanControlCount; i++)
            {
                current.Write(i, new SmartFanMultiCurveConfig()
                {
                    Mode = FanConfigMode.SmartMode,
                    TemperatureInputSelection = (i == 0) ? firstFanSelection : HUB_INPUT_SELECTION,
                    SmartModeConfig = (SmartFanControlConfig)standard.Clone()
                });
            }
        }

        /// <summary>
        /// True when the published readings change within a second.
        /// </summary>
        private static bool IsPublishing()
        {
            RegMotherboardMediator reader = new RegMotherboardMediator("SmartFanSensord");
            List<HardwareMonitoredData> first = new List<HardwareMonitoredData>();
            List<HardwareMonitoredData> second = new List<HardwareMonitoredData>();

            reader.Read(ref first);
            Thread.Sleep(1000);
            reader.Read(ref second);
            // A non-empty second read counts as publishing if the first read was empty or the
            // first reading's DetectionTime changed between the two.
            return (second.Count > 0) && ((first.Count == 0) || (first[0].DetectionTime != second[0].DetectionTime));
        }

        /// <summary>
        /// The condition is tested before each 100 ms sleep, so a condition that is already true
        /// returns at once. It returns false once more than 15 seconds have passed.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 15000)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
