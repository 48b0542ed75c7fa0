namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Converts between a duty cycle in percent (0-100) and a PWM value (0-maximum).
    /// </summary>
    public static class SmartFanDutyCycleConverter
    {
        #region Methods

        public static float ToPwm(float pwmMaximum, float dutyCyclePercetage)
        {
            return pwmMaximum * dutyCyclePercetage / 100f;
        }

        public static float ToPercetage(float pwmMaximum, float pwm)
        {
            return pwm * 100f / pwmMaximum;
        }

        #endregion
    }
}
