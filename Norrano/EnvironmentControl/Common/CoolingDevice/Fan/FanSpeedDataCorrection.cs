using System.Collections.Generic;
using System.Linq;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Cleans a calibration sweep in place.
    /// </summary>
    public class FanSpeedDataCorrection
    {
        #region Methods

        /// <summary>
        /// Orders the points from the highest duty down and lets no point run faster than the one
        /// above it (a slower duty cannot turn the fan faster; such readings are noise).
        /// 'isRenewPwm' tells whether any speed was changed.
        /// </summary>
        public bool Adjust(ref FanSpeedDataCollection datas, ref bool isRenewPwm)
        {
            bool bRet = Rearrange4PwmMode(ref datas);

            isRenewPwm = false;
            for (int i = 1; bRet && i < datas.Count; i++)
            {
                if (datas[i].RPM > datas[i - 1].RPM)
                {
                    datas[i].RPM = datas[i - 1].RPM;
                    isRenewPwm = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Orders the points from the highest duty down.
        /// </summary>
        public bool Rearrange4PwmMode(ref FanSpeedDataCollection datas)
        {
            bool bRet = false;
            List<FanSpeedData> ordered = null;

            do
            {
                if (datas == null || datas.Count == 0)
                {
                    break;
                }

                ordered = datas.OrderByDescending(a => a.PwmPercetage).ToList();
                datas.Clear();
                foreach (FanSpeedData data in ordered)
                {
                    datas.Add(data);
                }

                bRet = true;
            } while (false);

            return bRet;
        }

        #endregion
    }
}
