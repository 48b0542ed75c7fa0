// Stands in for MahApps.Metro (not served by any registry here): swaps accent and theme resources of an application.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    /// <summary>
    /// Knows the accents and themes, tells which ones an application's resources hold and swaps them.
    /// Each accent or theme is one resource dictionary built in code; the one in force is the one merged
    /// into Application.Resources.
    /// </summary>
    public static class ThemeManager
    {
        #region Fields
        private static readonly List<Accent> m_accents = new List<Accent>()
        {
            CreateAccent("Blue", Colors.DodgerBlue),
            CreateAccent("Green", Colors.ForestGreen),
            CreateAccent("Orange", Colors.DarkOrange),
            CreateAccent("Red", Colors.Firebrick)
        };

        private static readonly List<AppTheme> m_appThemes = new List<AppTheme>()
        {
            CreateAppTheme("Light", Colors.White, Colors.Black),
            CreateAppTheme("Dark", Color.FromRgb(0x25, 0x25, 0x25), Colors.White)
        };
        #endregion

        #region Properties
        /// <summary>
        /// All known accents.
        /// </summary>
        public static IEnumerable<Accent> Accents
        {
            get { return m_accents; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The accent of that name (case ignored), or null.
        /// </summary>
        public static Accent GetAccent(string accentName)
        {
            Accent ret = null;

            foreach (Accent item in m_accents)
            {
                if (String.Compare(item.Name, accentName, true, CultureInfo.InvariantCulture) == 0)
                {
                    ret = item;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// The theme of that name (case ignored), or null.
        /// </summary>
        public static AppTheme GetAppTheme(string appThemeName)
        {
            AppTheme ret = null;

            foreach (AppTheme item in m_appThemes)
            {
                if (String.Compare(item.Name, appThemeName, true, CultureInfo.InvariantCulture) == 0)
                {
                    ret = item;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// The theme and accent in force in the application's resources (the last merged one wins);
        /// an item is null while none of its kind is merged.
        /// </summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            AppTheme theme = null;
            Accent accent = null;
            Collection<ResourceDictionary> merged = app.Resources.MergedDictionaries;

            for (int i = merged.Count - 1; i >= 0; i--)
            {
                if (theme == null)
                {
                    theme = m_appThemes.Find(item => item.Resources == merged[i]);
                }
                if (accent == null)
                {
                    accent = m_accents.Find(item => item.Resources == merged[i]);
                }
            }

            return Tuple.Create(theme, accent);
        }

        /// <summary>
        /// Replaces the accent and the theme merged into the application's resources by the given
        /// ones; a null one leaves its kind as it is.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            Collection<ResourceDictionary> merged = app.Resources.MergedDictionaries;

            if (newAccent != null)
            {
                foreach (Accent item in m_accents)
                {
                    merged.Remove(item.Resources);
                }
                merged.Add(newAccent.Resources);
            }

            if (newTheme != null)
            {
                foreach (AppTheme item in m_appThemes)
                {
                    merged.Remove(item.Resources);
                }
                merged.Add(newTheme.Resources);
            }
        }

        private static Accent CreateAccent(string name, Color accentColor)
        {
            ResourceDictionary resources = new ResourceDictionary();

            resources["AccentColor"] = accentColor;
            resources["AccentColorBrush"] = CreateBrush(accentColor);
            resources["IdealForegroundColorBrush"] = CreateBrush(Colors.White);

            return new Accent(name, resources);
        }

        private static AppTheme CreateAppTheme(string name, Color backgroundColor, Color foregroundColor)
        {
            ResourceDictionary resources = new ResourceDictionary();

            resources["WhiteColorBrush"] = CreateBrush(backgroundColor);
            resources["BlackColorBrush"] = CreateBrush(foregroundColor);

            return new AppTheme(name, resources);
        }

        private static SolidColorBrush CreateBrush(Color color)
        {
            SolidColorBrush ret = new SolidColorBrush(color);

            ret.Freeze();

            return ret;
        }
        #endregion
    }
}
