using EVREREN.SecurID.IxbeTra.sdtid;
using EVREREN.SecurID.IxbeTra.xml.exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EVREREN.SecurID.IxbeTra.xml;

/// <summary>
/// Wraps one parsed XDocument. Init must be called before any getter, because the getters
/// dereference _doc without checking it.
/// </summary>
internal class SecurIDXmlParser
{
    private const string ENCODING_UTF8 = "UTF-8";
    private const string ENCODING_ISO_8895_1 = "iso-8859-1";
    private const int MAX_MACNODE_DEPTH = 3;

    private Encoding _encoding;
    private string _encodingName;

    /// <summary>
    /// Looking up this encoding by name throws if it is not available on the platform, so
    /// constructing a parser can fail.
    /// </summary>
    private readonly Encoding _encoding_iso_8859_1 = Encoding.GetEncoding(ENCODING_ISO_8895_1);
    private readonly Encoding _encoding_utf_8 = Encoding.UTF8;

    private XDocument? _doc;

    /// <summary>
    /// Default constructor of the SecurIDXmlParser class
    /// </summary>
    public SecurIDXmlParser()
    {
        _encodingName = ENCODING_UTF8;
        _encoding = _encoding_utf_8;
    }

    /// <summary>
    /// An unknown encoding name throws XmlParseException from the constructor.
    /// </summary>
    public SecurIDXmlParser(string encodingName)
    {
        _encodingName = encodingName;
        SetEncodingByString(encodingName);
    }

    /// <summary>
    /// Set the encoding type for parsing the XML node 
    /// </summary>
    /// <param name="encodingName">Specify the encoding type iso-8895-1 or UTF-8</param>
    /// <exception cref="XmlParseException"></exception>
    private void SetEncodingByString(string encodingName)
    {
        if (encodingName != null)
        {
            // The name is matched in lower case, so "UTF-8" only matches after its own constant is
            // compared. That comparison fails, and the name then goes through
            // Encoding.GetEncoding, which accepts it either way.
            encodingName = encodingName.Trim().ToLower();
            if (encodingName.Equals(ENCODING_UTF8))
            {
                _encoding = _encoding_utf_8;
            }
            else if (encodingName.Equals(ENCODING_ISO_8895_1))
            {
                _encoding = _encoding_iso_8859_1;
            }
            else
            {
                try
                {
                    _encoding = Encoding.GetEncoding(encodingName);
                }
                catch (ArgumentException)
                {
                    throw new XmlParseException();
                }
            }
        }
        else
        {
            throw new XmlParseException();
        }
    }

    /// <summary>
    /// Initialize the parser  with an xml node and preserve white space option to false.
    /// </summary>
    /// <param name="data">Xml data in bytes array</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    internal void Init(byte[] data)
    {
        Init(data, false);
    }

    /// <summary>
    /// Initialize the parser  with an xml node and preserve white space option.
    /// </summary>
    /// <param name="data">Xml data in bytes array</param>
    /// <param name="bPreserveWhitespace">Preserve white space before and after nodes- default false</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="XmlParseException"></exception>
    public void Init(byte[] data, bool bPreserveWhitespace)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (data.Length == 0)
        {
            throw new ArgumentException("Length cannot be zero", nameof(data));
        }

