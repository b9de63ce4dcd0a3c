// Stand-in for the grid-layout property provider of the Telerik persistence samples, written for this
// project: it names the grid as a type whose layout the persistence framework keeps.
using Telerik.Windows.Persistence.Services;

namespace GridViewSerialization
{
    public class GridViewCustomPropertyProvider : ICustomPropertyProvider { }
}
