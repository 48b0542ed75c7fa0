using System;

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// The groups of texts in the language file; each is an element of a language's section.
    /// </summary>
    public enum MessageType
    {
        Notification
    }

    /// <summary>
    /// Carries the new language code (three letters, e.g. "eng").
    /// </summary>
    public class MultiLanguageChangedEventArgs : EventArgs
    {
        public MultiLanguageChangedEventArgs(string languageCode)
        {
            LanguageCode = languageCode;
        }

        public string LanguageCode { get; private set; }
    }

    public delegate void AppLanguageChangedEventHandler(string newLanguageCode);
}
