using System;
using System.IO;
using System.Text;
using System.Xml;

// Reads one unsigned and one signed attribute from the root element of the XML file named on the
// command line.
unsafe class DeviceConfig : ConfigXmlHelper
{
    public DeviceConfig(string path) : base(null)
    {
        fs = new FileStream(path, FileMode.Open, FileAccess.Read);
        xrd = XmlReader.Create(fs);
        XmlDocument doc = new XmlDocument();
        doc.Load(xrd);
        m_xelem = doc.DocumentElement;
    }

    public void Print()
    {
        // Attribute names are passed as null-terminated byte strings.
        fixed (byte* baudrate = Encoding.ASCII.GetBytes("baudrate\0"))
        fixed (byte* offset = Encoding.ASCII.GetBytes("offset\0"))
        {
            Console.WriteLine("baudrate = " + getUintAttr(m_xelem, (sbyte*)baudrate, 9600));
            Console.WriteLine("offset = " + getSignedIntAtr(m_xelem, (sbyte*)offset, 0));
        }
        Console.WriteLine("lastError = " + lastError);
    }

    static void Main(string[] args)
    {
        using (DeviceConfig config = new DeviceConfig(args[0]))
        {
            config.Print();
        }
    }
}
