/*
 * Builds one image by tiling smaller images according to a text script. ReadFile parses the script
 * into the static fields. The first line gives cell width, cell height, the output path and an
 * optional hex transparent colour. Then come lines pairing one character with an image file, up to
 * a line starting with "--", and after that the map rows. Main sizes a canvas from those fields,
 * copies each mapped character's image into its cell, and saves the result. ReadFile must succeed
 * first, because Main relies on the fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

class Program
{
    /// <summary>
    /// Cell size in pixels. A value of zero is replaced by the largest loaded image's size.
    /// </summary>
    private static int width = 0;
    private static int height = 0;
    /// <summary>
    /// maxw and maxh track the largest image dimensions. maxl is the longest map row in characters
    /// and sets the canvas column count.
    /// </summary>
    private static int maxw = 0;
    private static int maxh = 0;
    private static int maxl = 0;
    private static string target = "";
    private static Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
    private static List<string> rows = new List<string>();
    /// <summary>
    /// Transparent colour as 0xRRGGBB, or -1 when the header gives none.
    /// </summary>
    private static int trans = -1;

    private static bool ReadFile(string file)
    {
        StreamReader reader = null;
        try
        {
            reader = new StreamReader(file);

            String s;
            s = reader.ReadLine();
            String[] tokens = s.Split(',');
            if (tokens.Length < 3)
            {
                Console.WriteLine("Header malformed.");
                return false;
            }
            // TryParse leaves the value zero on non-numeric text, so a bad size falls back to the
            // largest image size.
            int.TryParse(tokens[0], out width);
            int.TryParse(tokens[1], out height);
            target = tokens[2];
            if (tokens.Length > 3)
            {
                // Parsed as hex, so "FF00FF" gives 0xFF00FF. An invalid string throws, and the
                // general catch reports it.
                trans = Convert.ToInt32(tokens[3], 16);
            }
            while ((s = reader.ReadLine()) != null)
            {
                if(s.StartsWith("--"))
                {
                    break;
                }
                String[] pair = s.Split(' ');
                // The key must be a single character because map rows are read one character per
                // cell. A repeated key replaces the earlier image.
                if (pair.Length < 2 || pair[0].Length != 1)
                {
                    Console.WriteLine("Line malformed : {0}", s);
                    return false;
                }
                Bitmap image = new Bitmap(pair[1]);
                Console.WriteLine("Load image file:{0} Width:{1} Height:{2}", pair[1], image.Width, image.Height);
                if (maxw < image.Width)
                {
                    maxw = image.Width;
                }
                if (maxh < image.Height)
                {
                    maxh = image.Height;
                }
                images[pair[0]] = image;
            }
            if(width == 0)
            {
                width = maxw;
            }
            if(height == 0)
            {
                height = maxh;
            }
            // Only lines after the "--" line count as map data. Without that line the previous
            // loop consumes everything, and the map check below fails.
            while ((s = reader.ReadLine()) != null)
            {
                if (s.Length > maxl)
                {
                    maxl = s.Length;
                }
                rows.Add(s);
            }
            // Trailing empty lines are dropped so they add no blank rows to the canvas height.
            // Empty lines between map rows are kept.
            while(rows.Count > 0 && rows[rows.Count - 1].Length == 0)
            {
                rows.RemoveAt(rows.Count - 1);
            }
            if(maxl == 0 || rows.Count == 0)
            {
                Console.WriteLine("map data not found");
                return false;
            }
        }
        catch (FileNotFoundException e)
        {
            Console.WriteLine("File not Found : " + e.Message);
            return false;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return false;
        }
        finally
        {
            reader?.Close();
        }
        return true;
    }

    static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage : cgconcat.exe script");
            return;
        }
        if (!ReadFile(args[0]))
        {
            return;
        }
        Console.WriteLine("Width={0} Height={1} Outfile={2} Transcolor={3:x}", width, height, target, trans);
        // For example, 16x16 cells, a longest row of 10 and 4 rows give a 160x64 canvas.
        Bitmap image = new Bitmap(width * maxl, height * rows.Count, PixelFormat.Format32bppArgb);
        for(int y = 0; y < height * rows.Count; ++y)
        {
            for(int x = 0; x < width * maxl; ++x)
            {
                image.SetPixel(x, y, Color.FromArgb(0, 0, 0, 0));
            }
        }
        // The mask has alpha 255, so only fully opaque source pixels of that RGB can match. The
        // comparison is skipped entirely when trans is -1.
        Color mask = Color.FromArgb(255, (trans & 0xFF0000) >> 16, (trans & 0xFF00) >> 8, (trans & 0xFF));
        for (int i = 0; i < rows.Count; ++i)
        {
            string row = rows[i];
            for(int j = 0; j < maxl; ++j)
            {
                // Positions past the end of a shorter row stay transparent.
                if(row.Length <= j)
                {
                    continue;
                }
                String charToDraw = row.Substring(j, 1);

                // A space marks an empty cell.
                if (charToDraw == " ")
                {
                    continue;
                }
                if(!images.ContainsKey(charToDraw))
                {
                    Console.WriteLine("({0},{1}) : Skip: Key not found : {2}.", j + 1, i + 1, charToDraw);
                    continue;
                }

                Bitmap src = images[charToDraw];

                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        Color pixel;
                        // Images smaller than the cell are padded with transparent pixels. Larger
                        // ones are cropped to the top-left width by height.
                        if (y >= src.Height || x >= src.Width)
                        {
                            pixel = Color.FromArgb(0, 0, 0, 0);
                        }
                        else
                        {
                            pixel = src.GetPixel(x, y);
                            if(trans != -1 && pixel == mask)
                            {
                                pixel = Color.FromArgb(0, 0, 0, 0);
                            }
                        }
                        // Cell (i, j) starts at (j*width, i*height), so j=2 with width 16 starts
                        // at x=32.
                        image.SetPixel(j * width + x, i * height + y, pixel);
                    }
                }
            }
        }
        // Every cell is drawn, so the loaded images can be released before the output is written.
        foreach (Bitmap loaded in images.Values)
        {
            loaded.Dispose();
        }
        try
        {
            // A save failure is only printed, and Main returns normally either way.
            image.Save(target);
        }
        catch (Exception e)
        {
            Console.WriteLine("Output Failed : " + e.Message);
        }
    }
}
