/*
 * Switches the active Unity Localization locale by its code, from code or from UI buttons. Each
 * public call starts a coroutine that first waits for LocalizationSettings to finish initializing.
 * It then looks for an available locale whose identifier code matches. If none matches it tries
 * English, and if English is missing too the selection stays unchanged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Assets.Scripts.UserInterface.Language
{
    public class LanguageSwitcher : MonoBehaviour
    {
        // Metoda do zmiany języka przez kod
        public void SetLanguage(string localeCode)
        {
            // StartCoroutine runs on this MonoBehaviour, so the GameObject must be active when
            // this is called.
            StartCoroutine(SetLocale(localeCode));
        }
        
        // Metody specyficzne dla języków (dla przycisków w UI)
        public void SetPolish()
        {
            SetLanguage("pl");
        }
    
        public void SetEnglish()
        {
            SetLanguage("en");
        }
        
        private IEnumerator SetLocale(string localeCode)
        {
            // This wait keeps AvailableLocales from being read before the localization system has
            // loaded them.
            yield return LocalizationSettings.InitializationOperation;
        
            // Znajdź locale o podanym kodzie
            Locale selectedLocale = LocalizationSettings.AvailableLocales.Locales.Find(l => l.Identifier.Code == localeCode);
        
            if (selectedLocale != null)
            {
                LocalizationSettings.SelectedLocale = selectedLocale;
            }
            else
            {
                // Fallback do angielskiego
                Locale englishLocale = LocalizationSettings.AvailableLocales.Locales.Find(l => l.Identifier.Code == "en");
                if (englishLocale != null)
                {
                    LocalizationSettings.SelectedLocale = englishLocale;
                }
            }
        }
    }
}
