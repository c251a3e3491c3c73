/*
 * Turns a server notification JSON object into display fields for friend-request events, chosen by
 * its "uri" value. A new friend request and a reply to one are handled; any other uri keeps the
 * defaults except Operate. ActionObject pairs a key with display text.
 */
using System;
using System.Text;
using System.IO;
using quameVik.CoreFoundation;
using GarroVik;

namespace quameVik.Android
{
	public class AirServerNotify
	{
		public AirServerNotify ()
		{
			// Defaults are empty strings with Type and State "0", so fields a notification kind
			// does not set stay non-null.
			this.ID=string.Empty;
			this.Icon=string.Empty;
			this.Title=string.Empty;
			this.Body=string.Empty;
			this.Type="0";
			this.Date=string.Empty;
			this.State="0";
			this.Email=string.Empty;
			this.Operate=string.Empty;
		}
		public AirServerNotify(JsonObject body):this()
		{
			try
			{
				string fnickname=string.Empty;
				string fmail=string.Empty;
				string status="1";
				string favatar=string.Empty;
				string favatarTime=string.Empty;
				
				this.Operate=body.GetString("uri");
				status=body.GetString("status");
				favatar=body.GetString("favatar");
				favatarTime=body.GetString("favatar_time");
				switch(this.Operate)
				{
					case "/friend/addreq/":
						fnickname=body.GetString("fnickname");
						fmail=body.GetString("fmail");
						
						// Type "1" marks an incoming request and "0" a reply. Email joins the
						// friend id and mail with "^".
						this.Type="1";
						this.Body=string.Format(tbCommon.GetLocalStrings("Notify_Friend_Verify_Add"),fnickname,fmail);
						this.Email=body.GetString("fid")+"^"+body.GetString("fmail");
						this.Url=body.GetString("fid");
						this.MID=body.GetString("mid");
						if(!favatar.IsEmpty()&&!favatarTime.IsEmpty())
						{
							// Example: favatar ".../a.png" with time "123" gives "123_a.png" in
							// the avatar cache folder. The icon is set only when both values are
							// non-empty.
							this.Icon=System.IO.Path.Combine(Folder.CachePersonImageFolder,favatarTime+"_"+System.IO.Path.GetFileName(favatar));
							this.IconUrl=body.GetString("favatar");
						}
						break;
					case "/friend/addresp/":
						fnickname=body.GetString("fnickname");
						fmail=body.GetString("fmail");
						
						this.Type="0";
						this.State=status;
						// Status "1" gives the accepted text and "2" the refused text; any other
						// status leaves Body empty.
						if(status.Compare("1"))
						{
							this.Body=string.Format(tbCommon.GetLocalStrings("Notify_Friend_Verify_Accept"),fnickname,fmail);
						}
						else if(status.Compare("2"))
						{
							this.Body=string.Format(tbCommon.GetLocalStrings("Notify_Friend_Verify_Refuse"),fnickname,fmail);
						}
						

						this.Email=body.GetString("fid")+"^"+body.GetString("fmail");
						this.Url=body.GetString("fid");
						if(!favatar.IsEmpty()&&!favatarTime.IsEmpty())
						{
							this.Icon=System.IO.Path.Combine(Folder.CachePersonImageFolder,favatarTime+"_"+System.IO.Path.GetFileName(favatar));
							this.IconUrl=body.GetString("favatar");
						}
						break;

				}				
			}
			catch(Exception ex)
			{
				// Fields assigned before an exception keep their values; the rest stay at the
				// defaults.
				tbCommon.LogException(ex.ToString(),"AirServerNotify");
			}
		}
		public string ID{get;set;}
		public string Icon{get;set;}
		public string IconUrl{get;set;}
		public string Title{get;set;}
		public string Body{get;set;}
		public bool IsBusy{get;set;}
		public string Type{get;set;}
		public string Date{get;set;}
		public string State{get;set;}
		public string Email{get;set;}
		public string Operate{get;set;}
		public string Url{get;set;}
		public string MID{get;set;}
		
	}
	
	public class ActionObject
	{
		public ActionObject (string key, string text)
		{
			this.Key=key;
			this.Text=text;
			this.FromPhone=false;
		}
		/// <summary>
		/// Same as the two-argument constructor but with the FromPhone value supplied.
		/// </summary>
		public ActionObject(string key, string text,bool fromPhone){
			this.Key=key;
			this.Text=text;
			this.FromPhone = fromPhone;
		}
		private bool api;
		public string Key { get; set;}
		public string Text { get; set; }
		/// <summary>
		/// Write-only; the value is stored in the private field and has no getter.
		/// </summary>
		public bool FromPhone { set{ this.api=value;} }
	}
}
