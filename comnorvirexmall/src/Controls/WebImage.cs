/*
 * Shows a remote image only after a HEAD request finds a content type starting with "image/". Any
 * other type or any exception sets the bundled "homePagebg.png" instead. Assigning uriImage starts
 * the check, and each Source change is sent to the main thread.
 */
using System;
using System.Net;
using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
	public class WebImage : Image
	{
		public new ImageSource Source => base.Source;

		public string uriImage
		{
			get { return ""; }
			set { GetImageSourceOrDefault(value); }
		}

		public void GetImageSourceOrDefault(string orgUrl)
		{
			try
			{
				var req = (HttpWebRequest)WebRequest.Create(orgUrl);
				// HEAD fetches only the headers, which is enough to read the content type.
				req.Method = "HEAD";

				req.BeginGetResponse(ar =>
				{
					try
					{
						using var response = (ar.AsyncState as HttpWebRequest).EndGetResponse(ar) as HttpWebResponse;

						if (response.ContentType.ToLower().StartsWith("image/"))
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								base.Source = orgUrl;
							});
							return;
						}
					}
					catch
					{
					}

					Device.BeginInvokeOnMainThread(() =>
					{
						base.Source = "homePagebg.png";
					});
				}, req);
			}
			catch
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					base.Source = "homePagebg.png";
				});
			}
		}
	}
}
