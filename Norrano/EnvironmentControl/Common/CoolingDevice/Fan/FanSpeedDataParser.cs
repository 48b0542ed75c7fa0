using System;
using System.Collections.Generic;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Reads calibration tables (duty cycle in percent to RPM).
    /// </summary>
    public static class FanSpeedDataParser
    {
        #region Fields

        private const int VAL_PWM_PERCETAGE_STEP = 10;

        #endregion

        #region Methods

        /// <summary>
        /// Copies a stored table into the collection.
        /// </summary>
        public static void ToObservableCollection(List<FanSpeedData> source, ref FanSpeedDataCollection destination)
        {
            if (destination == null)
            {
                destination = new FanSpeedDataCollection();
            }

            destination.Clear();
            foreach (FanSpeedData data in source)
            {
                destination.Add(data);
            }
        }

        /// <summary>
        /// Position of the point whose speed is closest to the target; -1 when the table is empty.
        /// </summary>
        public static bool FindClosestFanSpeed(FanSpeedDataCollection datas, float targetFanSpeed, out int index)
        {
            float closestDifference = float.MaxValue;

            index = -1;
            for (int i = 0; i < datas.Count; i++)
            {
                float difference = Math.Abs(datas[i].RPM - targetFanSpeed);
                if (difference < closestDifference)
                {
                    closestDifference = difference;
                    index = i;
                }
            }

            return index >= 0;
        }

        /// <summary>
        /// The speed at a PWM value (0-255), interpolated between the two points around its duty
        /// cycle, and the positions of those points: the lowest duty at or above it, and the
        /// highest duty at or below it. False (positions -1) for an empty table.
        /// </summary>
        public static bool GetRange(int pwm, FanSpeedDataCollection datas, out int fanSpeed, out int maxPwmDataIndex, out int minPwmDataIndex)
        {
            bool bRet = false;
            float percetage = SmartFanDutyCycleConverter.ToPercetage(0xFF, pwm);

            fanSpeed = 0;
            maxPwmDataIndex = -1;
            minPwmDataIndex = -1;

            do
            {
                for (int i = 0; i < datas.Count; i++)
                {
                    int eachPercetage = datas[i].PwmPercetage;
                    if (eachPercetage >= percetage && (maxPwmDataIndex < 0 || eachPercetage < datas[maxPwmDataIndex].PwmPercetage))
                    {
                        maxPwmDataIndex = i;
                    }
                    if (eachPercetage <= percetage && (minPwmDataIndex < 0 || eachPercetage > datas[minPwmDataIndex].PwmPercetage))
                    {
                        minPwmDataIndex = i;
                    }
                }

                if (maxPwmDataIndex < 0 && minPwmDataIndex < 0)
                {
                    break;
                }

                // Beyond the table's ends the nearest point stands for both.
                if (maxPwmDataIndex < 0)
                {
                    maxPwmDataIndex = minPwmDataIndex;
                }
                if (minPwmDataIndex < 0)
                {
                    minPwmDataIndex = maxPwmDataIndex;
                }

                FanSpeedData upper = datas[maxPwmDataIndex];
                FanSpeedData lower = datas[minPwmDataIndex];
                float speed = upper.RPM;
                if (upper.PwmPercetage != lower.PwmPercetage)
                {
                    speed = lower.RPM + ((upper.RPM - lower.RPM) * (percetage - lower.PwmPercetage) / (upper.PwmPercetage - lower.PwmPercetage));
                }

                fanSpeed = (int)Math.Round(speed);
                bRet = true;
            } while (false);

            return bRet;
        }

        /// <summary>
        /// The lowest speed at which the fan still turns; 0 when it never turns.
        /// </summary>
        public static bool GetLowerLimitFanSpeed(FanSpeedDataCollection datas, out int minFanSpeed)
        {
            float lowest = float.MaxValue;

            foreach (FanSpeedData data in datas)
            {
                if (data.RPM > 0 && data.RPM < lowest)
                {
                    lowest = data.RPM;
                }
            }

            minFanSpeed = lowest == float.MaxValue ? 0 : (int)Math.Round(lowest);

            return minFanSpeed > 0;
        }

        /// <summary>
        /// A table of a fan that was never calibrated: duty 100 % down to 0 % in 10 % steps, all
        /// at 0 RPM.
        /// </summary>
        public static void GenerateZero(ref List<FanSpeedData> datas)
        {
            if (datas == null)
            {
                datas = new List<FanSpeedData>();
            }

            datas.Clear();
            for (int percetage = 100; percetage >= 0; percetage -= VAL_PWM_PERCETAGE_STEP)
            {
                datas.Add(new FanSpeedData() { PwmPercetage = percetage, RPM = 0 });
            }
        }

        #endregion
    }
}
