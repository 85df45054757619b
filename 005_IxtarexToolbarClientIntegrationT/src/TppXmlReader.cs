/*
 * Wraps an XML reply in an XPath navigator and offers lookups that return null, empty arrays or
 * false instead of throwing when nodes are missing. The single-value readers build on
 * TryReadElementText. IsErrorResponse checks for an ErrorMessage element under
 * ClientIntegrationResponse/Response.
 */
using System.Xml;
using System.Xml.XPath;

using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class TppXmlReader
{   
    private readonly XPathNavigator _navigator;
    private readonly XmlNamespaceManager _namespaceManager;

    public TppXmlReader(string xml)
    {
        Guard.Against.NullOrWhiteSpace(xml);
        using var stringReader = new StringReader(xml);
        var document = new XPathDocument(stringReader);
        _navigator = document.CreateNavigator();
        // No prefixes are registered, so XPath expressions must use unprefixed names.
        _namespaceManager = new XmlNamespaceManager(_navigator.NameTable);
    }

    public bool TryReadElementText(string xpath, out string? value)
    {
        value = null;
        try
        {
            // A node's Value is the joined text of all its descendants; an invalid expression
            // falls into the catch and yields false.
            var selectedNode = _navigator.SelectSingleNode(xpath, _namespaceManager);
            value = selectedNode?.Value;
            return value != null;
        }
        catch (Exception)
        {
            return false;
        }                
    }

    public string? ReadElementText(string xpath)
    {        
       if(!TryReadElementText(xpath, out var value)) return null;

       // An empty element comes back as null, the same as a missing one.
       return string.IsNullOrEmpty(value) ? null : value;                     
    }

    public string[] ReadEachElementText(params string[] xpaths)
    {
        var elements = new List<string>(xpaths.Length);
        foreach(var xpath in xpaths)
        {
            var element = ReadElementText(xpath);
            // Missing or blank results are skipped, so the array can be shorter than the inputs
            // and need not match them by position.
            if(string.IsNullOrWhiteSpace(element)) continue;
            elements.Add(element);            
        }

        return elements.ToArray();
    }

    public string[] ReadAllElementTexts(string xpath)
    {
        try
        {
            var nodeIterator = _navigator.Select(xpath, _namespaceManager);
            if(nodeIterator.Count == 0) return Array.Empty<string>();

            return nodeIterator
                .Cast<XPathNavigator>()
                .Select(node => node.Value)
                .ToArray();
        }
        catch (XPathException)
        {
            // An XPath expression that fails to compile gives an empty array rather than an
            // exception.
            return Array.Empty<string>();
        }
    }

    public (bool, string?) IsErrorResponse()
    {
        string? errorMessage = null;
        const string errorNodeXpath = "//ClientIntegrationResponse/Response/ErrorMessage";
        var hasErrorNode = GetCountOfNodes(errorNodeXpath) > 0;

        if(hasErrorNode)
            TryReadElementText(errorNodeXpath, out errorMessage);

        return (hasErrorNode, errorMessage);
    }
   
    private int GetCountOfNodes(string xpath)
    {
        return _navigator.Select(xpath, _namespaceManager).Count;
    }
}