        // The bytes are decoded with the configured encoding and not with any encoding named in
        // the XML declaration, so the two must agree.
        string strData = _encoding.GetString(data, 0, data.Length);
        Init(strData, bPreserveWhitespace);
    }

    /// <summary>
    /// Initialize the parser with xml node and preserve white space option to false.
    /// </summary>
    /// <param name="strData">XML data</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="XmlParseException"></exception>
    public void Init(string strData)
    {
        Init(strData, false);
    }

    /// <summary>
    /// Initialize the parser with xml node  preserve white space option.
    /// </summary>
    /// <param name="strData">XML data</param>
    /// <param name="bPreserveWhitespace">Preserve white space before and after nodes- default false</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="XmlParseException"></exception>
    public void Init(string strData, bool bPreserveWhitespace)
    {
        if (strData == null)
        {
            throw new ArgumentNullException(nameof(strData));
        }

        if (strData.Length == 0)
        {
            throw new ArgumentException("Length cannot be zero", nameof(strData));
        }

        // When whitespace is preserved, the text nodes keep their spacing. This matters when
        // values are compared or hashed byte for byte.
        if (bPreserveWhitespace)
            _doc = XDocument.Parse(strData, LoadOptions.PreserveWhitespace);
        else
            _doc = XDocument.Parse(strData);
    }

    /// <summary>
    /// Get the encoding type of the Xml
    /// </summary>
    /// <returns>string value of the encoding type</returns>
    public string GetEncoding()
    {
        return _encodingName;
    }

    /// <summary>
    /// Get first XML tag of a XML node
    /// </summary>
    /// <param name="tag">XML tag</param>
    /// <returns>returns text value of the first XML element</returns>
    public string? GetFirstField(string tag)
    {
        // Returns null when the tag is absent, unlike the getters below, which throw.
        string? returnValue = null;

        var elementList = _doc.Root.Descendants(tag).Select(el => el);
        if (elementList.Any())
        {
            returnValue = elementList.First().Value;
        }

        return returnValue;
    }

    /// <summary>
    /// Get the first attribute value of a xml tag
    /// </summary>
    /// <param name="tag">XML tag</param>
    /// <returns>xml attribute  value</returns>
    public string? GetFirstAttributeValue(string tag)
    {
        // Throws InvalidOperationException when the tag is absent, and NullReferenceException when
        // the element has no attributes.
        return _doc.Root.Descendants(tag).Select(el => el).First().FirstAttribute.Value;
    }

    /// <summary>
    /// Get the XML tag data at a specific count value and tag Name
    /// </summary>
    /// <param name="tag">XML tag</param>
    /// <param name="count">count value</param>
    /// <returns>inner text value if count value is valid</returns>
    /// <exception cref="XmlParseException"></exception>
    public string? GetTagDataValue(string tag, int count)
    {
        XElement[] elementList = _doc.Root.Descendants(tag).Select((el) => el).ToArray();

        // A negative count passes this check and then throws IndexOutOfRangeException.
        if (count > elementList.Length - 1) throw new XmlParseException();
        return elementList[count].Value;
    }

    /// <summary>
    /// Get the inner XML of the first matching tag
    /// </summary>
    /// <param name="tag">xml tag</param>
    /// <returns>inner xml of the first element matching the tag, or null when there is none</returns>
    public string? GetTagContents(string tag)
    {
        // The whole element is read with a reader so that inner markup is returned, not just its
        // text.
        var tempNode = _doc.Root.Descendants(tag).Select((el) => el).FirstOrDefault();
        if (tempNode == null) return null;
        var reader = tempNode.CreateReader();
        reader.MoveToContent();
        return reader.ReadInnerXml();
    }

    /// <summary>
    /// Get the tag attribute
    /// </summary>
    /// <param name="inTag">tag name</param>
    /// <param name="inAttribute">attribute name</param>
    /// <returns>value of the atrribute tag</returns>
    public string? GetAttributeForTag(string inTag, string inAttribute)
    {
        // A missing attribute gives a NullReferenceException rather than null.
        return _doc.Root.Descendants(inTag).Select((el) => el).First().Attribute(inAttribute).Value;
    }

    /// <summary>
    /// Compute the Mac fields
    /// </summary>
    /// <param name="toptag">XML top tag value</param>
    /// <param name="headerElementTags">header tag element</param>
    /// <param name="bAddMacFields">flag to indicate whether macfields are to be added</param>
    /// <returns>An array list of nodes</returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public List<SdtidMacNode> GetSdtidMacNodes(string toptag, string[] headerElementTags, bool bAddMacFields)
    {
        if (toptag == null)
        {
            throw new ArgumentNullException(nameof(toptag));
        }

        if (headerElementTags == null)
        {
            throw new ArgumentNullException(nameof(headerElementTags));
        }

        // Null entries in the tag list are skipped, not rejected.
        int tagLength = headerElementTags.Length;
        List<SdtidMacNode> macNodes = new List<SdtidMacNode>();

        for (int i = 0; i < tagLength; i++)
        {
            string? tag = headerElementTags[i];
            if (tag != null)
            {
                XElement[] elementList = _doc.Root.Descendants(tag).Select((el) => el).ToArray();

                int sz = elementList.Length;
                if (sz > 0)
                {
                    // Without MAC fields only the first match of each tag is used; with them every
                    // match is added, in document order.
                    if (!bAddMacFields)
                    {
                        var element = elementList[0];
                        ParseNodeAndAddMacNodes(toptag, element, bAddMacFields, macNodes, 0);
                    }
                    else
                    {
                        for (int e = 0; e < sz; e++)
                        {
                            var element = elementList[e];
                            ParseNodeAndAddMacNodes(toptag, element, bAddMacFields, macNodes, 0);
                        }
                    }
                }
            }
        }

        return macNodes;
    }

    /// <summary>
    /// Read node and all its subnode of a SDTID token adding to a List.  Subnodes names will be combined with node names
    /// </summary>
    /// <param name="prefix">parent node of mac node</param>
    /// <param name="element">the leaf Xml Element</param>
    /// <param name="bAddMacFields">whether mac nodes are to be added</param>
    /// <param name="macNodes">the list receiving the mac nodes</param>
    /// <param name="depth">number of time recursion is carried out</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    private void ParseNodeAndAddMacNodes(string prefix, XElement element, bool bAddMacFields, List<SdtidMacNode> macNodes, int depth)
    {
        if (prefix == null)
        {
            throw new ArgumentNullException(nameof(prefix));
        }

        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // The top call starts at depth 0, so nesting below the header element is limited to four
        // levels; deeper XML throws ArgumentException.
        if (depth > MAX_MACNODE_DEPTH)
        {
            throw new ArgumentException($"Value cannot be greater than {MAX_MACNODE_DEPTH}", "depth");
        }

        // Elements whose names end in "MAC" are left out of the list unless MAC fields are wanted,
        // so a MAC is never included in its own input.
        if ((element.Name.ToString().EndsWith("MAC")) && (!bAddMacFields))
        {
            return;
        }

        var subNodes = element.Elements();
        if (!subNodes.Any())
        {//we are at the end, just add this string
            // Only leaf elements are added, so the list holds the fields in document order, each
            // with its dotted parent path as Prefix.
            macNodes.Add(new SdtidMacNode
            {
                Prefix = prefix,
                NodeName = element.Name.ToString(),
                Utf8NodeValue = element.Value.ToString()
            });
        }
        else
        {
            // Example: prefix "TKNBatch" and element "TKNHeader" give "TKNBatch.TKNHeader" for its
            // children.
            if (prefix.Length > 0)
                prefix = prefix + "." + element.Name.ToString();
            else
                prefix = element.Name.ToString();

            foreach (var e in subNodes)
            {
                ParseNodeAndAddMacNodes(prefix, e, bAddMacFields, macNodes, depth + 1);
            }
        }
    }
}
