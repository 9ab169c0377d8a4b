using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using Color = System.Drawing.Color;

namespace ViperMaxOperators
{
	/// <summary>
	/// Bitmap operators; colours are Vector3 with channels in 0..1, a channel v being the byte round(v * 255).
	/// </summary>
	public static class MapOps
	{
		private static Color ToColor(Vector3 c)
		{
			return Color.FromArgb((int)MathF.Round(c.X * 255), (int)MathF.Round(c.Y * 255), (int)MathF.Round(c.Z * 255));
		}

		public static Bitmap CreateBitmap(int width, int height)
		{
			var b = new Bitmap(width, height);
			using (var g = Graphics.FromImage(b))
			{
				g.Clear(Color.Black);
			}
			return b;
		}

		public static Bitmap SetPixel(Bitmap bitmap, int x, int y, Vector3 colour)
		{
			var b = new Bitmap(bitmap);
			b.SetPixel(x, y, ToColor(colour));
			return b;
		}

		public static Vector3 GetPixel(Bitmap bitmap, int x, int y)
		{
			var c = bitmap.GetPixel(x, y);
			return new Vector3(c.R / 255f, c.G / 255f, c.B / 255f);
		}

		/// <summary>
		/// The format comes from the extension (bmp, gif, jpg, png, tiff).
		/// </summary>
		public static Bitmap SaveBitmapToFile(Bitmap bitmap, string path)
		{
			var format = Path.GetExtension(path).ToLowerInvariant() switch
			{
				".bmp" => ImageFormat.Bmp,
				".gif" => ImageFormat.Gif,
				".jpg" or ".jpeg" => ImageFormat.Jpeg,
				".tif" or ".tiff" => ImageFormat.Tiff,
				_ => ImageFormat.Png,
			};
			if (format == ImageFormat.Gif && ToIndexed(bitmap) is Bitmap indexed)
			{
				using (indexed)
				{
					indexed.Save(path, format);
				}
			}
			else
			{
				bitmap.Save(path, format);
			}
			return bitmap;
		}

		/// <summary>
		/// A palette image with the bitmap's exact colours, or null past 256 colours; the GIF encoder would
		/// otherwise quantize the colours (libgdiplus keeps 5 bits a channel).
		/// </summary>
		private static Bitmap ToIndexed(Bitmap bitmap)
		{
			int w = bitmap.Width;
			var pixels = Enumerable.Range(0, bitmap.Height).SelectMany(y => Enumerable.Range(0, w).Select(x => bitmap.GetPixel(x, y))).ToList();
			var colours = pixels.Distinct().ToList();
			if (colours.Count > 256)
			{
				return null;
			}
			var b = new Bitmap(w, bitmap.Height, PixelFormat.Format8bppIndexed);
			var data = b.LockBits(new System.Drawing.Rectangle(0, 0, w, b.Height), ImageLockMode.WriteOnly, b.PixelFormat);
			for (int i = 0; i < pixels.Count; i++)
			{
				Marshal.WriteByte(data.Scan0, i / w * data.Stride + i % w, (byte)colours.IndexOf(pixels[i]));
			}
			b.UnlockBits(data);
			var palette = b.Palette;
			colours.CopyTo(palette.Entries);
			b.Palette = palette;
			return b;
		}

		/// <summary>
		/// Copies the image, so that the file is not held open.
		/// </summary>
		public static Bitmap LoadBitmapFromFile(string path)
		{
			using (var loaded = new Bitmap(path))
			{
				return new Bitmap(loaded);
			}
		}

		/// <summary>
		/// Item j of row i is the pixel x = j, y = i.
		/// </summary>
		public static Bitmap ConstructBitmap(IArray<IArray<Vector3>> rows)
		{
			var b = new Bitmap(rows[0].Count, rows.Count);
			for (int y = 0; y < rows.Count; y++)
			{
				for (int x = 0; x < rows[y].Count; x++)
				{
					b.SetPixel(x, y, ToColor(rows[y][x]));
				}
			}
			return b;
		}

		public static IArray<IArray<Vector3>> GetPixels(Bitmap bitmap)
		{
			return ImmutableArray.Select(ImmutableArray.Range(bitmap.Height),
				y => ImmutableArray.Select(ImmutableArray.Range(bitmap.Width), x => GetPixel(bitmap, x, y)));
		}

		/// <summary>
		/// Indices and colours pair by position; extra colours go unused and indices outside the bitmap are skipped.
		/// </summary>
		public static Bitmap Bitmap_Set_Pixels(Bitmap bitmap, IArray<Tuple<int, int>> indices, IArray<Vector3> colours)
		{
			var b = new Bitmap(bitmap);
			foreach (var (p, c) in indices.Zip(colours))
			{
				if (p.Item1 >= 0 && p.Item1 < b.Width && p.Item2 >= 0 && p.Item2 < b.Height)
				{
					b.SetPixel(p.Item1, p.Item2, ToColor(c));
				}
			}
			return b;
		}
	}
}
