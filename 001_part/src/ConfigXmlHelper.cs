/*
 * Reads numeric attributes from XML configuration elements, falling back to a caller-supplied
 * default when an attribute is absent or cannot be parsed. Parse failures don't throw; they are
 * appended as text to lastError for the caller to inspect. Disposing the helper closes the XML
 * reader and then the file stream, if either is set.
 */
using System;
using System.IO;

using System.Xml;
using System.Xml.Serialization;

class ConfigXmlHelper : IDisposable 
{
/// <summary>
/// Only the pointer is copied in the constructor, so the pointed-to struct must stay valid for as
/// long as this helper uses it.
/// </summary>
protected unsafe ConfigExecHelper *m_pluginFuncs;
/// <summary>
/// Messages are concatenated with no separator between them; appending to a null string just yields
/// the new text.
/// </summary>
protected string lastError;
protected XmlElement m_xelem;
protected FileStream fs;
protected XmlReader xrd;
  

    public unsafe ConfigXmlHelper(ConfigExecHelper *pluginFuncs)
    {            
        m_pluginFuncs = pluginFuncs;
    }

    // Dispose
    protected virtual void Dispose(bool disposing)
    {
        if (disposing == true)
        {
            //dispose managed resources
            ClearStreams();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    // private methods
    private void ClearStreams()
    {
        // The reader is closed before the underlying file stream it may read from.
        if (xrd != null)
        {
            xrd.Close();
        }       
        if (fs != null)
        {
            fs.Close();
        }
    }

    /// <summary>
    /// The name must be a null-terminated 8-bit string. If the attribute is missing, the default is
    /// returned silently; a value such as "-1" fails uint parsing, so the default is kept and an
    /// error is logged.
    /// </summary>
    protected unsafe uint getUintAttr(XmlElement element, sbyte *name, uint default_val)
    {

        XmlAttributeCollection col = null;
        string name_str = null;
        string getval = null;
        XmlNode node = null;
        uint getdata = default_val;

        {
            name_str = new String(name);
            col = element.Attributes;
            node = col.GetNamedItem(name_str);
            if (node != null)
            {
                getval = node.Value;
                uint parsed;
                if (uint.TryParse(getval, out parsed))
                {
                    getdata = parsed;
                }
                else
                {
                    lastError += "Invalid value of attribute ";
                    lastError += new String(name);
                    lastError += ": \"";
                    lastError += getval;
                    lastError += "\"";
                }
            }
        }
        return getdata;
    }

    /// <summary>
    /// This mirrors getUintAttr for signed values; "4294967295" overflows Int32, so the default is
    /// returned and the error is recorded.
    /// </summary>
    protected unsafe int getSignedIntAtr(XmlElement element, sbyte* name, int default_val)
    {

        XmlAttributeCollection col = null;
        string name_str = null;
        string getval = null;
        XmlNode node = null;
        int getdata = default_val;

        {
            name_str = new String(name);
            col = element.Attributes;
            node = col.GetNamedItem(name_str);
            if (node != null)
            {
                getval = node.Value;
                //check if number
                int parsed;
                if (Int32.TryParse(getval, out parsed))
                {
                    getdata = parsed;
                }
                else
                {
                    lastError += "Invalid value of attribute ";
                    lastError += new String(name);
                    lastError += ": \"";
                    lastError += getval;
                    lastError += "\"";
                }
            }
        }
        return getdata;
    }
}
