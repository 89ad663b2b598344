/*
 * Static file, string and byte helpers. Methods that take a file name and a folder join them with
 * a backslash, so folders are passed without a trailing separator. The writers, the append helper
 * and DeleteFile catch exceptions and return false, while CountLines, ReadFileToStringArray and
 * ReadFileToByteArray let I/O exceptions reach the caller.
 */
using System;
using System.Text;
using System.IO;

namespace usable
{
  class utilities
  {
    public static bool CheckFileExists(string FileName, string PathName)
    {
      string fullpathfile = PathName + "\\" + FileName;
      if (File.Exists(fullpathfile))
        return true;
      return false;
    }

    public static bool CheckPathExists(string PathName)
    {
      DirectoryInfo dinfo = new DirectoryInfo(PathName);
      if (dinfo.Exists)
        return true;
      return false;
    }
    
    /// <summary>
    /// Reads to the end only to count; ReadFileToStringArray uses the count to size its array.
    /// </summary>
    public static uint CountLines(string FileName, string FilePath)
    {
      uint lineCount = 0;
      string fullFileName = FilePath + "\\" + FileName;
      StreamReader fp = new StreamReader(fullFileName);

      while (fp.ReadLine() != null)
      {
        lineCount++;
      }      
      fp.Close();

      return lineCount;
    }

    public static string GetTimeStamp()
    {
      string Stamp = "";
      Stamp += DateTime.Now.ToShortDateString();
      Stamp += " - ";
      Stamp += DateTime.Now.ToLongTimeString();
      return Stamp;
    }

    public static string[] ReadFileToStringArray(string FileName, string FilePath)
    {
      string fullFileName = FilePath + "\\" + FileName;
      // The file is opened twice: once to count lines, then again to read that many. An empty file
      // gives an empty array.
      string[] ResultArray = new string[utilities.CountLines(FileName, FilePath)];
      StreamReader fp = new StreamReader(fullFileName);

      for (int i = 0; i < ResultArray.Length; i++)
      {
        ResultArray[i] = fp.ReadLine();
      }
      fp.Close();
      fp.Dispose();

      return ResultArray;
    }

    public static bool ReadFileToByteArray(string FileName, string FilePath, ref byte[] opByteArray)
    {
      string fullFileName = FilePath + "\\" + FileName;
      if (!File.Exists(fullFileName))
        return false;

      FileStream fs = new FileStream(fullFileName, FileMode.Open, FileAccess.Read);
      BinaryReader br = new BinaryReader(fs);
      FileInfo finfo = new FileInfo(fullFileName);
      long fileSize = finfo.Length;

      // Reads the whole file at once, using the length taken from FileInfo.
      opByteArray = br.ReadBytes((int)fileSize);

      fs.Close();
      fs.Dispose();
      br.Close();
      return true;
    }

    /// <summary>
    /// Succeeds only when the divider splits the line into exactly two parts, which are then
    /// trimmed: " ALIGNMENT = 4 " gives "ALIGNMENT" and "4", and "=4" gives an empty key. On false,
    /// Key and Val keep their previous contents.
    /// </summary>
    public static bool GetKeyAndVal(ref string Key, ref string Val, string ipLine, string[] ipDevider)
    {
      string[] temp = ipLine.Split(ipDevider, StringSplitOptions.None);
      if (temp.Length != 2)
      {
        return false;
      }
      
      for (int i = 0; i < temp.Length; i++)
      {
        temp[i] = temp[i].Trim();
      }
      Key = temp[0];
      Val = temp[1];
      return true;
    }

    public static long GetFileSize(string FileName, string FilePath)
    {
      bool fileExists = utilities.CheckFileExists(FileName, FilePath);
      // A missing file reports 0, the same as an empty file.
      if (!fileExists)
        return 0;

      string fullFileName = FilePath + "\\" + FileName;
      FileInfo finfo = new FileInfo(fullFileName);
      return finfo.Length;
    }

    /// <summary>
    /// Reverses all 8 bytes, so 0x0102030405060708 becomes 0x0807060504030201 whatever the host
    /// byte order.
    /// </summary>
    public static ulong SwapByteOrder(ulong value)
    {
      byte[] source = BitConverter.GetBytes(value);
      Array.Reverse(source);
      return BitConverter.ToUInt64(source, 0);
    }

    public static byte[] SwapByteArrayOrder(ulong value)
    {
      // GetBytes uses host order, so on a little-endian host the result is the value laid out
      // big-endian.
      byte[] source = BitConverter.GetBytes(value);
      Array.Reverse(source);
      return (source);
    }
    
