/*
 * Declares read-write project metadata: type, name, description and version strings, plus a
 * DateTime date.
 */
using System;

namespace VallaNo.Infrastructure
{
    public interface IProject
    {
        string Type { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        DateTime Date { get; set; }
        string Version { get; set; }
    }
}
