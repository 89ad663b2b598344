/*
 * Assembles a merged binary from files named in a key=value config, then writes an access header
 * for it. Main runs a fixed order: the constructor turns a reference folder and the OSDL_SYS
 * environment variable into working folders, CheckNeededPaths and CheckNeededFiles gate the run,
 * GetExtFlashOptions reads, filters and parses the config into OptionSet, ConfigExtFlashBin feeds
 * each pair through PerformInstruction into ExtFlashBin, and UpdateExtFlashFileHeader and
 * WriteExtFlashFiles finish the job. Each step reports failure as false, and the first failure
 * ends the run with a console message. ExtFlashBin, OptionSet and TBatchProcessed carry state
 * between these calls.
 */
using System;
using usable;

namespace UpdateHelpTool
{
  class Program
  {
    /// <summary>
    /// Instruction file, read from ConfigPath.
    /// </summary>
    private string UpdateExtFlashCfg = "UpdateExtFlash.cfg";
    /// <summary>
    /// Header file written into APPLPath by WriteExtFlashFiles.
    /// </summary>
    private string ExtFlashAccess = "ExtFlashAccess.h";
    private string UpdateExtFlashBin = "ExtFlash.bin";
    /// <summary>
    /// Batch file that must exist in FontsPath and is run there before the first font is added.
    /// </summary>
    private string TBatchName = "T.bat";

    private string StartPath;
    private string OsdlSysPath;
    private string RefPath;
    /// <summary>
    /// These four start as folder suffixes; the constructor prefixes them with OSDL_SYS or the
    /// parent of the reference folder.
    /// </summary>
    private string FontsPath = "\\tools\\FONT";
    private string OSDLPath = "\\APPL\\BIN";
    private string APPLPath = "\\APPL";
    private string ConfigPath = "\\Develop";

    private CMergedBinary ExtFlashBin;
    /// <summary>
    /// Holds the raw config lines first, then only the lines that CleanUpStringLines keeps.
    /// </summary>
    private string[] ExtFlashConfigArray;
    /// <summary>
    /// One row per parsed line in file order: column 0 is the upper-cased key, column 1 the value
    /// as written.
    /// </summary>
    private string[,] OptionSet;
    private bool TBatchProcessed;


    public Program(string ReferencePath)
    {
      StartPath = Environment.CurrentDirectory;
      RefPath = ReferencePath;
      // OSDL_SYS must be set in the environment, else CheckNeededPaths fails; the TrimEnd call stops
      // a trailing backslash from doubling the separator when the fonts path is appended.
      OsdlSysPath = Environment.GetEnvironmentVariable("OSDL_SYS");
      OsdlSysPath = OsdlSysPath?.TrimEnd('\\');
      FontsPath = OsdlSysPath + FontsPath;
      // The reference folder holds the config, and APPL sits beside it: for C:\proj\Develop,
      // OSDLPath becomes C:\proj\APPL\BIN. If the reference folder does not exist, GetParentPath
      // gives null and only the bare suffixes remain, which CheckNeededPaths then tests.
      ConfigPath = RefPath;
      OSDLPath = utilities.GetParentPath(RefPath) + OSDLPath;
      APPLPath = utilities.GetParentPath(RefPath) + APPLPath;
      ExtFlashBin = new CMergedBinary(UpdateExtFlashBin);
      TBatchProcessed = false;
    }

    private bool CheckNeededPaths()
    {
      // OSDL_SYS is tested first because FontsPath is derived from it.
      if (string.IsNullOrEmpty(OsdlSysPath) || !utilities.CheckPathExists(OsdlSysPath))
        return false;
      if (!utilities.CheckPathExists(FontsPath))
        return false;
      if (!utilities.CheckPathExists(OSDLPath))
        return false;
      if (!utilities.CheckPathExists(APPLPath))
        return false;
      return true;
    }

    private bool CheckNeededFiles()
    {
      if (!utilities.CheckFileExists(UpdateExtFlashCfg, ConfigPath))
        return false;
      // The batch is required even when the config has no ADD_FONT entry.
      if (!utilities.CheckFileExists(TBatchName, FontsPath))
        return false;
      return true;
    }

    private void GetExtFlashConfigFile()
    {
      ExtFlashConfigArray = utilities.ReadFileToStringArray(UpdateExtFlashCfg, ConfigPath);
    }

