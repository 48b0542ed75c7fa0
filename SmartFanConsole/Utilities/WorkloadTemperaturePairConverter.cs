/*
 * Converts between a fan curve drawn as percentage points on a chart and the SmartFanControlConfig
 * that stores it as a main segment plus extra slope vectors. Config to points lays out a fan-off
 * point, a start point, one point per node from GetStartPWMs, a full-speed point and a closing
 * (100, 100). Points to config reads them back by position: the second point gives the off
 * temperature and start PWM, and the second-to-last gives the full-speed temperature. The extreme
 * zero profile is drawn as a fixed full-speed curve.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;

namespace SmartFanConsole.Utilities
{
    public static class WorkloadTemperaturePairConverter
    {
        /// <summary>
        /// The source is compared with the modulator's extreme zero profile through Equals; only a
        /// match gets the full-speed curve, and a null source or null profile goes to ToGeneric.
        /// </summary>
        public static void To(SmartFanControlConfig sourceDatas, bool bProcessorFanControl, ref List<Point> destinationDatas)
        {
            SmartFanControlConfig extremeZeroProfile = null;
            SmartFanMultiCurveConfigProfileModulator modulator = new SmartFanMultiCurveConfigProfileModulator();

            modulator.GetExtremeZeroProfile(bProcessorFanControl, out extremeZeroProfile);

            if (extremeZeroProfile != null)
            {
                if (sourceDatas != null && sourceDatas.Equals(extremeZeroProfile))
                {
                    // Special case: Zero profile
                    ToFullSpeed(ref destinationDatas);
                    return;
                }
            }

            // Generic cases
            ToGeneric(sourceDatas, ref destinationDatas);
        }

        public static void To(List<Point> sourceDatas, ref SmartFanControlConfig destinationDatas)
        {
            // Uses a tolerance interval of 3.
            To(sourceDatas, 3d, ref destinationDatas);
        }

        /// <summary>
        /// Points 1 to 3 fill the main FanConfig, and each later segment up to the second-to-last
        /// point becomes an extra vector; the first and last points are never read. With 8 points
        /// iTotalCount is 6: index 1 uses points 1, 2, 3 with full speed from point 6, then vectors
        /// follow for segments 3→4, 4→5 and 5→6, the last with FullLimit 100. With 5 points only
        /// the main config is written.
        /// </summary>
        public static void To(List<Point> sourceDatas, double sourceDeltaTemperatureInterval, ref SmartFanControlConfig destinationDatas)
        {
            int iTotalCount = 0;
            int iSlopeTotalCount = 0;

            if (destinationDatas == null)
                return;

            if (destinationDatas.ExtraVectorConfigs.Count > 0)
                destinationDatas.ExtraVectorConfigs.Clear();

            if (sourceDatas == null)
                return;

            // 最少為 5 個點(第一個停轉節點、從轉速開始到全速的節點四個)
            if (sourceDatas.Count < 5)
                return;

            iTotalCount = sourceDatas.Count - 2;

            if (iTotalCount == 0)
                return;

            iSlopeTotalCount = sourceDatas.Count - 2;

            for (int index = 1; index < iTotalCount; index++)
            {
                var tempDataBase = sourceDatas[index];

                // 先做 C0
                if (index == 1)
                {
                    var tempDataBase1 = sourceDatas[index + 1];
                    var tempDataBase2 = sourceDatas[index + 2];
                    var tempDataFullSpeedBase = sourceDatas[iSlopeTotalCount];

                    // Temperature Tolerance 先做 hard-code ( 3 C )
                    destinationDatas.FanConfig.DeltaTemperature = (byte)sourceDeltaTemperatureInterval;
                    // Math.Round uses banker's rounding, so 42.5 becomes 42, and Convert.ToByte
                    // throws OverflowException outside 0 to 255.
                    destinationDatas.FanConfig.StartPWM = Convert.ToByte(SmartFanDutyCycleConverter.ToPwm(0xFF, Convert.ToSingle(tempDataBase.Y)));
                    destinationDatas.FanConfig.TemperatureLimitValueOfFanOff = Convert.ToByte(Math.Round(tempDataBase.X));
                    destinationDatas.FanConfig.TemperatureLimitValueOfFanStart = Convert.ToByte(Math.Round(tempDataBase1.X));
                    destinationDatas.FanConfig.TemperatureLimitValueOfFanFullSpeed = Convert.ToByte(Math.Round(tempDataFullSpeedBase.X));

                    // C0 的斜率需要計算
                    double fDeltaSlope = 0;
                    double fDeltaPWM = 0;
                    double fPrevPWM = 0;
                    double fDeltaTemperature = 0;
                    fDeltaPWM = SmartFanDutyCycleConverter.ToPwm(0xFF, Convert.ToSingle(tempDataBase2.Y));
                    fPrevPWM = SmartFanDutyCycleConverter.ToPwm(0xFF, Convert.ToSingle(tempDataBase1.Y));
                    fDeltaTemperature = tempDataBase2.X - tempDataBase1.X;

                    // Equal or descending temperatures leave the slope at 0 instead of dividing by
                    // zero or by a negative span.
                    if (fDeltaTemperature > 0)
                        fDeltaSlope = (fDeltaPWM - fPrevPWM) / fDeltaTemperature;

                    // Slope is the PWM change per degree, rounded to two decimals with midpoints
                    // away from zero.
                    destinationDatas.FanConfig.Slope = (float)Math.Round(fDeltaSlope, 2, MidpointRounding.AwayFromZero);
                    destinationDatas.FanConfig.DeltaTemperature = 3;
                    destinationDatas.FanConfig.TargetZoneBoundary = 0;

                    // Together with the loop's own increment this skips index 2, whose segment 2→3
                    // is already the main slope.
                    index++;
                    continue;
                }

                // 還有剩下的進行計算
                var tempExtraVectorConfigBase = sourceDatas[index + 1];
                double fDeltaSlope2 = 0;
                double fDeltaPWM2 = 0;
                double fPrevPWM2 = 0;
                double fDeltaTemperature2 = 0;
                fDeltaPWM2 = SmartFanDutyCycleConverter.ToPwm(0xFF, Convert.ToSingle(tempExtraVectorConfigBase.Y));
                fPrevPWM2 = SmartFanDutyCycleConverter.ToPwm(0xFF, Convert.ToSingle(tempDataBase.Y));

                fDeltaTemperature2 = tempExtraVectorConfigBase.X - tempDataBase.X;

                if (fDeltaTemperature2 > 0)
                    fDeltaSlope2 = (fDeltaPWM2 - fPrevPWM2) / fDeltaTemperature2;

                destinationDatas.ExtraVectorConfigs.Add(new FanExtraVectorConfig()
                {
                    StartLimit = Convert.ToInt32(Math.Round(tempDataBase.X)),
                    Slope = (float)Math.Round(fDeltaSlope2, 2, MidpointRounding.AwayFromZero),
                    TemperatureInputSelection = -1,
                    RangeSelection = 0,
                    FullLimit = (index == iTotalCount - 1 ? 100 : 0),
                });
            }
        }

        /// <summary>
        /// Fixed eight-point curve at 100 % from X 0 onwards, in the layout the reverse converter
        /// reads by position.
        /// </summary>
        private static void ToFullSpeed(ref List<Point> destinationDatas)
        {
            if (destinationDatas == null)
                return;

            // 清空目前已有的集合，以便後續的加入。
            if (destinationDatas.Count > 0)
                destinationDatas.Clear();

            destinationDatas.Add(new Point(0, 0));
            destinationDatas.Add(new Point(0, 100));
            destinationDatas.Add(new Point(20, 100));
            destinationDatas.Add(new Point(30, 100));
            destinationDatas.Add(new Point(40, 100));
            destinationDatas.Add(new Point(50, 100));
            destinationDatas.Add(new Point(65, 100));
            destinationDatas.Add(new Point(100, 100));
        }

        /// <summary>
        /// A null source leaves the list empty, and a config with no nodes from GetStartPWMs yields
        /// only the two fan-off points.
        /// </summary>
        private static void ToGeneric(SmartFanControlConfig sourceDatas, ref List<Point> destinationDatas)
        {
            double dXValue = 0;
            double dYValue = 0;
            Dictionary<int, int> deltaSlopeDict = null;

            if (destinationDatas == null)
                return;

            // 清空目前已有的集合，以便後續的加入。
            if (destinationDatas.Count > 0)
                destinationDatas.Clear();

            if (sourceDatas == null)
                return;

            // 停轉溫度與 0 轉速值，要加入
            // 記錄 C0 溫度、PWM 到 pair
            destinationDatas.Add(new Point(sourceDatas.FanConfig.TemperatureLimitValueOfFanOff, 0));

            // 記錄 開轉溫度、PWM 到 pair
            dXValue = sourceDatas.FanConfig.TemperatureLimitValueOfFanOff;
            // The start PWM becomes a percentage, floored to a whole number and capped at 100.
            dYValue = Math.Floor(SmartFanDutyCycleConverter.ToPercetage(0xFF, sourceDatas.FanConfig.StartPWM));

            if (dYValue > 100)
                dYValue = 100;

            destinationDatas.Add(new Point(dXValue, dYValue));

            // 獲取所有的轉速溫度節點中，所有的 PWM 節點
            deltaSlopeDict = new Dictionary<int, int>();
            // Each entry maps a node temperature to its PWM, and points are added in the
            // dictionary's enumeration order.
            SmartFanControlConfigConverter.GetStartPWMs(sourceDatas, ref deltaSlopeDict);

            if (deltaSlopeDict.Count == 0)
                return;

            // 記錄所有轉速溫度節點 pair
            foreach (var tempData in deltaSlopeDict)
            {
                dXValue = tempData.Key;
                dYValue = Math.Floor(SmartFanDutyCycleConverter.ToPercetage(0xFF, tempData.Value));

                if (dYValue > 100)
                    dYValue = 100;

                destinationDatas.Add(new Point(dXValue, dYValue));
            }

            // 記錄全速溫度
            if (destinationDatas.Count > 1)
            {
                dXValue = sourceDatas.FanConfig.TemperatureLimitValueOfFanFullSpeed;
                dYValue = 100;

                destinationDatas.Add(new Point(dXValue, dYValue));
            }

            // 最後一個終止點，為全速
            if (destinationDatas.Count > 1)
            {
                dXValue = 100;
                dYValue = 100;

                destinationDatas.Add(new Point(dXValue, dYValue));
            }
        }
    }
}
