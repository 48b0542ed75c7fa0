using System;

namespace Norrano.Metro.SmartFan.Controls
{
    /// <summary>
    /// One selectable list item of a panel (a fan, a temperature input or a profile group):
    /// its title, its reading, its id and whether it starts selected.
    /// </summary>
    public class UserControlData : ICloneable
    {
        #region Properties
        public string Title { get; set; }

        public float Value { get; set; }

        public int Index { get; set; }

        public bool IsSelected { get; set; }
        #endregion

        #region Methods
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion
    }
}
