/*
 * Sets the Windows desktop wallpaper from an image file. Set copies the image to a temporary path
 * and writes two style values under the current user's Desktop registry key. It then asks the
 * system to apply the wallpaper, store the setting and broadcast the change.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using UnityEngine;

namespace GartaLin.Classes
{
	public class WallpapersWin32
	{
		public enum Style
		{
			Tiled = 0,
			Centered = 1,
			Stretched = 2
		}

		public static readonly uint SPI_SETDESKWALLPAPER = 20u;

		public static readonly uint SPIF_UPDATEINIFILE = 1u;

		public static readonly uint SPIF_SENDWININICHANGE = 2u;

		[DllImport("user32.dll", CharSet = CharSet.Ansi)]
		public static extern int SystemParametersInfo(uint action, uint uParam, string vParam, uint winIni);

		public static bool Set(string filePath, Style style)
		{
			bool result = false;
			try
			{
				// GetTempFileName returns a full path and creates an empty file there, so Combine
				// keeps that path and the copy goes to the same name with .jpg appended.
				string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".jpg");
				File.Copy(filePath, tempPath);
				using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", writable: true);
				switch (style)
				{
				case Style.Stretched:
					registryKey.SetValue(@"WallpaperStyle", 2.ToString());
					registryKey.SetValue(@"TileWallpaper", 0.ToString());
					break;
				case Style.Centered:
					registryKey.SetValue(@"WallpaperStyle", 1.ToString());
					registryKey.SetValue(@"TileWallpaper", 0.ToString());
					break;
				default:
					registryKey.SetValue(@"WallpaperStyle", 1.ToString());
					registryKey.SetValue(@"TileWallpaper", 1.ToString());
					break;
				}
				SystemParametersInfo(SPI_SETDESKWALLPAPER, 0u, tempPath, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
				// The result reports only that no exception was thrown; the return value of
				// SystemParametersInfo is not checked.
				result = true;
			}
			catch (Exception ex)
			{
				Debug.Log(ex);
			}
			return result;
		}
	}
}
