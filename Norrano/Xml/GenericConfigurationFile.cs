using System;
using System.IO;
using System.Xml.Serialization;

namespace Norrano.Xml
{
    /// <summary>
    /// An XML file that holds one object of type T.
    /// </summary>
    public class GenericConfigurationFile<T>
    {
        #region Fields

        private readonly string m_fileName;

        #endregion

        #region Constructors

        public GenericConfigurationFile(string fileName)
        {
            m_fileName = fileName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the object to the file, replacing it.
        /// </summary>
        public bool Write(T data)
        {
            bool bRet = false;

            try
            {
                using (FileStream stream = new FileStream(m_fileName, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, data);
                }
                bRet = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return bRet;
        }

        /// <summary>
        /// Reads the object from the file; false when the file is missing or not readable.
        /// </summary>
        public bool Read(ref T data)
        {
            bool bRet = false;

            try
            {
                using (FileStream stream = new FileStream(m_fileName, FileMode.Open, FileAccess.Read))
                {
                    data = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                bRet = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return bRet;
        }

        #endregion
    }
}
