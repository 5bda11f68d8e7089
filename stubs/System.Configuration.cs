// Stand-in for the members of System.Configuration that Program calls, compiled only off Windows.
// Mono's SectionInformation.GetRawXml() returns null for every section read from a file, and
// SetRawXml followed by Configuration.Save() writes nothing, so these work on the file itself.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace System.Configuration
{
  public static class ConfigurationManager
  {
    // Mono takes the path from MONO_CFG_DIR when that is set.
    public static Configuration OpenMachineConfiguration()
    {
      return new Configuration(RuntimeEnvironment.SystemConfigurationFile);
    }
  }

  public class Configuration
  {
    private XmlDocument xDoc = new XmlDocument();

    internal Configuration(string filePath)
    {
      FilePath = filePath;
      xDoc.PreserveWhitespace = true;
      xDoc.Load(filePath);
      Sections = new ConfigurationSectionCollection(xDoc);
    }

    public string FilePath { get; private set; }

    public ConfigurationSectionCollection Sections { get; private set; }

    // Puts each section whose raw XML was set back in place of its element; the rest stays as it was.
    public void Save()
    {
      foreach (ConfigurationSection section in Sections.Opened)
      {
        SectionInformation info = section.SectionInformation;
        if (info.NewXml == null)
          continue;
        XmlDocument rawDoc = new XmlDocument();
        rawDoc.LoadXml(info.NewXml);
        XmlNode node = xDoc.ImportNode(rawDoc.DocumentElement, true);
        info.Element.ParentNode.ReplaceChild(node, info.Element);
        info.Element = node;
      }
      xDoc.Save(FilePath);
    }
  }

  public class ConfigurationSectionCollection
  {
    private XmlDocument xDoc;
    private Dictionary<string, ConfigurationSection> opened = new Dictionary<string, ConfigurationSection>();

    internal ConfigurationSectionCollection(XmlDocument xDoc)
    {
      this.xDoc = xDoc;
    }

    internal IEnumerable<ConfigurationSection> Opened
    {
      get { return opened.Values; }
    }

    // Null when configSections declares no section of that name.
    public ConfigurationSection this[string name]
    {
      get
      {
        ConfigurationSection section;
        if (opened.TryGetValue(name, out section))
          return section;
        string xpath = String.Format("/configuration/configSections/section[@name=\"{0}\"]", name);
        if (xDoc.SelectSingleNode(xpath) == null)
          return null;
        section = new ConfigurationSection();
        section.SectionInformation.Element = xDoc.SelectSingleNode("/configuration/" + name);
        opened[name] = section;
        return section;
      }
    }
  }

  public class ConfigurationSection
  {
    private SectionInformation sectionInformation = new SectionInformation();

    public SectionInformation SectionInformation
    {
      get { return sectionInformation; }
    }
  }

  public class SectionInformation
  {
    // The section's element in the file, and the XML that Save puts in its place.
    internal XmlNode Element;
    internal string NewXml;

    public string GetRawXml()
    {
      if (NewXml != null)
        return NewXml;
      return Element == null ? null : Element.OuterXml;
    }

    public void SetRawXml(string rawXml)
    {
      NewXml = rawXml;
    }
  }
}
