/*
 * A member-less COM interface, matched to other declarations of it by its GUID.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeIdentifier]
    [ComImport]
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    public interface IHTMLDocument
    {
    }
}
