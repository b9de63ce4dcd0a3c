/*
 * Declares one method that returns a list of ApplicationTheme objects.
 */
using System.Collections.Generic;


namespace VallaNo.Infrastructure.Media
{
    public interface IThemeProvider
    {
        List<ApplicationTheme> EnumerateThemes();
    }
}
