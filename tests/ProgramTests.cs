/*
 * Black-box tests for cgconcat.exe. Each test builds a temporary folder of small images and a
 * script, runs the executable there through Run, and checks either the composed o.png pixel by
 * pixel or the text printed to standard output. The script header gives cell width, cell height,
 * output name and an optional transparent colour. Key lines map one character to an image, and
 * after "--" each map row places images cell by cell.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

public class ProgramTests
{
    // Writes the images r.png (3x3 red), b.png (1x1 blue) and p.png (magenta, green) and the
    // script s.txt (when given) into a fresh folder, runs cgconcat.exe there and reads o.png back.
    static string Run(string script, out Bitmap result, string args = "s.txt")
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        var r = new Bitmap(3, 3);
        for (int i = 0; i < 9; ++i) r.SetPixel(i % 3, i / 3, Color.Red);
        r.Save(Path.Combine(dir, "r.png"));
        var b = new Bitmap(1, 1);
        b.SetPixel(0, 0, Color.Blue);
        b.Save(Path.Combine(dir, "b.png"));
        var p = new Bitmap(2, 1);
        p.SetPixel(0, 0, Color.FromArgb(255, 0, 255));
        p.SetPixel(1, 0, Color.Lime);
        p.Save(Path.Combine(dir, "p.png"));
        if (script != null) File.WriteAllText(Path.Combine(dir, "s.txt"), script);
        var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cgconcat.exe"), args)
        {
            WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true
        };
        using (var process = Process.Start(info))
        {
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // stall the child process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Error cases also exit with code 0; they show up only as printed messages and a
            // missing o.png.
            Assert.Equal(0, process.ExitCode);
            string written = Path.Combine(dir, "o.png");
            // Null signals that no image was written, which ReportsErrors asserts.
            result = File.Exists(written) ? new Bitmap(written) : null;
            return output;
        }
    }

    [Fact]
    public void ComposesCellsCroppedPaddedAndBlank()
    {
        // Three map rows, the longest three characters, give a 6x6 image. The 3x3 red image is
        // cropped to 2x2, the 1x1 blue fills one pixel of its cell, and a space, unknown key or
        // short row leaves the cell transparent.
        string output = Run("2,2,o.png\na r.png\nb b.png\n--\nab\n ax\nb\n\n", out Bitmap image);
        Assert.Equal(new Size(6, 6), image.Size);
        Assert.Equal(Color.Red.ToArgb(), image.GetPixel(1, 1).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(2, 0).ToArgb());
        Assert.Equal(0, image.GetPixel(3, 1).A);
        Assert.Equal(0, image.GetPixel(0, 2).A);
        Assert.Equal(Color.Red.ToArgb(), image.GetPixel(2, 2).ToArgb());
        Assert.Equal(0, image.GetPixel(4, 2).A);
        Assert.Contains("(3,2) : Skip: Key not found : x.", output);
        Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(0, 4).ToArgb());
        Assert.Equal(0, image.GetPixel(2, 4).A);
    }

    [Fact]
    public void ZeroOrUnparsableCellSizeTakesLargestImage()
    {
        // With width 0 and height "x" the cell takes the largest image, 3x3, so two cells give
        // 6x3.
        Run("0,x,o.png\na r.png\nb b.png\n--\nab\n", out Bitmap image);
        Assert.Equal(new Size(6, 3), image.Size);
        Assert.Equal(0, image.GetPixel(4, 0).A);
    }

    [Fact]
    public void TransparentColourMasksOnlyThatColour()
    {
        // FF00FF matches the magenta built by Color.FromArgb(255, 0, 255), so only that pixel
        // turns transparent.
        Run("2,1,o.png,FF00FF\np p.png\n--\np\n", out Bitmap image);
        Assert.Equal(0, image.GetPixel(0, 0).A);
        Assert.Equal(Color.Lime.ToArgb(), image.GetPixel(1, 0).ToArgb());
    }

    [Theory]
    [InlineData(null, "", "usage : cgconcat.exe script")]
    [InlineData(null, "none.txt", "File not Found")]
    [InlineData("2,2\na r.png\n--\na\n", "s.txt", "Header malformed.")]
    [InlineData("2,2,o.png\nab r.png\n--\na\n", "s.txt", "Line malformed : ab r.png")]
    [InlineData("2,2,o.png\na r.png\n--\n\n", "s.txt", "map data not found")]
    [InlineData("2,2,none/o.png\na r.png\n--\na\n", "s.txt", "Output Failed")]
    public void ReportsErrors(string script, string args, string message)
    {
        Assert.Contains(message, Run(script, out Bitmap image, args));
        Assert.Null(image);
    }
}
