/*
 * Converts values to and from XML attribute text and child elements, with XmlNode helpers for
 * writing and strict reading and XContainer/XElement extension methods for lenient reading. Every
 * typed XmlNode reader goes through GetAttribute, which throws when the attribute is absent, and
 * numbers are written and parsed with invariant culture so text written on one machine reads back
 * on another. Vectors and 3x3 matrices become one element whose attributes hold the components,
 * while byte arrays and bitmaps become base64 text inside a CDATA section. The XElement extensions
 * mostly fall back to a default (null, 0, true or white) for a missing attribute instead of
 * throwing.
 */
using System;
using System.Text;
using System.Xml;
using System.Drawing;
using Welnevan.Math.LinearAlgebra;
using System.IO;
using System.Drawing.Imaging;
using System.Globalization;

namespace Welnevan.AppFwExt
{
  public static class XmlHelper
  {
    //------------------------------------------------------
    //Add Attributes
    //------------------------------------------------------
    //Adding strings, ints, floats, doubles, bools
    public static void AddAttribute(System.Xml.XmlNode node, string name, string value)
    {
      // Requires node to belong to a document: an XmlDocument has a null OwnerDocument, and a
      // non-element node has a null Attributes collection, so either throws.
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      attrib.Value = value;
      // Appending an attribute whose name is already present replaces the old one, so calling
      // AddAttribute twice with the same name keeps only the last value.
      node.Attributes.Append(attrib);
    }

    public static void AddAttribute(System.Xml.XmlNode node, string name, int value)
    {
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      // Invariant culture keeps the text independent of the machine's locale, matching
      // GetIntAttribute, which parses with the same culture.
      attrib.Value = value.ToString(CultureInfo.InvariantCulture);
      node.Attributes.Append(attrib);
    }

    public static void AddAttribute(System.Xml.XmlNode node, string name, float value)
    {
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      // With invariant culture 1.5f is written as "1.5" even where the local decimal separator is
      // a comma, matching GetFloatAttribute.
      attrib.Value = value.ToString(CultureInfo.InvariantCulture);
      node.Attributes.Append(attrib);
    }

    public static void AddAttribute(System.Xml.XmlNode node, string name, double value)
    {
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      attrib.Value = value.ToString(CultureInfo.InvariantCulture);
      node.Attributes.Append(attrib);
    }

    public static void AddAttribute(System.Xml.XmlNode node, string name, bool value)
    {
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      // Writes "True" or "False"; GetBoolAttribute accepts either in any letter case.
      attrib.Value = value == true ? Boolean.TrueString : Boolean.FalseString;
      node.Attributes.Append(attrib);
    }

    //For the GID
    public static void AddAttribute(System.Xml.XmlNode node, string name, Guid value)
    {
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      // Default Guid formatting gives 32 hex digits in hyphenated groups, which the Guid string
      // constructor in GetGuidAttribute parses back.
      attrib.Value = value.ToString();
      node.Attributes.Append(attrib);
    }

    public static void AddAttribute(System.Xml.XmlNode node, string name, Color value)
    {
      XmlAttribute attrib = node.OwnerDocument.CreateAttribute(name);
      // Writes "0x" then red, green and blue as two lowercase hex digits each, dropping alpha;
      // R=255, G=128, B=0 gives "0xff8000".
      StringBuilder sb = new StringBuilder("0x");
      sb.Append(value.R.ToString("x2"));
      sb.Append(value.G.ToString("x2"));
      sb.Append(value.B.ToString("x2"));
      attrib.Value = sb.ToString();
      node.Attributes.Append(attrib);
    }

    //-----------------------
    //Retrieving attributes
    //-----------------------
    public static bool HasAttribute(System.Xml.XmlNode node, string name)
    {
      // Non-element nodes have a null Attributes collection, so this returns false for them
      // instead of throwing.
      return (node.Attributes != null && node.Attributes[name] != null);
    }

    //This will throw if not present
    public static string GetAttribute(System.Xml.XmlNode node, string name)
    {
      // A present but empty attribute returns an empty string; only a missing one throws, and it
      // throws a plain Exception naming the attribute.
      if (HasAttribute(node, name))
      {
        return node.Attributes[name].Value;
      }
      throw (new Exception(string.Format("Attribute \"{0}\" not found", name)));
    }

    public static int GetIntAttribute(System.Xml.XmlNode node, string name)
    {
      // Int32.Parse raises FormatException for non-numeric text and OverflowException outside the
      // Int32 range.
      return Int32.Parse(GetAttribute(node, name), CultureInfo.InvariantCulture);
    }

