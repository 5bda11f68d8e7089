/*
 * Registers a data provider factory in the machine-wide configuration and declares a matching
 * configuration section for it. Main runs Setup1 and then Setup2; an exception from either ends
 * the run with only its message printed, so a failure in Setup1 means Setup2 never runs. Setup1
 * rewrites the raw XML of the system.data section through the configuration API and saves it.
 * Setup2 edits the machine configuration file directly as XML when the section is undeclared, then
 * reopens the configuration to check that the section now loads.
 */
using System;
using System.Xml;
using System.Configuration;

namespace odp.net.config
{
    class Program
    {
        static void Main(string[] args)
        {
            {
                try
                {
                    Setup1();
                    Setup2();
                }
                catch (Exception ex) 
                {
                    Console.WriteLine("Error: {0}", ex.Message); 
                }
            }
        }

        public static void Setup1()
        {
            System.Configuration.Configuration rootWebConfig = ConfigurationManager.OpenMachineConfiguration();
            ConfigurationSection dbProviderSection = rootWebConfig.Sections["system.data"];
            dbProviderSection.SectionInformation.GetRawXml();

            XmlDocument providerDoc = new XmlDocument();
            providerDoc.LoadXml(dbProviderSection.SectionInformation.GetRawXml());
            // get the provider factories node.
            XmlNode rootNode = providerDoc.ChildNodes[0].ChildNodes[0];

            // If a node exists, lets remove it
            string xpath = string.Format("add[@invariant=\"{0}\"]", "Oracle.DataAccess.Client");
            // The search covers only direct children of the first child of the section's root
            // element, and it matches on the invariant attribute alone. If that element is
            // missing, the code throws and Main reports the error.
            XmlElement childNode = (XmlElement)rootNode.SelectSingleNode(xpath);
            if (childNode != null)
            {
                // Removing the existing entry before appending means a rerun replaces one matching
                // entry instead of adding a duplicate. Only the first match is removed.
                rootNode.RemoveChild(childNode);
            }

            childNode = providerDoc.CreateElement("add");
            childNode.SetAttribute("name", "Oracle Data Provider for .NET");
            childNode.SetAttribute("invariant", "Oracle.DataAccess.Client");
            childNode.SetAttribute("description", "Oracle Data Provider for .NET");
            childNode.SetAttribute("type", "Oracle.DataAccess.Client.OracleClientFactory, Oracle.DataAccess, Version=2.102.2.20, Culture=neutral, PublicKeyToken=89b483f429c47342");
            rootNode.AppendChild(childNode);

            // add xml to the section
            dbProviderSection.SectionInformation.SetRawXml(providerDoc.OuterXml);

            // The new XML is printed before saving, so it also appears if Save then fails.
            Console.WriteLine(dbProviderSection.SectionInformation.GetRawXml());
            rootWebConfig.Save();
        }

        public static void Setup2()
        {
            System.Configuration.Configuration rootWebConfig = ConfigurationManager.OpenMachineConfiguration();
            // A section that is not declared comes back as null here.
            ConfigurationSection dbansSection = rootWebConfig.Sections["oracle.dataaccess.client"];
            if (dbansSection == null)
            {
                // Declaring the section means editing configSections, which this path does by
                // loading the file itself as XML.
                XmlDocument doc = new XmlDocument();
                // Keeping whitespace preserves the file's existing layout when it is saved.
                doc.PreserveWhitespace = true;
                doc.Load(rootWebConfig.FilePath);
                string xpathString = @"/configuration/configSections";
                XmlNode root = doc.SelectSingleNode(xpathString);
                XmlElement elem = doc.CreateElement("section");
                elem.SetAttribute("name", "oracle.dataaccess.client");
                elem.SetAttribute("type", "System.Data.Common.DbProviderConfigurationHandler, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                // This throws when the file has no configSections element.
                root.PrependChild(elem);

                // very ugly hack to make the doc look more attractive
                if (root.ChildNodes[1].NodeType == XmlNodeType.Whitespace)
                {
                  // After the prepend, index 1 holds the whitespace that used to come first. A
                  // copy placed in front gives the new element that same indentation.
                  root.PrependChild(root.ChildNodes[1].CloneNode(false));
                }

                doc.Save(rootWebConfig.FilePath);
                // The earlier configuration object was read before the file changed, so it is
                // reopened to see the new section.
                rootWebConfig = ConfigurationManager.OpenMachineConfiguration();
                dbansSection = rootWebConfig.Sections["oracle.dataaccess.client"];
                if (dbansSection != null)
                {
                    Console.WriteLine("\nConfiguration Section \"oracle.dataaccess.client\" added!");
                }
                else
                {
                    Console.WriteLine("\nConfiguration Section \"oracle.dataaccess.client\" could not be added!");
                }
            }
            else
            {
                Console.WriteLine("\nConfiguration Section \"oracle.dataaccess.client\" exists!");
            }
        }
    }
}
