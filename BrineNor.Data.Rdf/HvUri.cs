/*
 * Builds node URIs in the hv: scheme from a GUID written as 32 uppercase hex digits, parsing a
 * string first or generating a new GUID.
 */
using System;

namespace BrineNor.Data.Rdf;

public static class HvUri
{
    public static readonly Uri BaseUri = new("http://www.brinenor.com/2.0/rdf/nodes/");

    public static Uri CreateUri(Guid value)
    {
        return new Uri("hv:" + value.ToString("N").ToUpperInvariant());
    }

    public static Uri CreateUri(string value)
    {
        return CreateUri(new Guid(value));
    }

    public static Uri CreateUri()
    {
        return CreateUri(Guid.NewGuid());
    }
}
