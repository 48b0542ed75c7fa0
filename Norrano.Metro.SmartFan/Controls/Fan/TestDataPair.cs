using System.Collections.Generic;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;

namespace Norrano.Metro.SmartFan.Controls.Fan
{
    /// <summary>
    /// One calibration row: duty in percent (LeftValue) and the fan speed in RPM it gave
    /// (RightValue).
    /// </summary>
    public class TestDataPair
    {
        #region Properties
        public float LeftValue { get; set; }

        public float RightValue { get; set; }
        #endregion
    }

    /// <summary>
    /// Turns calibration points into calibration rows.
    /// </summary>
    public static class TestDataPairConverter
    {
        #region Methods
        /// <summary>
        /// Replaces the rows with one per point, in the points' order.
        /// </summary>
        public static bool ToTestDataPair(List<FanSpeedData> sourceDatas, ref List<TestDataPair> destinationDatas)
        {
            bool bRet = false;

            do
            {
                if ((sourceDatas == null) || (destinationDatas == null))
                {
                    break;
                }

                destinationDatas.Clear();
                foreach (FanSpeedData sourceData in sourceDatas)
                {
                    destinationDatas.Add(new TestDataPair() { LeftValue = sourceData.PwmPercetage, RightValue = sourceData.RPM });
                }

                bRet = true;
            } while (false);

            return bRet;
        }
        #endregion
    }
}
