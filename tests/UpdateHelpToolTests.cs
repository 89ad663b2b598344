/*
 * Drives the tool end to end by writing UpdateExtFlash.cfg lines, then checking its stdout, the
 * bytes of ExtFlash.bin, the #define lines of ExtFlashAccess.h, and how often the font script ran.
 * Each test instance builds its own input files in the constructor, and Dispose deletes the whole
 * root folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Runs the built UpdateHelpTool.exe under mono on a project layout of its own in a temporary folder.
public class UpdateHelpToolTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    string Develop { get { return Path.Combine(root, "proj", "Develop"); } }
    string Bin { get { return Path.Combine(root, "proj", "APPL", "BIN"); } }
    string Fonts { get { return Path.Combine(root, "osdl", "tools", "FONT"); } }
    string Marker { get { return Path.Combine(root, "tbat-runs"); } }
    string Image { get { return Path.Combine(Bin, "ExtFlash.bin"); } }

    public UpdateHelpToolTests()
    {
        Directory.CreateDirectory(Develop);
        Directory.CreateDirectory(Bin);
        Directory.CreateDirectory(Fonts);
        string tbat = Path.Combine(Fonts, "T.bat");
        // T.bat is a shell script that appends one line to the marker file per call, so the line
        // count shows how often the tool ran it.
        File.WriteAllText(tbat, "#!/bin/sh\necho ran >> '" + Marker + "'\n");
        Process.Start("chmod", "+x " + tbat).WaitForExit();
        File.WriteAllBytes(Path.Combine(Bin, "A.BIN"), Enumerable.Repeat((byte)0x11, 13).ToArray());
        File.WriteAllBytes(Path.Combine(Bin, "T.TXT"), new byte[] { 0x21, 0x22, 0x23, 0x24 });
        File.WriteAllBytes(Path.Combine(Fonts, "S1.FNT"), new byte[] { 0x31, 0x32 });
        File.WriteAllBytes(Path.Combine(Fonts, "S2.FNT"), new byte[] { 0x41, 0x42, 0x43, 0x44 });
        File.WriteAllBytes(Path.Combine(Bin, "C.INI"), new byte[] { 0x51, 0x52, 0x53 });
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    string Run(params string[] cfgLines)
    {
        File.WriteAllLines(Path.Combine(Develop, "UpdateExtFlash.cfg"), cfgLines);
        return Run();
    }

    string Run()
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateHelpTool.exe");
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + Develop + "\"");
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.WorkingDirectory = root;
        start.EnvironmentVariables["OSDL_SYS"] = Path.Combine(root, "osdl");
        // Fonts is put first on PATH so the tool finds this T.bat.
        start.EnvironmentVariables["PATH"] = Fonts + ":" + Environment.GetEnvironmentVariable("PATH");
        // MONO_IOMAP=all lets mono resolve paths without matching case or separators exactly.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process tool = Process.Start(start))
        {
            // Stdout is drained before WaitForExit so a full pipe cannot block the child process.
            string output = tool.StandardOutput.ReadToEnd();
            tool.WaitForExit();
            return output;
        }
    }

    string[] Defines()
    {
        return File.ReadAllLines(Path.Combine(root, "proj", "APPL", "ExtFlashAccess.h"))
            .Where(line => line.StartsWith("#define")).ToArray();
    }

    [Fact]
    public void MergesFilesIntoImageAndHeader()
    {
        string output = Run("ALIGNMENT=4", "ADD_OSDL=A.BIN", "ADD_TEXT=T.TXT", "ADD_FONT=S1.FNT",
            "ADD_FONT=S2.FNT", "ADD_INI=C.INI");

        Assert.Contains("Files has been successfully generated!", output);
        // Worked layout for alignment 4: the 12 header bytes plus 52 zeros put A.BIN at 0x40. Its
        // 13 bytes are padded to 16, so T.TXT starts at 0x50. T.TXT's 4 bytes put S1 at 0x54, and
        // S1's 2 bytes padded to 4 put S2 at 0x58. C.INI starts at 0x5C, and its 3 bytes padded to
        // 4 end the image at 96. That total appears little-endian in header bytes 8 to 11.
        byte[] expected = new byte[] { 0x55, 0xAA, 0x00, 0xFF, 1, 0, 1, 0, 96, 0, 0, 0 }
            .Concat(new byte[52])
            .Concat(Enumerable.Repeat((byte)0x11, 13)).Concat(new byte[3])
            .Concat(new byte[] { 0x21, 0x22, 0x23, 0x24 })
            .Concat(new byte[] { 0x31, 0x32, 0, 0 })
            .Concat(new byte[] { 0x41, 0x42, 0x43, 0x44 })
            .Concat(new byte[] { 0x51, 0x52, 0x53, 0 }).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(Image));
        Assert.Single(File.ReadAllLines(Marker));
        Assert.Equal(new[] {
            "#define ABIN_OFFSET\t\t\t\t0x00000040",
            "#define TTXT_OFFSET\t\t\t\t0x00000050",
            "#define FS1_OFFSET\t\t\t\t0x00000054",
            "#define FS2_OFFSET\t\t\t\t0x00000058",
            "#define CINI_OFFSET\t\t\t\t0x0000005C" }, Defines());
    }

    [Fact]
    public void BigEndianHeader()
    {
        Run("BYTEORDER=BIG_ENDIAN", "ADD_OSDL=A.BIN");

        byte[] header = File.ReadAllBytes(Image).Take(12).ToArray();
        // Header fields are byte-reversed here. The last field, 77, is 64 plus A.BIN's 13 bytes,
        // with no padding because no ALIGNMENT line is given.
        Assert.Equal(new byte[] { 0xFF, 0x00, 0xAA, 0x55, 0, 1, 0, 1, 0, 0, 0, 77 }, header);
        Assert.Equal(new[] { "#define ABIN_OFFSET\t\t\t\t0x0000000000000040" }, Defines());
    }

    [Fact]
    public void ErrorsEndTheRunWithTheirMessages()
    {
        // No cfg has been written yet in this instance, which triggers the missing-files message.
        Assert.StartsWith("Missing needed files!", Run());

        foreach (string bad in new[] { "ALIGNMENT=3", "UNKNOWN=1", "ADD_TEXT=MISSING.TXT" })
        {
            Assert.StartsWith("ERROR while creating ExtFlash.bin !", Run("ADD_OSDL=A.BIN", bad));
            Assert.False(File.Exists(Image), bad);
        }

        Directory.Delete(Fonts, true);
        // The cfg from the last loop pass is still present, so only the deleted font folder causes
        // this message.
        Assert.StartsWith("Missing needed paths!", Run());
    }

    [Fact]
    public void SettingsLinesAreFilteredAndKeysMatchInAnyCase()
    {
        // The '#' drops the whole ADD_INI line, and the lowercase key is accepted. The line with a
        // second '=' is ignored rather than failing on the missing file, so only ABIN's define is
        // written.
        string output = Run("ADD_INI=C.INI # a comment drops the whole line", "add_osdl=A.BIN",
            "ADD_TEXT=MISSING.TXT=x");

        Assert.Contains("Files has been successfully generated!", output);
        Assert.Equal(new[] { "#define ABIN_OFFSET\t\t\t\t0x00000040" }, Defines());
    }
}
