using System;
using System.Collections.Generic;
using System.IO;
using GLWorldView;
using GaldeMex.Droid;


namespace GLData
{
	public static class GLDataReader
	{	
		/// <summary>
		/// Returns true only for levels 2, 3 and 4; any other value, including 0 or negatives,
		/// gives false.
		/// </summary>
		public static bool IsLevelIncluded(int inLevel)
		{
			if (inLevel == 2 || inLevel == 3 || inLevel == 4)
			{
				return true;
			}

			return false;
		}

		public static Stream ReadPackageStream(string fromAssetFile)
		{
			string documents = Path.Combine(WorldMapProvider.documents, fromAssetFile);

			// The asset is copied into the documents folder only on first use, so an existing copy
			// is reused and never refreshed from the asset.
			if (!File.Exists(documents))
			{
				CopyAssetFile(fromAssetFile, documents);
			}

			return File.OpenRead(documents);
		}

		public static void CopyAssetFile(string fromAssetFile, string toPath)
		{
			// File.Create truncates any existing file at toPath before the asset bytes are
			// written.
			using (var writer = File.Create(toPath))
			using (var reader = DeviceInfo.Assets.Open($"gldata/{fromAssetFile}"))
			{
				reader.CopyTo(writer);
			}
		}

		public static string ReadFile(string inFilename)
		{
			string results;

			// Reads the text straight from the asset under gldata, without copying it to the
			// documents folder.
			using (var reader = new StreamReader(DeviceInfo.Assets.Open($"gldata/{inFilename}")))
			{
				results = reader.ReadToEnd();
			}

			return results;
		}

	}
}