    /// <summary>
    /// Lines that do not split into exactly two parts on "=" are skipped without error. For
    /// example, "alignment = 4" becomes the row ("ALIGNMENT", "4"), while "A=B=C" and a blank line
    /// give no row. Duplicate keys are all kept and later run in order.
    /// </summary>
    private void CollectOptionSets(string[] StringLine, ref string[,] KeyValPairs)
    {
      bool convertResult = true;
      string[] Divider = { "=" };
      string key = "", value = "";
      string[] KeyList = new string[0];
      string[] ValList = new string[0];
      int count = 0;
      for (int i = 0; i < StringLine.Length; i++)
      {
        convertResult = utilities.GetKeyAndVal(ref key, ref value, StringLine[i], Divider);
        if (convertResult)
        {
          count++;
          Array.Resize(ref KeyList, count);
          Array.Resize(ref ValList, count);
          KeyList[count - 1] = key;
          ValList[count - 1] = value;
        }
      }
      KeyValPairs = new string[count, 2];
      for (int i = 0; i < count; i++)
      {
        KeyValPairs[i, 0] = KeyList[i].ToUpper();
        KeyValPairs[i, 1] = ValList[i];
      }
    }

    /// <summary>
    /// A line containing "#" anywhere is dropped whole, so "ADD_FONT = a#b" is lost, not cut at the
    /// mark. Whitespace-only lines survive here but yield no row in CollectOptionSets.
    /// </summary>
    private void CleanUpStringLines()
    {
      int len = ExtFlashConfigArray.Length;
      int ValidLen = 0;
      string[] cleanLinesArray = new string[0];
      for (int i = 0; i < ExtFlashConfigArray.Length; i++)
      {
        if (ExtFlashConfigArray[i].Contains("#") || ExtFlashConfigArray[i] == "")
        {
          ExtFlashConfigArray[i] = "";
          len--;
        }
        else
        {
          Array.Resize(ref cleanLinesArray, ValidLen + 1);
          cleanLinesArray[ValidLen++] = ExtFlashConfigArray[i];
        }
      }
      ExtFlashConfigArray = cleanLinesArray;
    }

    /// <summary>
    /// Must run before ConfigExtFlashBin, which reads OptionSet and would fail on a null array.
    /// </summary>
    public void GetExtFlashOptions()
    {
      GetExtFlashConfigFile();
      CleanUpStringLines();
      CollectOptionSets(ExtFlashConfigArray, ref OptionSet);
    }

    /// <summary>
    /// Runs the font-preparation batch in the fonts folder and waits up to 60 seconds. Returns
    /// false on timeout, after stopping the batch, or if the process cannot start; the exit code is
    /// not checked.
    /// </summary>
    private bool DoTBatch()
    {
      bool process_successful;
      System.Diagnostics.Process process = new System.Diagnostics.Process();
      process.StartInfo.WorkingDirectory = FontsPath;
      process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
      process.StartInfo.FileName = TBatchName;
      try
      {
        process.Start();
        process_successful = process.WaitForExit(60000);    /* 60s */
        if (!process_successful)
        {
          // Waiting after Kill lets the process end, so ExitCode can be read without throwing.
          process.Kill();
          process.WaitForExit();
        }
        int returnValue = process.ExitCode;
        process.Close();
      }
      catch (Exception)
      {
        process_successful = false;
      }

      return process_successful;
    }

    /// <summary>
    /// Commands holds the key and value from one OptionSet row. Keys arrive upper-cased, but values
    /// are compared exactly as written. Any unknown key returns false and stops the build.
    /// </summary>
    private bool PerformInstruction(string[] Commands, ref CMergedBinary mergedBinFile)
    {
      string cmd = Commands[0];
      string val = Commands[1];
      bool execution_successful = true;

      switch (cmd)
      {
        case "ALIGNMENT":
          execution_successful = SetAlignment(val, ref mergedBinFile);
          break;
        case "BYTEORDER":
          execution_successful = SetByteOrder(val, ref mergedBinFile);
          break;
        case "ADD_OSDL":
          execution_successful = AddOsdlFileDirect(val, ref mergedBinFile);
          break;
        case "ADD_FONT":
          // The batch runs once, before the first font is added. If it fails, the font is not added
          // and the build stops.
          if (!TBatchProcessed)
            TBatchProcessed = DoTBatch();
          execution_successful = TBatchProcessed && AddFontFileDirect(val, ref mergedBinFile);
          break;
        case "ADD_TEXT":
          execution_successful = AddTextFile(val, ref mergedBinFile);
          break;
        case "ADD_INI":
          execution_successful = AddIniFile(val, ref mergedBinFile);
          break;
        default:
          execution_successful = false;
          break;
      }
      return execution_successful;
    }

    private bool SetAlignment(string value, ref CMergedBinary mergedBinFile)
    {
      // Only the exact strings 1, 2, 4 and 8 are accepted, so "04" fails. Surrounding spaces were
      // already trimmed by GetKeyAndVal.
      if (value == "1")
        mergedBinFile.SetAlignment(eAlignment.ALIGN_1);
      else if (value == "2")
        mergedBinFile.SetAlignment(eAlignment.ALIGN_2);
      else if (value == "4")
        mergedBinFile.SetAlignment(eAlignment.ALIGN_4);
      else if (value == "8")
        mergedBinFile.SetAlignment(eAlignment.ALIGN_8);
      else
        return false;
      return true;
    }

