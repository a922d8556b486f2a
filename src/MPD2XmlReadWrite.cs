/*
 * Wraps an XML settings file laid out as a root holding section elements, each holding entry
 * elements, both matched by their name attribute, with the value as the entry's text. The
 * constructor loads the file and falls back to an empty document if loading fails or yields no
 * root. Getters look up a section and entry and return the caller's default when the entry is
 * absent, empty or unparsable. Setters and RemoveEntry edit the in-memory document and mark it
 * modified. Dispose calls Save, which writes only when something changed, so a using block
 * persists edits.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MediaPortal.Configuration;
using MediaPortal.Player;

namespace MPDisplay2
{
  public class MPD2XmlReadWrite : IDisposable
  {
    private XmlDocument document = null;
    private bool modified = false;
    private string filename = null;

    public MPD2XmlReadWrite(string xmlFileName)
    {
                        
      filename = xmlFileName;
      document = new XmlDocument();
      // With no resolver, Load does not fetch external DTDs or entities.
      document.XmlResolver = null;
      try
      {
        document.Load(filename);
        if (document.DocumentElement == null)
        {
          //Empty Xmldoc seems to be failing on document.Load
          document = null;
        }
      }
      catch (Exception)
      {
        // Either way, a document with no root is replaced by a fresh empty one below, so the field
        // is never null after construction.
        if (document.DocumentElement == null)
        {
          //Empty Xmldoc seems to be failing on document.Load
          document = null;
        }
      }
      if (document == null)
      {
        document = new XmlDocument();
      }
    }

    public string FileName
    {
      get
      {
        return filename;
      }
    }

    /// <summary>
    /// Returns without writing unless a change is pending and the document has a root; otherwise it
    /// overwrites the whole file and clears the flag.
    /// </summary>
    public void Save()
    {
      if (!modified)
        return;
      if (document == null)
        return;
      if (document.DocumentElement == null)
        return;
      if (document.ChildNodes.Count == 0)
        return;
      if (document.DocumentElement.ChildNodes == null)
        return;

      using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename, false))
      {
        document.Save(writer);
        writer.Flush();
        writer.Close();
      }
      modified = false;
    }

    /// <summary>
    /// A null value removes the entry. Otherwise the root (named MPDisplay2 if missing), the
    /// section and the entry are each created as needed, and the value's ToString becomes the entry
    /// text; SetValue("ProgressBar", "Maximum", 200) yields an entry named Maximum with text 200
    /// inside a section named ProgressBar.
    /// </summary>
    public void SetValue(string section, string entry, object value)
    {
      if (value == null)
      {
        RemoveEntry(section, entry);
      }
      else
      {
        if (document.DocumentElement == null)
        {
          XmlElement elem = document.CreateElement("MPDisplay2");
          document.AppendChild(elem);
        }
        XmlElement root = document.DocumentElement;
        XmlNode sectionNode = root.SelectSingleNode(GetSectionsPath(section));
        if (sectionNode == null)
        {
          XmlElement sectionElem = document.CreateElement("section");
          XmlAttribute attr = document.CreateAttribute("name");
          attr.Value = section;
          sectionElem.Attributes.Append(attr);
          sectionNode = root.AppendChild(sectionElem);
        }
        XmlNode entryNode = sectionNode.SelectSingleNode(GetEntryPath(entry));
        if (entryNode == null)
        {
          XmlElement entryElem = document.CreateElement("entry");
          XmlAttribute attr = document.CreateAttribute("name");
          attr.Value = entry;
          entryElem.Attributes.Append(attr);
          entryNode = sectionNode.AppendChild(entryElem);
        }
        entryNode.InnerText = value.ToString();
        modified = true;
      }
    }

    /// <summary>
    /// Stores lowercase true or false, the text GetValueAsBool compares against.
    /// </summary>
    public void SetValueAsBool(string section, string entry, bool bValue)
    {
      string strValue = "true";
      if (bValue == false)
        strValue = "false";
      SetValue(section, entry, strValue);
    }

    /// <summary>
    /// Returns the entry's inner text, or null when there is no root or no match; when names
    /// repeat, the first match wins.
    /// </summary>
    public object GetValue(string section, string entry)
    {
      if (document == null) return null;
      XmlElement root = document.DocumentElement;
      if (root == null) return null;
      XmlNode node = root.SelectSingleNode(GetSectionsPath(section) + "/" + GetEntryPath(entry));
      if (node == null) return null;
      return node.InnerText;
    }

    public string GetValueAsString(string section, string entry, string strDefault)
    {
      object obj = GetValue(section, entry);
      if (obj == null) return strDefault;
      string strValue = obj.ToString();
      if (strValue == null) return strDefault;
      if (strValue.Length == 0) return strDefault;
      return strValue;
    }

    /// <summary>
    /// Only "true", in any letter case, gives true; any other non-empty text gives false, not the
    /// default.
    /// </summary>
    public bool GetValueAsBool(string section, string entry, bool bDefault)
    {
      string strValue = (string)GetValue(section, entry);
      if (strValue == null) return bDefault;
      if (strValue.Length == 0) return bDefault;
      if (strValue.ToLower() == "true") return true;
      return false;
    }

    /// <summary>
    /// Parsed with the current culture; text that is not a valid int, including an overflowing
    /// number, returns the default.
    /// </summary>
    public int GetValueAsInt(string section, string entry, int iDefault)
    {
      object obj = GetValue(section, entry);
      if (obj == null) return iDefault;
      string strValue = obj.ToString();
      if (strValue == null) return iDefault;
      if (strValue.Length == 0) return iDefault;
      try
      {
        return int.Parse(strValue);
      }
      catch (Exception)
      {
        
      }
      return iDefault;
    }

    /// <summary>
    /// Removes only the first matching entry; the section stays even if it is left empty.
    /// </summary>
    public void RemoveEntry(string section, string entry)
    {
      if (document == null || document.DocumentElement == null) return;
      string path = GetSectionsPath(section) + "/" + GetEntryPath(entry);
      XmlNode node = document.DocumentElement.SelectSingleNode(path);
      if (node == null) return;
      node.ParentNode.RemoveChild(node);
      modified = true;
    }

    private string GetSectionsPath(string section)
    {
      return "section[@name=\"" + section + "\"]";
    }

    private string GetEntryPath(string entry)
    {
      return "entry[@name=\"" + entry + "\"]";
    }

    /// <summary>
    /// These settings drop comments, whitespace and processing instructions, so a reader sees only
    /// elements and text.
    /// </summary>
    public XmlReaderSettings GetReaderSettings()
    {
      XmlReaderSettings Result = new XmlReaderSettings();
      Result.IgnoreComments = true;
      Result.IgnoreWhitespace = true;
      Result.IgnoreProcessingInstructions = true;
      return Result;
    }

    /// <summary>
    /// In the file's layout the root is at depth 0, sections are at depth 1 and entries at depth 2.
    /// </summary>
    private static bool IsAtEntry(XmlReader reader)
    {
      return
        (reader.LocalName == "entry") &&
        (reader.Depth == 2) &&
        (reader.NodeType == XmlNodeType.Element);
    }

    private static bool IsAtSection(XmlReader reader)
    {
      return
        (reader.LocalName == "section") &&
        (reader.Depth == 1) &&
        (reader.NodeType == XmlNodeType.Element);
    }



    #region EntryTest
    /// <summary>
    /// Collects the value of every attribute on each child of the section, in document order; for
    /// entries these are their names. A document without a root also gives an empty list.
    /// </summary>
    public List<string> TestEntry(string section)
    {
      List<string> lists = new List<string>();


      if (document != null && document.DocumentElement != null)
      {
        string path = GetSectionsPath(section);

        XmlNode sectionNode = document.DocumentElement.SelectSingleNode(path);
        // A missing section gives an empty list.
        if (sectionNode == null)
          return lists;

        foreach (XmlNode node in sectionNode)
        {
          foreach (XmlAttribute attr in node.Attributes)
          {
            lists.Add(attr.Value);
          }
        }
        return lists;
      }

      return lists;
    }




    #endregion



    #region IDisposable Members

    /// <summary>
    /// Because Dispose saves, changes made inside a using block reach the file, while a block that
    /// only reads leaves the file untouched.
    /// </summary>
    public void Dispose()
    {
      Save();
    }

    #endregion
  }
}
