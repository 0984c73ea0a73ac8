using EVREREN.SecurID.IxbeTra.exception;

namespace EVREREN.SecurID.IxbeTra.xml.exception;

/// <summary>
/// Provides exception for XML parsing. This custom exception is thrown by the library when there is an error 
/// while parsing the provided Xml.
/// </summary>
internal class XmlParseException : SecurIDLibException
{
    /// <summary>
    /// The same fixed message is used for every parsing failure, so the cause has to be found
    /// elsewhere.
    /// </summary>
    public XmlParseException() : base("THere was an XML parsing error")
    { }
}