    public static int GetHexAttribute(System.Xml.XmlNode node, string name)
    {
      // HexNumber accepts bare hex digits only, so a "0x" prefix like the one AddAttribute(Color)
      // writes fails; "ff" yields 255, and "ffffffff" yields -1 because the digits fill all 32
      // bits.
      return Int32.Parse(GetAttribute(node, name), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }

    public static float GetFloatAttribute(System.Xml.XmlNode node, string name)
    {
      return float.Parse(GetAttribute(node, name), CultureInfo.InvariantCulture);
    }

    public static double GetDoubleAttribute(System.Xml.XmlNode node, string name)
    {
      return double.Parse(GetAttribute(node, name), CultureInfo.InvariantCulture);
    }

    public static bool GetBoolAttribute(System.Xml.XmlNode node, string name)
    {
      string val = GetAttribute(node, name);
      // Compared case-insensitively, so "true" and "TRUE" both read as true; any other text, such
      // as "1", throws ArgumentException.
      if (val.Equals(Boolean.TrueString, StringComparison.InvariantCultureIgnoreCase))
        return true;
      else if (val.Equals(Boolean.FalseString, StringComparison.InvariantCultureIgnoreCase))
        return false;
      else
        throw (new System.ArgumentException(string.Format("Attribute \"{0}\" is not a Boolean.", name)));
    }

    public static Guid GetGuidAttribute(System.Xml.XmlNode node, string name)
    {
      // Throws FormatException when the text is not in a recognized Guid format.
      return new Guid(GetAttribute(node,name));
    }

    public static Color GetHexColorAttribute(XmlNode node, string name)
    {
      try
      {
        // Positions 2, 4 and 6 skip the two-character prefix AddAttribute(Color) writes, without
        // checking it; "0xff8000" gives red 255, green 128, blue 0, and FromArgb sets alpha to
        // 255.
        string value = GetAttribute(node, name);
        int red = Convert.ToInt32(value.Substring(2, 2), 16);
        int green = Convert.ToInt32(value.Substring(4, 2), 16);
        int blue = Convert.ToInt32(value.Substring(6, 2), 16);
        return Color.FromArgb(red, green, blue);
      }
      catch
      {
        // Every failure inside the try, including a missing attribute or a value shorter than
        // eight characters, becomes this ArgumentException, and the original exception is not
        // kept.
        throw (new System.ArgumentException(string.Format("Attribute {0} has an invalid format.", name)));
      }
    }
    //-------------------------------
    //Complex XmlNodes from xml
    //-------------------------------
    public static void AddNode(XmlNode parentNode, string name, Vect2 vect)
    {
      // The new element is appended as the last child of parentNode, each component written
      // through the AddAttribute overload matching its type; ExtractVect2 and ExtractVect3 read
      // the same attribute names back.
      XmlNode node = parentNode.OwnerDocument.CreateElement(name);
      AddAttribute(node, "x", vect.x);
      AddAttribute(node, "y", vect.y);

      parentNode.AppendChild(node);
    }

    public static void AddNode(XmlNode parentNode, string name, Vect3 vect)
    {
      XmlNode node = parentNode.OwnerDocument.CreateElement(name);
      AddAttribute(node, "x", vect.x);
      AddAttribute(node, "y", vect.y);
      AddAttribute(node, "z", vect.z);

      parentNode.AppendChild(node);
    }

    public static void AddNode(XmlNode parentNode, string name, Matrix3x3 m)
    {
      XmlNode node = parentNode.OwnerDocument.CreateElement(name);

      // Attribute names count rows and columns from zero while the Matrix3x3 fields count from
      // one, so m11 is stored as "m00" and m33 as "m22"; ExtractMatrix3x3 applies the same mapping
      // in reverse.
      AddAttribute(node, "m00", m.m11);
      AddAttribute(node, "m01", m.m12);
      AddAttribute(node, "m02", m.m13);

      AddAttribute(node, "m10", m.m21);
      AddAttribute(node, "m11", m.m22);
      AddAttribute(node, "m12", m.m23);

      AddAttribute(node, "m20", m.m31);
      AddAttribute(node, "m21", m.m32);
      AddAttribute(node, "m22", m.m33);

      parentNode.AppendChild(node);
    }

    public static Vect2 ExtractVect2(XmlNode node)
    {
      double x = XmlHelper.GetDoubleAttribute(node, "x");
      double y = XmlHelper.GetDoubleAttribute(node, "y");
      return new Vect2(x, y);
    }

    public static Vect3 ExtractVect3(XmlNode node)
    {
      double x = XmlHelper.GetDoubleAttribute(node, "x");
      double y = XmlHelper.GetDoubleAttribute(node, "y");
      double z = XmlHelper.GetDoubleAttribute(node, "z");
      return new Vect3(x, y, z);
    }

    public static Matrix3x3 ExtractMatrix3x3(XmlNode node)
    {
      // A missing attribute throws from GetAttribute partway through, so no partly read matrix is
      // ever returned.
      Matrix3x3 ret = Matrix3x3.Identity;
      ret.m11 = GetDoubleAttribute(node, "m00");
      ret.m12 = GetDoubleAttribute(node, "m01");
      ret.m13 = GetDoubleAttribute(node, "m02");

      ret.m21 = GetDoubleAttribute(node, "m10");
      ret.m22 = GetDoubleAttribute(node, "m11");
      ret.m23 = GetDoubleAttribute(node, "m12");

      ret.m31 = GetDoubleAttribute(node, "m20");
      ret.m32 = GetDoubleAttribute(node, "m21");
      ret.m33 = GetDoubleAttribute(node, "m22");

      return ret;
    }

    public static Bitmap GetBitmapFromCData(XmlNode pHoldingNode)
    {
      byte[] buf = GetBytesFromCData(pHoldingNode);
      // The MemoryStream is left open because a Bitmap created from a stream needs that stream for
      // as long as the Bitmap is used.
      return new Bitmap(new MemoryStream(buf));
    }

    public static XmlNode SaveBitmapToCData(XmlDocument pDocument, Bitmap pBitmap, string pNodeName)
    {
      string base64;
      using (MemoryStream strm = new MemoryStream())
      {
        // Always encoded as PNG whatever format the bitmap came from, so GetBitmapFromCData gets
        // PNG bytes back.
        pBitmap.Save(strm, ImageFormat.Png);
        byte[] bytes = strm.ToArray();
        base64 = Convert.ToBase64String(bytes);
      }
      // The returned element is not attached to the document; the caller must append it.
      return StringToCData(pDocument, pNodeName, base64);
    }

    public static XmlNode SaveToCData(XmlDocument pDocument, byte[] pBytes, string pNodeName)
    {
      // Base64 text holds only letters, digits, '+', '/' and '=', so it can never contain the
      // "]]>" sequence that would end a CDATA section early.
      string base64 = Convert.ToBase64String(pBytes);
      return StringToCData(pDocument, pNodeName, base64);

    }

    public static byte[] GetBytesFromCData(XmlNode pHoldingNode)
    {
      // The CDATA section must be the first child: with no children or with another first child,
      // such as whitespace text, the cast yields null and reading Value throws
      // NullReferenceException.
      XmlCDataSection child = pHoldingNode.ChildNodes[0] as XmlCDataSection;
      return Convert.FromBase64String(child.Value);
    }

    private static XmlNode StringToCData(XmlDocument pDocument, string pNodeName, string pString)
    {
      XmlCDataSection cdata = pDocument.CreateCDataSection(pString);
      XmlNode node = pDocument.CreateElement(pNodeName);
      node.AppendChild(cdata);
      return node;
    }

    public static bool HasDescendants(this System.Xml.Linq.XContainer container, System.Xml.Linq.XName name)
    {
      // Counts matching elements anywhere in the subtree, not only direct children; an XName
      // matches only elements in its own namespace.
      return System.Linq.Enumerable.Count(container.Descendants(name)) != 0;
    }
    public static string FirstDescendantValue(this System.Xml.Linq.XContainer container, System.Xml.Linq.XName name)
    {
      if (!container.HasDescendants(name))
      {
        return null;
      }
      // Descendants come in document order, so this is the first match in a depth-first walk;
      // Value joins all text inside that element.
      return System.Linq.Enumerable.First(container.Descendants(name)).Value;
    }

    public static bool HasAttribute(this System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
    {
      // Shares its name with the XmlNode overload above; C# picks between them by the static type
      // of the first argument.
      return element.Attribute(name) != null;
    }

    public static string GetAttribute(this System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
    {
      // Unlike the XmlNode version, a missing attribute gives null here instead of an exception.
      if (!element.HasAttribute(name))
        return null;
      return element.Attribute(name).Value;
    }

    public static int GetIntAttribute(this System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
    {
      // A missing attribute reads as 0; present text is parsed with the current culture, and
      // non-numeric text throws FormatException.
      if (!element.HasAttribute(name))
        return 0;
      return Convert.ToInt32(element.Attribute(name).Value);
    }

    public static bool GetBoolAttribute(this System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
    {
      // A missing attribute counts as true; Convert.ToBoolean accepts "true" or "false" in any
      // case and throws FormatException for other text such as "1".
      if (!element.HasAttribute(name))
        return true;
      return Convert.ToBoolean(element.Attribute(name).Value);
    }

    public static float GetFloatAttribute(this System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
    {
      // The explicit conversion throws ArgumentNullException when the attribute is missing, and it
      // parses XML number format, which does not depend on culture.
      return (float)element.Attribute(name);
    }

    public static Color GetColorAttribute(this System.Xml.Linq.XElement element, System.Xml.Linq.XName name)
    {
      try
      {
        // A missing attribute and any value ColorTranslator.FromHtml rejects both yield white, so
        // a bad color never throws here.
        if (element.HasAttribute(name))
        {
          return System.Drawing.ColorTranslator.FromHtml(element.Attribute(name).Value);
        }
        else
        {
          return Color.White;
        }
      }
      catch
      {
        return Color.White;
      }
    }
  }
}
