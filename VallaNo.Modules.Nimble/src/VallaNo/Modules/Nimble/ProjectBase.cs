using System;
using VallaNo.Infrastructure;

namespace VallaNo.Modules.Nimble
{
    /// <summary>
    /// What every project file carries: its type stamp (which module opens it), name, description,
    /// date and the version of the program that wrote it.
    /// </summary>
    public abstract class ProjectBase : IProject
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string Version { get; set; }
    }
}
