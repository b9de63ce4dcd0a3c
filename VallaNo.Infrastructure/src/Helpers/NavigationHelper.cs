/*
 * Builds Prism navigation targets from a view type's full name plus an optional query string, and
 * issues them through the shared navigate command.
 */
using System;
using Prism.Regions;


namespace VallaNo.Infrastructure.Helpers
{
  public static class NavigationHelper
  {
    public static void NavigateTo<V>(NavigationParameters query) where V : ViewBase
    {
      Commands.NavigateCommand.Execute(CreatePath<V>(query));
    }

    public static string CreatePath<V>(NavigationParameters query) where V : ViewBase
    {
      var type = typeof(V);

      return type.FullName + ((query != null) ? query.ToString() : String.Empty);
    }
  }
}