    private bool SetByteOrder(string value, ref CMergedBinary mergedBinFile)
    {
      // Case-sensitive: "little_endian" is rejected.
      if (value == "LITTLE_ENDIAN")
        mergedBinFile.SetByteOrder(eByteOrder.LITTLE_ENDIAN);
      else if (value == "BIG_ENDIAN")
        mergedBinFile.SetByteOrder(eByteOrder.BIG_ENDIAN);
      else
        return false;
      return true;
    }

    private bool AddOsdlFileDirect(string FileName, ref CMergedBinary mergedBinFile)
    {
      if (!utilities.CheckFileExists(FileName, OSDLPath))
        return false;
      if (!mergedBinFile.AppendSrcFile2DestFile(OSDLPath, FileName, OSDLPath))
        return false;
      return true;
    }

    private bool AddFontFileDirect(string FileName, ref CMergedBinary mergedBinFile)
    {
      // The source is looked up in FontsPath, the folder passed as the last argument, while the
      // OSDL, text and INI adders look in OSDLPath.
      if (!utilities.CheckFileExists(FileName, FontsPath))
        return false;
      if (!mergedBinFile.AppendSrcFile2DestFile(OSDLPath, FileName, FontsPath))
        return false;
      return true;
    }

    private bool AddTextFile(string FileName, ref CMergedBinary mergedBinFile)
    {
      // Text files take the same path as ADD_OSDL: the file must exist in OSDLPath before it is
      // appended.
      if (!utilities.CheckFileExists(FileName, OSDLPath))
        return false;
      if (!mergedBinFile.AppendSrcFile2DestFile(OSDLPath, FileName, OSDLPath))
        return false;
      return true;
    }

    private bool AddIniFile(string FileName, ref CMergedBinary mergedBinFile)
    {
      if (!utilities.CheckFileExists(FileName, OSDLPath))
        return false;
      if (!mergedBinFile.AppendSrcFile2DestFile(OSDLPath, FileName, OSDLPath))
        return false;
      return true;
    }

    public bool UpdateExtFlashFileHeader()
    {
      // Runs only after every instruction has succeeded, because Main short-circuits on
      // ConfigExtFlashBin.
      if (ExtFlashBin.UpdateFreeOffsetValue(OSDLPath))
        return true;
      return false;
    }

    public bool WriteExtFlashFiles()
    {
      if (ExtFlashBin.WriteOffsetInfoFile(ExtFlashAccess, APPLPath))
        return true;
      return false;
    }

    public bool ConfigExtFlashBin()
    {
      // Length of a [rows, 2] array counts every cell, so halving it gives the row count: 3 rows
      // give 6, then 3. An empty config fails here.
      int length = OptionSet.Length;
      if (length <= 0)
        return false;
      length /= 2;
      bool instruction_successful = false;
      string[] TwoStrings = new string[2];
      for (int i = 0; i < length; i++)
      {
        TwoStrings[0] = OptionSet[i, 0];
        TwoStrings[1] = OptionSet[i, 1];
        instruction_successful = PerformInstruction(TwoStrings, ref ExtFlashBin);
        if (!instruction_successful)
        {
          // On the first failed instruction, the partly built merged file is deleted from OSDLPath
          // and no further rows run.
          utilities.DeleteFile(ExtFlashBin.mMergedFileName, OSDLPath);
          break;
        }
      }

      if (instruction_successful)
        return true;
      return false;
    }

    static void Main(string[] args)
    {
      // The optional argument is the folder holding the config; without it the current directory
      // is used.
      string PathName = "";
      if (args.Length > 0)
      {
        PathName = args[0];
      }
      else
      {
        PathName = Environment.CurrentDirectory;
      }
      Program CP = new Program(PathName);

      if (!CP.CheckNeededPaths())
        { Console.WriteLine("Missing needed paths!\n"); return; }
      if (!CP.CheckNeededFiles())
        { Console.WriteLine("Missing needed files!\n"); return; }

      CP.GetExtFlashOptions();
      // || stops at the first failure, so the header is not updated after a failed build.
      if (!CP.ConfigExtFlashBin() || !CP.UpdateExtFlashFileHeader())
      {
        Console.WriteLine("ERROR while creating " + CP.UpdateExtFlashBin + " !");
        return;
      }
      if (!CP.WriteExtFlashFiles())
      {
        Console.WriteLine("ERROR while creating " + CP.ExtFlashAccess + " !");
        return;
      }

      Console.WriteLine("Files has been successfully generated!\n");
    }
  }
}
