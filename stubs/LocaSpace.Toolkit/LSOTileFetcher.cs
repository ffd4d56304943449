/*
 * Stand-in for the outside raster toolkit (LocaSpace.Toolkit): only what the plug-in calls.
 * Its .lrp is a raster that System.Drawing reads, placed by a world file beside it (map.lrp -> map.lrpw:
 * pixel width, two rotation terms taken as 0, negative pixel height, x and y of the upper-left pixel's
 * centre), in the coordinates of the .prj's system: nothing is reprojected.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LocaSpace.Toolkit
{
    public enum EnumProjectStringType
    {
        Wkt = 1,
    }

    public static class LSOTileFetcher
    {
        /* The toolkit's licence can't be had here: it is always refused. */
        public static bool GetLicInfo(out bool isOpen, out bool isExpire, out bool isCantPublish, out int leftday)
        {
            isOpen = false;
            isExpire = true;
            isCantPublish = true;
            leftday = 0;
            return false;
        }

        /*
         * Writes to outFile a TIFF of the window [minX,maxX] x [minY,maxY] at resolution units a pixel, each
         * pixel the nearest raster pixel, transparent outside the raster. Files are read and written through
         * FileStreams: the paths may carry "\\", which libgdiplus does not map.
         */
        public static bool FetchImage(string outFile, string lrpFile, double minX, double minY, double maxX, double maxY,
            double resolution, string prjFile, EnumProjectStringType type)
        {
            if (!(resolution > 0))
                return false;
            double[] world;
            Bitmap raster;
            try
            {
                File.ReadAllText(prjFile);
                world = File.ReadAllLines(lrpFile + "w").Where(line => line.Trim() != "")
                    .Select(line => double.Parse(line, CultureInfo.InvariantCulture)).ToArray();
                raster = new Bitmap(new MemoryStream(File.ReadAllBytes(lrpFile)));
            }
            catch (Exception)
            {
                return false;
            }
            if (world.Length < 6)
                return false;

            int width = Math.Max(1, (int)Math.Round((maxX - minX) / resolution));
            int height = Math.Max(1, (int)Math.Round((maxY - minY) / resolution));
            using (raster)
            using (Bitmap cut = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                for (int row = 0; row < height; row++)
                {
                    int sourceRow = (int)Math.Floor((maxY - (row + 0.5) * resolution - world[5]) / world[3] + 0.5);
                    for (int column = 0; column < width; column++)
                    {
                        int sourceColumn = (int)Math.Floor((minX + (column + 0.5) * resolution - world[4]) / world[0] + 0.5);
                        bool inside = sourceColumn >= 0 && sourceColumn < raster.Width && sourceRow >= 0 && sourceRow < raster.Height;
                        cut.SetPixel(column, row, inside ? raster.GetPixel(sourceColumn, sourceRow) : Color.Transparent);
                    }
                }
                using (FileStream stream = new FileStream(outFile, FileMode.Create))
                    cut.Save(stream, ImageFormat.Tiff);
            }
            return true;
        }
    }
}
