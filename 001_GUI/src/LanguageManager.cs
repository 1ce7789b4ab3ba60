using System;
using System.IO;
using System.Windows;

namespace GUI
{
    /// <summary>
    /// Gives the windows the texts of the language chosen in the settings
    /// </summary>
    public sealed class LanguageManager
    {
        private static readonly LanguageManager instance = new LanguageManager();

        /// <summary>
        /// The texts, loaded once: a new language applies after a restart
        /// </summary>
        private ResourceDictionary m_Texts;

        public static LanguageManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Merges the texts of the chosen language (English when there are none for it) into the resources of a window or control
        /// </summary>
        public void SetLanguage(ResourceDictionary resources)
        {
            if (m_Texts == null)
                m_Texts = Load(Configuration.ConfigurationManager.Instance.Language) ?? Load("English");
            resources.MergedDictionaries.Add(m_Texts);
        }

        private static ResourceDictionary Load(string language)
        {
            try
            {
                return new ResourceDictionary { Source = new Uri("/GUI;component/src/Translations/" + language + ".xaml", UriKind.Relative) };
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