    /// <summary>
    /// Grows the array by one and copies it for every byte, so appending n bytes costs n
    /// reallocations. DestArray must not be null.
    /// </summary>
    public static void AppendBytesToArray(ref byte[] DestArray, byte SourceArray)
    {
      Array.Resize(ref DestArray, DestArray.Length + 1);
      DestArray[DestArray.Length-1] = SourceArray;
    }

    public static void AppendBytesToArray(ref byte[] DestArray, byte[] SourceArray)
    {
      for (int i = 0; i < SourceArray.Length; i++)
      {
        AppendBytesToArray(ref DestArray, SourceArray[i]);
      }
    }

    public static bool AppendFileToFile(string DestFileName, string DestFilePath, string SrcFileName, string SrcFilePath)
    {
      string destFileFullName = DestFilePath + "\\" + DestFileName;
      string srcFileFullName = SrcFilePath + "\\" + SrcFileName;
      bool execution_successful = true;

      // A missing source returns false before the destination is opened, so no empty destination
      // is created.
      if (!File.Exists(srcFileFullName))
        return false;

      try {
        FileStream src = new FileStream(srcFileFullName, FileMode.Open, FileAccess.Read);
        // FileMode.Append creates the destination if it is absent and otherwise adds to its end.
        FileStream dest = new FileStream(destFileFullName, FileMode.Append, FileAccess.Write);
      
        BinaryReader r = new BinaryReader(src);
        BinaryWriter w = new BinaryWriter(dest);
        FileInfo srcInfo = new FileInfo(srcFileFullName);
        long sizeOfSource = srcInfo.Length;

        for (int i = 0; i < sizeOfSource; i++)
        {
          byte c = r.ReadByte();
          w.Write(c);
        }
        w.Flush();
        w.Close();
        dest.Dispose();
        dest.Close();

        src.Flush();
        src.Dispose();
        src.Close();
        r.Close();
      }
      catch (Exception)
      {
        execution_successful = false;
      }

      return execution_successful;
    }

    /// <summary>
    /// The caller picks the mode: for example, FileMode.Create replaces the file and
    /// FileMode.Append extends it.
    /// </summary>
    public static bool WriteToFile(string FileName, string FilePath, byte[] ipData, FileMode mode)
    {
      string destFullFileName = FilePath + "\\" + FileName;
      bool execution_successful;

      try
      {
        FileStream dest = new FileStream(destFullFileName, mode, FileAccess.Write);
        BinaryWriter w = new BinaryWriter(dest);
        for (int i = 0; i < ipData.Length; i++)
        {
          w.Write(ipData[i]);
        }
        w.Close();
        dest.Dispose();
        dest.Close();
        execution_successful = true;
      }
      catch (Exception)
      {
        execution_successful = false;
      }

      return execution_successful;
    }

    public static bool WriteToFile(string FileName, string FilePath, string[] ipData, bool AppendOrNot)
    {
      string destFullFileName = FilePath + "\\" + FileName;
      bool execution_successful;

      try
      {
        // AppendOrNot true adds to the file and false overwrites it; each entry is followed by a
        // line terminator.
        StreamWriter dest = new StreamWriter(destFullFileName, AppendOrNot);
        for (int i = 0; i < ipData.Length; i++)
        {
          dest.WriteLine(ipData[i]);
        }
        dest.Close();
        execution_successful = true;
      }
      catch (Exception)
      {
        execution_successful = false;
      }

      return execution_successful;
    }

    public static bool DeleteFile(string FileName, string FilePath)
    {
      string fileName = FilePath + "\\" + FileName;
      // A file that is already absent counts as deleted and returns true.
      if (File.Exists(fileName)) {
        try
        {
          File.Delete(fileName);
        }
        catch (Exception)
        {
          return false;
        }
      }      
      return true;
    }

    public static string ByteToString(byte[] ipByte)
    {
      // ASCII decoding turns each byte above 0x7F into "?".
      ASCIIEncoding enc = new ASCIIEncoding();
      return enc.GetString(ipByte);
    }
    
    public static byte[] StringToByteArray(string ipStr)
    {
      ASCIIEncoding enc = new ASCIIEncoding();
      return enc.GetBytes(ipStr);
    }

    /// <summary>
    /// Returns the full path of the folder's parent, or null when the folder does not exist.
    /// </summary>
    public static string GetParentPath(string ipRefPath)
    {
      DirectoryInfo dinfo = new DirectoryInfo(ipRefPath);
      if (dinfo.Exists)
      {
        dinfo = dinfo.Parent;
        return dinfo.FullName;
      }
      return null;
    }

    public static bool StartsWithNumeric(string CheckThisString)
    {
      // Char.IsNumber also accepts non-ASCII numeric characters, not only 0 to 9, and the string
      // needs at least one character.
      char c = CheckThisString[0];
      if (Char.IsNumber(c))
        return true;
      return false;
    }
  }
}
