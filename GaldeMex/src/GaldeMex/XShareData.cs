/*
 * Copies a file into the first external cache directory, replacing any earlier copy with the same
 * name. It makes the copy readable by all and offers it through an Android share chooser as a file
 * URI.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace GaldeMex
{
	public static class XShareData 
	{
		static XShareData() 
		{
			
		}

		public static async void ShareFile(string inPath) 
		{
			var cache = Forms.Context.GetExternalCacheDirs().First().Path;
			var dest = System.IO.Path.Combine(cache, System.IO.Path.GetFileName(inPath));

			try 
			{
				// File.Copy without overwrite fails when the target exists, so any old copy is
				// removed first.
				System.IO.File.Delete(dest);
			}
			catch 
			{
				
			}

			System.IO.File.Copy(inPath, dest);

			var file = new Java.IO.File(dest);
			// Passing false opens reading to every app, not only the owner.
			file.SetReadable(true, false);

			var uri = Android.Net.Uri.FromFile(file);

			var intent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
			intent.SetType("*/*");
			intent.PutExtra(Android.Content.Intent.ExtraStream, uri);
			intent.SetFlags(Android.Content.ActivityFlags.NewDocument | Android.Content.ActivityFlags.NewTask);

			Forms.Context.StartActivity(Android.Content.Intent.CreateChooser(intent, "Share"));
		}
	}
}
