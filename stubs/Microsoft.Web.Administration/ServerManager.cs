// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which no package registry
// serves and which needs IIS. It holds only the members WGConfigurator calls, and reads and writes
// an applicationHost.config-shaped file: the path in WG_APPHOST_CONFIG, else IIS's own. Its
// application class is named ApplicationElement here: a class named Application would clash with
// System.Windows.Forms.Application in the form's file that imports both namespaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        private readonly string file = Environment.GetEnvironmentVariable("WG_APPHOST_CONFIG")
            ?? Path.Combine(Environment.SystemDirectory, @"inetsrv\config\applicationHost.config");
        private readonly XDocument doc;

        public ServerManager()
        {
            doc = XDocument.Load(file);
        }

        /// <summary>
        /// Unlike the real ServerManager, whose Sites is a SiteCollection, this gives a plain list
        /// of new wrappers over the site elements, with no Add or name indexer.
        /// </summary>
        public IEnumerable<Site> Sites
        {
            get { return doc.Descendants("sites").Elements("site").Select(e => new Site(e)).ToList(); }
        }

        public void CommitChanges()
        {
            doc.Save(file);
        }

        public void Dispose()
        {
        }
    }

    public class Site
    {
        private readonly XElement element;

        internal Site(XElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return (string)element.Attribute("name"); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(element); }
        }
    }

    public class ApplicationCollection : IEnumerable<ApplicationElement>
    {
        private readonly XElement site;

        internal ApplicationCollection(XElement site)
        {
            this.site = site;
        }

        public ApplicationElement Add(string path, string physicalPath)
        {
            XElement e = new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
            site.Add(e);
            return new ApplicationElement(e);
        }

        public void Remove(ApplicationElement application)
        {
            application.element.Remove();
        }

        public IEnumerator<ApplicationElement> GetEnumerator()
        {
            return site.Elements("application").Select(e => new ApplicationElement(e)).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ApplicationElement
    {
        internal readonly XElement element;

        internal ApplicationElement(XElement element)
        {
            this.element = element;
        }

        public string Path
        {
            get { return (string)element.Attribute("path"); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(element); }
        }
    }

    public class VirtualDirectoryCollection
    {
        private readonly XElement application;

        internal VirtualDirectoryCollection(XElement application)
        {
            this.application = application;
        }

        public VirtualDirectory this[string path]
        {
            get { return new VirtualDirectory(application.Elements("virtualDirectory").First(e => (string)e.Attribute("path") == path)); }
        }
    }

    public class VirtualDirectory
    {
        private readonly XElement element;

        internal VirtualDirectory(XElement element)
        {
            this.element = element;
        }

        public string PhysicalPath
        {
            get { return (string)element.Attribute("physicalPath"); }
        }
    }
}
