/*
 * Registers the Oracle.DataAccess.Client provider in the machine-wide .NET configuration. Main
 * reads an optional version from the command line, then Setup1 replaces that provider's factory
 * entry in the system.data section and saves. Setup2 then adds an oracle.dataaccess.client section
 * declaration by editing the configuration file's XML directly, unless the section already exists.
 * Any exception stops the run and only its message is printed.
 */
using System;
using System.Xml;
using System.Configuration;

namespace odp.net.config
{
  class Program
  {
    /// <summary>
    /// Default version, used when no argument is given. Setup1 splices it into the
    /// assembly-qualified type name.
    /// </summary>
    private static string odpVersion = "2.102.4.0";


    static void Main(string[] args)
    {
      try
      {
        if (args.Length > 0)
          odpVersion = args[0];
        Setup1();
        Setup2();
      }
      catch (Exception e)
      {
        // An exception in Setup1 means Setup2 never runs.
        Console.WriteLine("Error: {0}", e.Message);
      }
    }

    public static void Setup1()
    {
      Configuration cfg = ConfigurationManager.OpenMachineConfiguration();
      ConfigurationSection mySection = cfg.Sections["system.data"];

      // Create an XML document from the XML in the configuration file.
      XmlDocument xDoc = new XmlDocument();
      xDoc.LoadXml(mySection.SectionInformation.GetRawXml());

      // Takes the first child of the section's root element as the container of provider entries.
      XmlNode factoriesNode = xDoc.ChildNodes[0].ChildNodes[0];
      string xquery = String.Format("add[@invariant=\"{0}\"]", "Oracle.DataAccess.Client");
      XmlElement providerElement = factoriesNode.SelectSingleNode(xquery) as XmlElement;
      // Removing the first matching entry before appending makes a rerun with another version
      // replace it rather than add a second one.
      if (providerElement != null)
        factoriesNode.RemoveChild(providerElement);

      string assemblyInfo = "Oracle.DataAccess.Client.OracleClientFactory, Oracle.DataAccess, Version="
        + odpVersion + ", Culture=neutral, PublicKeyToken=89b483f429c47342";

      providerElement = xDoc.CreateElement("add");
      providerElement.SetAttribute("name", "Oracle Data Provider for .NET");
      providerElement.SetAttribute("invariant", "Oracle.DataAccess.Client");
      providerElement.SetAttribute("description", "Oracle Data Provider for .NET");
      providerElement.SetAttribute("type", assemblyInfo);
      factoriesNode.AppendChild(providerElement);

      Console.WriteLine("Added Oracle.DataAccess.Dll Provider Factory entry in MACHINE.CONFIG...");
      Console.WriteLine();
      Console.WriteLine(providerElement.OuterXml);
      Console.WriteLine();

      // Send the modified XML string back to the ConfigurationSection.
      mySection.SectionInformation.SetRawXml(xDoc.OuterXml);

      // Save the configuration.
      cfg.Save();

    }

    public static void Setup2()
    {
      Configuration cfg = ConfigurationManager.OpenMachineConfiguration();
      ConfigurationSection mySection = cfg.Sections["oracle.dataaccess.client"];
      // If the section is already declared, stop so configSections does not get a duplicate
      // declaration.
      if (mySection != null)
      {
        Console.WriteLine("\nConfiguration Section \"oracle.dataaccess.client\" exists!");
        return;
      }

      XmlDocument xDoc = new XmlDocument();
      // Keeps the file's existing whitespace and indentation when it is saved back.
      xDoc.PreserveWhitespace = true;
      xDoc.Load(cfg.FilePath);

      string xpath = "/configuration/configSections";
      XmlNode node = xDoc.SelectSingleNode(xpath);

      XmlElement sectionElement = xDoc.CreateElement("section");
      sectionElement.SetAttribute("name", "oracle.dataaccess.client");
      sectionElement.SetAttribute("type", "System.Data.Common.DbProviderConfigurationHandler, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
      node.PrependChild(sectionElement);

      // After the prepend, index 1 holds the former first child. If that node was indentation
      // whitespace, a copy goes in front of the new element so it lines up with its siblings.
      if (node.ChildNodes[1].NodeType == XmlNodeType.Whitespace)
        node.PrependChild(node.ChildNodes[1].CloneNode(false));
      xDoc.Save(cfg.FilePath);

      // Reopens the configuration so the check reads the file as just saved, not the copy loaded
      // before the edit.
      cfg = ConfigurationManager.OpenMachineConfiguration();
      mySection = cfg.Sections["oracle.dataaccess.client"];
      if (mySection != null)
      {
        Console.WriteLine("\nConfiguration Section \"oracle.dataaccess.client\" added!");
        return;
      }
      Console.WriteLine("\nConfiguration Section \"oracle.dataaccess.client\" could not be added!");
    }
  }
}
