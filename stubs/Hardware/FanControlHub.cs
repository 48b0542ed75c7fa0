// Stands in for one USB fan hub and its HID firmware: a simulated hub that keeps what it is told, computes its fans' duty and speed from that, and prints one line per command that changes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.Globalization.Temperature;
using Norrano.HardwareMonitor.Hardware;

namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// A hub with three fan channels and two temperature inputs of its own; input k reads the
    /// k-th temperature of the hwmon folder. Each fan runs at its PWM override when one is set,
    /// at full speed while the firmware's fan control is off, and else at its curve's PWM for its
    /// selected temperature: one of the hub's inputs, or the external temperature last handed
    /// to its channel. Its speed is proportional to its PWM; only the first SMARTFAN_HUB_FANS
    /// channels (default: all) have a fan that turns.
    /// </summary>
    internal class FanControlHub : IFanControlHubBase
    {
        #region Fields

        private const uint VAL_VENDOR_ID = 0x2F1D;
        private const uint VAL_PRODUCT_ID = 0x0101;
        private const int VAL_FAN_CONTROL_COUNT = 3;
        private const int VAL_TEMPERATURE_IN_COUNT = 2;
        private const int VAL_PWM_MAXIMUM = 0xFF;
        private const float VAL_FULL_SPEED_RPM = 2000f;
        private const string ENV_HUB_FANS = "SMARTFAN_HUB_FANS";

        private readonly int m_sequenceIndex;
        private readonly object m_locker = new object();
        private readonly FanControlConfig[] m_fanControlConfigs = new FanControlConfig[VAL_FAN_CONTROL_COUNT];
        private readonly byte[] m_pwmOverrides = new byte[VAL_FAN_CONTROL_COUNT];
        private List<int> m_externalTemperatures = new List<int>();
        private bool m_isEnable = false;

        #endregion

        #region Properties

        public uint Vendor
        {
            get { return VAL_VENDOR_ID; }
        }

        public uint ProductID
        {
            get { return VAL_PRODUCT_ID; }
        }

        public int FanControlCount
        {
            get { return VAL_FAN_CONTROL_COUNT; }
        }

        public int TemperatureInCount
        {
            get { return VAL_TEMPERATURE_IN_COUNT; }
        }

        public bool IsInitialized { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// A hub as it powers up: fan control off, every channel on an empty curve (full speed).
        /// </summary>
        public FanControlHub(int sequenceIndex)
        {
            m_sequenceIndex = sequenceIndex;
            for (int i = 0; i < VAL_FAN_CONTROL_COUNT; i++)
            {
                m_fanControlConfigs[i] = new FanControlConfig();
            }
        }

        #endregion

        #region Methods

        public bool Initialize()
        {
            this.IsInitialized = true;
            return true;
        }

        /// <summary>
        /// No connector is taken and no built-in sensor is fitted; FanControlStatus is the fan
        /// control switch.
        /// </summary>
        public bool GetInfo(ref FanHubFirmwareInfo info)
        {
            lock (m_locker)
            {
                info = new FanHubFirmwareInfo()
                {
                    FanControlStatus = m_isEnable
                };
            }

            return true;
        }

        public bool Enable(bool enable)
        {
            lock (m_locker)
            {
                m_isEnable = enable;
                Print("Enable {0}", enable);
            }

            return true;
        }

        public bool IsEnable()
        {
            lock (m_locker)
            {
                return m_isEnable;
            }
        }

        /// <summary>
        /// Keeps a copy of the curve (callers reuse their config object); false for a channel the
        /// hub does not have.
        /// </summary>
        public bool Set(int fanControlIndex, FanControlConfig config)
        {
            FanControlConfig copy = null;

            if ((fanControlIndex < 0) || (fanControlIndex >= VAL_FAN_CONTROL_COUNT) || (config == null))
            {
                return false;
            }

            copy = new FanControlConfig();
            copy.MainFanConfig.TemperatureLimitValueOfFanOff = config.MainFanConfig.TemperatureLimitValueOfFanOff;
            copy.MainFanConfig.TemperatureLimitValueOfFanStart = config.MainFanConfig.TemperatureLimitValueOfFanStart;
            copy.MainFanConfig.TemperatureLimitValueOfFanFullSpeed = config.MainFanConfig.TemperatureLimitValueOfFanFullSpeed;
            copy.MainFanConfig.StartPWM = config.MainFanConfig.StartPWM;
            copy.MainFanConfig.Slope = config.MainFanConfig.Slope;
            copy.MainFanConfig.DeltaTemperature = config.MainFanConfig.DeltaTemperature;
            copy.MainFanConfig.TemperatureInputSelection = config.MainFanConfig.TemperatureInputSelection;
            foreach (FanExtraVectorConfig extraVectorConfig in config.ExtraVectorConfigs)
            {
                copy.ExtraVectorConfigs.Add(new FanExtraVectorConfig() { StartLimit = extraVectorConfig.StartLimit, Slope = extraVectorConfig.Slope });
            }

            lock (m_locker)
            {
                m_fanControlConfigs[fanControlIndex] = copy;
                Print("Set fan {0}: input {1}, off {2}, start {3} at PWM {4}, slope {5}, extra [{6}], full speed {7}",
                      fanControlIndex + 1,
                      copy.MainFanConfig.TemperatureInputSelection,
                      copy.MainFanConfig.TemperatureLimitValueOfFanOff,
                      copy.MainFanConfig.TemperatureLimitValueOfFanStart,
                      copy.MainFanConfig.StartPWM,
                      copy.MainFanConfig.Slope,
                      string.Join(" ", copy.ExtraVectorConfigs.Select(v => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", v.StartLimit, v.Slope))),
                      copy.MainFanConfig.TemperatureLimitValueOfFanFullSpeed);
            }

            return true;
        }

        /// <summary>
        /// One PWM per channel in channel order; 0 releases that channel's override.
        /// </summary>
        public bool SetFanPWM(List<byte> pwms)
        {
            if (pwms == null)
            {
                return false;
            }

            lock (m_locker)
            {
                for (int i = 0; (i < pwms.Count) && (i < VAL_FAN_CONTROL_COUNT); i++)
                {
                    m_pwmOverrides[i] = pwms[i];
                }

                Print("SetFanPWM {0}", string.Join(" ", pwms));
            }

            return true;
        }

        /// <summary>
        /// One temperature (degrees Celsius) per channel in channel order, used by the channels
        /// whose curve takes an external input.
        /// </summary>
        public bool SetTemperature(List<int> temperatures)
        {
            if (temperatures == null)
            {
                return false;
            }

            lock (m_locker)
            {
                m_externalTemperatures = new List<int>(temperatures);
                Print("SetTemperature {0}", string.Join(" ", temperatures));
            }

            return true;
        }

        /// <summary>
        /// Adds the hub's temperature inputs ("Temperature 1".., degrees Celsius) and its fans'
        /// speeds ("Fan 1"..., RPM).
        /// </summary>
        public bool GetHardwareMonitor(ref List<HIDHardwareMonitorData> datas)
        {
            float[] temperatures = ReadTemperatureInputs();
            DateTime now = DateTime.Now;
            int fanCount = 0;

            if (datas == null)
            {
                return false;
            }

            for (int i = 0; i < VAL_TEMPERATURE_IN_COUNT; i++)
            {
                datas.Add(new HIDHardwareMonitorData()
                {
                    Type = SensorTypes.Temperature,
                    Title = string.Format("Temperature {0}", i + 1),
                    DeviceUUID = TemperatureInputIndexConverter.FanHubUuidBase + i,
                    Value = temperatures[i],
                    Unit = TemperatureUnitConverter.CelsiusUnit,
                    DetectionTime = now,
                    DisplayItem = true
                });
            }

            if (!int.TryParse(Environment.GetEnvironmentVariable(ENV_HUB_FANS), out fanCount))
            {
                fanCount = VAL_FAN_CONTROL_COUNT;
            }

            lock (m_locker)
            {
                for (int i = 0; i < VAL_FAN_CONTROL_COUNT; i++)
                {
                    datas.Add(new HIDHardwareMonitorData()
                    {
                        Type = SensorTypes.Fan,
                        Title = string.Format("Fan {0}", i + 1),
                        DeviceUUID = FanIndexConverter.FanUuidBase + i,
                        Value = (i < fanCount) ? (float)Math.Round(GetPwm(i, temperatures) * VAL_FULL_SPEED_RPM / VAL_PWM_MAXIMUM) : 0,
                        Unit = "RPM",
                        DetectionTime = now,
                        DisplayItem = true
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// The hub's own inputs: the first temperatures of the hwmon folder, 0 where it has fewer.
        /// </summary>
        private float[] ReadTemperatureInputs()
        {
            float[] ret = new float[VAL_TEMPERATURE_IN_COUNT];
            List<HwmonTemperature> hwmonTemperatures = HwmonFolder.ReadTemperatures();

            for (int i = 0; (i < VAL_TEMPERATURE_IN_COUNT) && (i < hwmonTemperatures.Count); i++)
            {
                ret[i] = hwmonTemperatures[i].Celsius;
            }

            return ret;
        }

        /// <summary>
        /// The channel's PWM (0-255): its override, full while fan control is off, else its curve
        /// at its input's temperature.
        /// </summary>
        private double GetPwm(int fanControlIndex, float[] temperatures)
        {
            MainFanConfig mainFanConfig = m_fanControlConfigs[fanControlIndex].MainFanConfig;
            int inputSelection = mainFanConfig.TemperatureInputSelection;
            int ownInputIndex = inputSelection - SmartFanMultiCurveConfigConverter.ToTemperatureInputSelection(ProductDeviceTypes.FanHub, 0);
            double temperature = 0;
            double pwm = 0;
            double slope = mainFanConfig.Slope;
            double previousTemperature = mainFanConfig.TemperatureLimitValueOfFanStart;

            if (m_pwmOverrides[fanControlIndex] != 0)
            {
                return m_pwmOverrides[fanControlIndex];
            }

            if (!m_isEnable)
            {
                return VAL_PWM_MAXIMUM;
            }

            switch (SmartFanMultiCurveConfigConverter.ToProductDeviceType(inputSelection))
            {
                case ProductDeviceTypes.FanHub:
                    temperature = (ownInputIndex < VAL_TEMPERATURE_IN_COUNT) ? temperatures[ownInputIndex] : 0;
                    break;

                case ProductDeviceTypes.Motherboard:
                case ProductDeviceTypes.DigitalIO:
                    temperature = (fanControlIndex < m_externalTemperatures.Count) ? m_externalTemperatures[fanControlIndex] : 0;
                    break;
            }

            // Off below the off temperature, full from the full-speed temperature; between them
            // StartPWM up to the start temperature, then rising by each segment's slope.
            if (temperature < mainFanConfig.TemperatureLimitValueOfFanOff)
            {
                return 0;
            }

            if (temperature >= mainFanConfig.TemperatureLimitValueOfFanFullSpeed)
            {
                return VAL_PWM_MAXIMUM;
            }

            pwm = mainFanConfig.StartPWM;
            foreach (FanExtraVectorConfig extraVectorConfig in m_fanControlConfigs[fanControlIndex].ExtraVectorConfigs)
            {
                if (extraVectorConfig.StartLimit >= temperature)
                {
                    break;
                }

                pwm += slope * Math.Max(0, extraVectorConfig.StartLimit - previousTemperature);
                slope = extraVectorConfig.Slope;
                previousTemperature = Math.Max(previousTemperature, extraVectorConfig.StartLimit);
            }

            pwm += slope * Math.Max(0, temperature - previousTemperature);
            return Math.Min(Math.Max(pwm, 0), VAL_PWM_MAXIMUM);
        }

        /// <summary>
        /// One line on standard output, e.g. "FanHub 0: Enable True".
        /// </summary>
        private void Print(string format, params object[] args)
        {
            Console.WriteLine("FanHub {0}: {1}", m_sequenceIndex, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        #endregion
    }
}
