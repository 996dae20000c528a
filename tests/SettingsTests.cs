/*
 * Exercises XmlSettingsBase with xUnit facts, all of which go through its static Load for a small
 * settings subclass. Some tests set properties, call Save, then load the same path again to see
 * what was stored. Others check the fallback to defaults, an XSLT applied to the input before it
 * is read, and a dynamic assembly being rejected.
 */
using System.Reflection;
using System.Reflection.Emit;
using RenteTo.Athenaeum.Configuration;
using Xunit;

namespace BrineNor.Tests;

public class TestSettings : XmlSettingsBase
{
    public string Name { get; set; } = "default";

    public int Count { get; set; }
}

public class SettingsTests
{
    /// <summary>
    /// A new GUID folder per call keeps tests from sharing a file, and since the folder is not
    /// created here, the first Load sees a missing file.
    /// </summary>
    private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.xml");

    [Fact]
    public void SaveThenLoadRoundTrips()
    {
        var fileName = TempFile();
        var settings = XmlSettingsBase.Load<TestSettings>(fileName);
        settings.Name = "saved";
        settings.Count = 3;
        settings.Save();

        var loaded = XmlSettingsBase.Load<TestSettings>(fileName);

        Assert.Equal("saved", loaded.Name);
        Assert.Equal(3, loaded.Count);
    }

    [Fact]
    public void BareFileNameIsSavedInTheCurrentFolder()
    {
        // With no directory part the path is relative to the current directory, so the finally
        // block must delete the file there.
        var fileName = Guid.NewGuid().ToString("N") + ".xml";
        try
        {
            var settings = XmlSettingsBase.Load<TestSettings>(fileName);
            settings.Name = "bare";
            settings.Save();

            Assert.Equal("bare", XmlSettingsBase.Load<TestSettings>(fileName).Name);
        }
        finally
        {
            File.Delete(fileName);
        }
    }

    [Fact]
    public void MissingOrMalformedFileGivesDefaults()
    {
        var fileName = TempFile();
        Assert.Equal("default", XmlSettingsBase.Load<TestSettings>(fileName).Name);

        Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
        // The unclosed element leaves the file present but not well-formed XML.
        File.WriteAllText(fileName, "<TestSettings><Name>broken");
        Assert.Equal("default", XmlSettingsBase.Load<TestSettings>(fileName).Name);
    }

    [Fact]
    public void TransformIsAppliedOnLoad()
    {
        // The identity template copies every node, while the Title template rewrites that element
        // as Name, so the value "renamed" ends up in Name.
        const string xslt = """
            <xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
              <xsl:template match="@*|node()"><xsl:copy><xsl:apply-templates select="@*|node()"/></xsl:copy></xsl:template>
              <xsl:template match="Title"><Name><xsl:value-of select="."/></Name></xsl:template>
            </xsl:stylesheet>
            """;
        var input = new StringReader("<TestSettings><Title>renamed</Title><Count>2</Count></TestSettings>");

        var settings = XmlSettingsBase.Load<TestSettings>(input, new StringReader(xslt));

        Assert.Equal("renamed", settings.Name);
        Assert.Equal(2, settings.Count);
    }

    [Fact]
    public void AssemblyWithoutCompanyIsRejected()
    {
        // A freshly built dynamic assembly carries no attributes, so it has no company attribute.
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("NoCompany"), AssemblyBuilderAccess.Run);

        var exception = Assert.Throws<ArgumentException>(() => XmlSettingsBase.Load<TestSettings>(assembly, null));

        Assert.StartsWith("This assembly does not have the assembly company.", exception.Message);
        Assert.Equal("assembly", exception.ParamName);
    }
}
