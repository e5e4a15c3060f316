/*
 * Holds one labeled value for a device details view: an optional category, a display name, the
 * value text and whether it shows as text or a hyperlink. Each constructor sets a subset; an unset
 * category stays null and an unset display type is Text, the first enum member.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace NetworkInfo
{
  [Serializable]
  public class ItemDetail
  {
    public enum TypeDisplay
    {
      Text,
      HyperLink
    };

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to rebuild items.
    /// </summary>
    public ItemDetail() { }
    public ItemDetail(TypeDisplay displayType, string displayName, string value)
    {
      DisplayType = displayType;
      DisplayName = displayName;
      Value = value;
    }
 
    public ItemDetail(TypeDisplay displayType, string categoryName, string displayName, string value)
    {
      DisplayType = displayType;
      CategoryName = categoryName;
      DisplayName = displayName;
      Value = value;
    }
    public ItemDetail(string categoryName, string displayName, string value)
    {
      CategoryName = categoryName;
      DisplayName = displayName;
      Value = value;
    }
    public ItemDetail(string displayName, string value)
    {
      DisplayName = displayName;
      Value = value;
    }

    public TypeDisplay DisplayType { get; set; }
    public string CategoryName { get; set; }
    public string DisplayName { get; set; }
    public string Value { get; set; }
  }
}
