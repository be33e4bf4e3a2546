/*
 * Lists all themes, loads the current theme and applies the next one.
 */
using System.Collections.Generic;

namespace GaltaDor.Services
{
    public interface IThemeService
    {
        List<Theme> GetAllThemes();
        void LoadCurrentTheme();
        void ApplyNextTheme();
    }
}
