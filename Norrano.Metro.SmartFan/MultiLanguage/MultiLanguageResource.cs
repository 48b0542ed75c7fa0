using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// The texts of a language file beside the program:
    /// &lt;root&gt;&lt;Language Code="eng"&gt;&lt;Notification&gt;&lt;NodeName&gt;text... LoadResource puts
    /// one language's section, as an XmlDataProvider, into the owner's resources under the key;
    /// GetString reads one text from that section.
    /// </summary>
    public class MultiLanguageResource
    {
        #region Fields
        private const string STR_DEFAULT_LANGUAGE = "eng";

        private readonly FrameworkElement m_owner;
        private readonly string m_resourceKey;
        private readonly string m_fileName;
        #endregion

        #region Constructors
        public MultiLanguageResource(FrameworkElement owner, string resourceKey, string fileName)
        {
            m_owner = owner;
            m_resourceKey = resourceKey;
            m_fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads the language's section; with bFallbackToDefault a language the file lacks loads
        /// the English section instead.
        /// </summary>
        public bool LoadResource(string languageCode, bool bFallbackToDefault)
        {
            bool bRet = false;
            XmlDocument languageDocument = new XmlDocument();
            string sectionPath = null;

            try
            {
                do
                {
                    languageDocument.Load(m_fileName);

                    sectionPath = ToSectionPath(languageDocument, languageCode);
                    if ((languageDocument.SelectSingleNode(sectionPath) == null) && bFallbackToDefault)
                    {
                        sectionPath = ToSectionPath(languageDocument, STR_DEFAULT_LANGUAGE);
                    }

                    if (languageDocument.SelectSingleNode(sectionPath) == null)
                    {
                        break;
                    }

                    m_owner.Resources[m_resourceKey] = new XmlDataProvider() { Document = languageDocument, XPath = sectionPath };
                    bRet = true;
                } while (false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// The text of the node in the loaded section; empty when none is loaded or the node is
        /// missing.
        /// </summary>
        public bool GetString(MessageType messageType, string nodeName, out string text)
        {
            bool bRet = false;
            XmlDataProvider languageProvider = m_owner.TryFindResource(m_resourceKey) as XmlDataProvider;
            XmlNode textNode = null;

            text = string.Empty;

            do
            {
                if ((languageProvider == null) || (languageProvider.Document == null))
                {
                    break;
                }

                textNode = languageProvider.Document.SelectSingleNode(languageProvider.XPath + "/" + messageType + "/" + nodeName);
                if (textNode == null)
                {
                    break;
                }

                text = textNode.InnerText;
                bRet = true;
            } while (false);

            return bRet;
        }

        private static string ToSectionPath(XmlDocument languageDocument, string languageCode)
        {
            return "/" + languageDocument.DocumentElement.Name + "/Language[@Code='" + languageCode + "']";
        }
        #endregion
    }
}
