/*
 * Names an embedded template resource. Create derives a page-size-specific file name from a root
 * name and finds the manifest resource holding it, and the moniker carries that file name, the
 * resource name and the assembly to the exporter.
 */
using System;
using System.Reflection;

namespace VallaNo.Infrastructure.Documents
{
    public class DocumentResourceMoniker
    {
        public DocumentResourceMoniker(string filename, string resourceName, Assembly resourceAssembly )
        {
            this.Filename = filename;
            this.ResourceName = resourceName;
            this.ResourceAssembly = resourceAssembly;
        }

        public Assembly ResourceAssembly { get; set; }

        public String Filename { get; set; }

        public String ResourceName { get; set; }

        public static DocumentResourceMoniker Create(string rootName, PageSize pageSize = PageSize.A4)
        {
            return DocumentResourceMoniker.Create(Assembly.GetExecutingAssembly(), rootName, pageSize);
        }

        public static DocumentResourceMoniker Create(Assembly resourceAssembly, string rootName, PageSize pageSize = PageSize.A4)
        {
            // A null assembly falls back to the one containing this code.
            Assembly assemblyToUse = (null == resourceAssembly ? Assembly.GetExecutingAssembly() : resourceAssembly);
            AssemblyName name = assemblyToUse.GetName();

            // For "Invoice.docx" and A4 this gives "Invoice_A4.docx", the page size appearing
            // through its enum name.
            string specificName = String.Format("{0}_{1}{2}", System.IO.Path.GetFileNameWithoutExtension(rootName), pageSize, System.IO.Path.GetExtension(rootName));
            string resourceName = name.Name + ".Export.Templates." + specificName;
            // Looks under Export.Templates first and uses the Resources.Templates name when no
            // resource exists there.
            if (assemblyToUse.GetManifestResourceStream(resourceName) == null)
            {
                resourceName = name.Name + ".Resources.Templates." + specificName;
            }
            return new DocumentResourceMoniker(specificName, resourceName, assemblyToUse);
        }
    }
}
