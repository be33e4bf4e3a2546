/*
 * Keeps a fixed list of three themes and applies one by replacing the last merged
 * ResourceDictionary of Application.Current.Resources. LoadCurrentTheme restores the theme named
 * in SettingsService.SelectedThemeName, and ApplyNextTheme cycles through the themes by ThemeID.
 * Both go through SetTheme, which also stores the applied theme's name so it can be restored on
 * the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalteTo.Mobile.Core.Exceptions;
using GaltaDor.Themes;
using Xamarin.Forms;

namespace GaltaDor.Services
{
    public class ThemeService : IThemeService
    {
        public List<Theme> Themes { get; set; }

        public List<Theme> GetAllThemes()
        {
            return Themes;
        }

        public ThemeService()
        {
            // IDs run from 1 to 3 without gaps, which ApplyNextTheme relies on when it adds 1. The
            // first entry is the fallback theme for LoadCurrentTheme.
            Themes = new List<Theme>
            {
                new Theme(1, "DefaultTheme", new DefaultTheme()),
                new Theme(2, "Winners", new Winners()),
                new Theme(3, "DDL", new DDL())
            };
        }

        public void LoadCurrentTheme()
        {
            try
            {
                var themeToApply = Themes[0];

                // An empty name, or a name that matches no theme, leaves the first theme selected.
                if(App.SettingsService.SelectedThemeName != "")
                {
                    var selectedTheme = Themes.Where(x => x.Name == App.SettingsService.SelectedThemeName).FirstOrDefault();
                    if(selectedTheme != null)
                    {
                        themeToApply = selectedTheme;
                    }
                }
                
                SetTheme(themeToApply);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        public void ApplyNextTheme()
        {
            try
            {
                // An unknown or empty name gives ID 0, so the next theme is ID 1. For example,
                // "Winners" (2) moves to "DDL" (3), and "DDL" (3), the maximum, wraps back to 1.
                var currentThemeID = Themes.Where(x => x.Name == App.SettingsService.SelectedThemeName).Select(x => x.ThemeID).FirstOrDefault();
                var newThemeID = 1;

                if (currentThemeID < Themes.Max(x => x.ThemeID))
                {
                    newThemeID = currentThemeID + 1;
                }

                var newTheme = Themes.Where(x => x.ThemeID == newThemeID).FirstOrDefault();

                SetTheme(newTheme);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        private void SetTheme(Theme newTheme)
        {
            try
            {
                var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
                if (mergedDictionaries != null)
                {
                    // The last merged dictionary is taken to be the current theme and is swapped
                    // out. If the collection is empty, Last throws, and the exception is logged
                    // and rethrown.
                    var oldTheme = mergedDictionaries.ToList().Last();
                    mergedDictionaries.Remove(oldTheme);

                    mergedDictionaries.Add(newTheme.ResourceDictionary);

                    App.SettingsService.SelectedThemeName = newTheme.Name;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
    }
}
