/*
 * Turns a friend-request server message into display fields for a notification. The JSON
 * constructor first runs the default one, then reads the uri into Operate. It fills Type, Body,
 * Email, Url and the icon fields only for the add-request and add-response uris; any other uri
 * keeps the defaults. Exceptions are logged, leaving whatever was set before the failure.
 */
using System;

namespace GarroVik
{
	using System.IO;
	using SeldeVia;
	using Serilog;

	public class AirServerNotify
	{
		public string ID
		{ get; set; }

		public string Icon
		{ get; set; }

		public string IconUrl
		{ get; set; }

		public string Title
		{ get; set; }

		public string Body
		{ get; set; }

		public bool IsBusy
		{ get; set; }

		public string Type
		{ get; set; }

		public string Date
		{ get; set; }

		public string State
		{ get; set; }

		public string Email
		{ get; set; }

		public string Operate
		{ get; set; }

		public string Url
		{ get; set; }

		public string MID
		{ get; set; }

		/// <summary>
		/// IconUrl, Url and MID are not set here and stay null.
		/// </summary>
		public AirServerNotify()
		{
			ID = "";
			Icon = "";
			Title = "";
			Body = "";
			Type = "0";
			Date = "";
			State = "0";
			Email = "";
			Operate = "";
		}

		public AirServerNotify(JsonObject body)
			: this()
		{
			try
			{
				string nickname = "";
				string email = "";
				string status = "1";
				string avatar = "";
				string avatarTime = "";
				this.Operate = body.GetString("uri");
				status = body.GetString("status");
				avatar = body.GetString("favatar");
				avatarTime = body.GetString("favatar_time");
				switch (this.Operate)
				{
					case "/friend/addreq/":
						nickname = body.GetString("fnickname");
						email = body.GetString("fmail");
						this.Type = "1";
						this.Body = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Add"), nickname, email);
						// Email joins the fid and fmail values with a caret, so fid 42 and fmail m
						// give "42^m".
						this.Email = body.GetString("fid") + "^" + body.GetString("fmail");
						this.Url = body.GetString("fid");
						this.MID = body.GetString("mid");
						// The cached icon is named only when both avatar fields are present.
						// Favatar "a/p.png" with time "77" gives "77_p.png" inside the person
						// image cache folder.
						if (avatar.IsNotEmpty() && avatarTime.IsNotEmpty())
						{
							this.Icon = Path.Combine(Folder.PersonImageCacheFolder, avatarTime + "_" + Path.GetFileName(avatar));
							this.IconUrl = body.GetString("favatar");
						}
						break;
					case "/friend/addresp/":
						nickname = body.GetString("fnickname");
						email = body.GetString("fmail");
						this.Type = "0";
						this.State = status;
						// Status "1" gives the accept text and "2" gives the refuse text. Any
						// other status leaves Body empty, while State still records it.
						if (status.Compare("1"))
						{
							this.Body = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Accept"), nickname, email);
						}
						else if (status.Compare("2"))
						{
							this.Body = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Refuse"), nickname, email);
						}
						this.Email = body.GetString("fid") + "^" + body.GetString("fmail");
						this.Url = body.GetString("fid");
						if (avatar.IsNotEmpty() && avatarTime.IsNotEmpty())
						{
							this.Icon = Path.Combine(Folder.PersonImageCacheFolder, avatarTime + "_" + Path.GetFileName(avatar));

							this.IconUrl = body.GetString("favatar");
						}
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirServerNotify");
			}
		}
	}
}
