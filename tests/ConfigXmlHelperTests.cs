/*
 * Exercises the ConfigXmlHelper attribute readers through a subclass that writes an XML string to
 * a temporary file and loads its root element into the inherited fs, xrd and m_xelem fields. The
 * subclass exposes those fields and lastError so the tests can check returned values, the fallback
 * to the default on absent or unparsable attributes, and the stream state after Dispose.
 */
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

unsafe class ElementReader : ConfigXmlHelper
{
    public ElementReader(string xml) : base(null)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, xml);
        // DeleteOnClose removes the temporary file as soon as this stream is closed, so disposing
        // the reader also cleans up the file.
        fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
        xrd = XmlReader.Create(fs);
        XmlDocument doc = new XmlDocument();
        doc.Load(xrd);
        m_xelem = doc.DocumentElement;
    }

    public string LastError { get { return lastError; } }
    public FileStream Stream { get { return fs; } }
    public XmlReader Reader { get { return xrd; } }

    public uint Uint(string name, uint default_val)
    {
        // The readers take a null-terminated sbyte* name, so a zero byte is appended and the array
        // stays pinned for the call.
        fixed (byte* p = Encoding.ASCII.GetBytes(name + "\0"))
            return getUintAttr(m_xelem, (sbyte*)p, default_val);
    }

    public int Signed(string name, int default_val)
    {
        fixed (byte* p = Encoding.ASCII.GetBytes(name + "\0"))
            return getSignedIntAtr(m_xelem, (sbyte*)p, default_val);
    }
}

public class ConfigXmlHelperTests
{
    [Fact]
    public void UnsignedReadReturnsValueOrDefault()
    {
        using (ElementReader r = new ElementReader("<c a=\"42\" neg=\"-1\" big=\"4294967296\"/>"))
        {
            Assert.Equal(42u, r.Uint("a", 7));
            Assert.Equal(7u, r.Uint("absent", 7));
            Assert.Null(r.LastError);
            Assert.Equal(7u, r.Uint("neg", 7));
            Assert.Equal("Invalid value of attribute neg: \"-1\"", r.LastError);
            // 4294967296 is 2^32, one past uint.MaxValue, so it falls back to the default like the
            // negative value.
            Assert.Equal(7u, r.Uint("big", 7));
            Assert.EndsWith("Invalid value of attribute big: \"4294967296\"", r.LastError);
        }
    }

    [Fact]
    public void SignedReadReturnsValueOrDefault()
    {
        using (ElementReader r = new ElementReader("<c a=\"-5\" big=\"3000000000\"/>"))
        {
            Assert.Equal(-5, r.Signed("a", 1));
            // 3000000000 exceeds int.MaxValue (2147483647) and falls back to the default.
            Assert.Equal(1, r.Signed("big", 1));
            Assert.Equal("Invalid value of attribute big: \"3000000000\"", r.LastError);
        }
    }

    [Fact]
    public void DisposeClosesStreams()
    {
        ElementReader r = new ElementReader("<c/>");
        r.Dispose();
        Assert.False(r.Stream.CanRead);
        Assert.Equal(ReadState.Closed, r.Reader.ReadState);
    }
}
