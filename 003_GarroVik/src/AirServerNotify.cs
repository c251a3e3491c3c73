/*
 * Builds a notification record from a JSON message body, with the info_object value choosing how
 * it is filled. An invite sets Type "1" and formats the accept-share text from the sender's names.
 * An inviteResult sets Type "2", copies the incoming type into State and picks accepted or
 * declined wording. Both branches can point Icon at a cached portrait file and IconUrl at the
 * avatar source. The parameterless constructor supplies the defaults that an unhandled branch or a
 * caught error leaves in place.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using GarroVik;
using SeldeVia;
using System.IO;
using Serilog;

namespace GarroVik
{
    public class AirServerNotify
    {
        public string ID
        {
            get;
            set;
        }
        /// <summary>
        /// Local cache path for the sender portrait, set only when both an avatar URL and a
        /// portrait id are present.
        /// </summary>
        public string Icon
        {
            set;
            get;
        }
        public string IconUrl
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public string Body
        {
            get;
            set;
        }
        public bool IsBusy
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public string Date
        {
            get;
            set;
        }
        public string State
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public string Operate
        {
            get;
            set;
        }
        public string Url
        {
            get;
            set;
        }
        public string MID
        {
            get;
            set;
        }

        /// <summary>
        /// Type and State default to "1", and the other strings set here default to empty; IconUrl,
        /// Url and MID are not set here and stay null until a branch assigns them.
        /// </summary>
        public AirServerNotify()
        {
            ID = "";
            Icon = "";
            Title = "";
            Body = "";
            Type = "1";
            Date = "";
            State = "1";
            Email = "";
            Operate = "";
        }

        /// <summary>
        /// Runs the default constructor first, so any field a branch skips keeps its default; for
        /// an info_object other than invite or inviteResult, only Operate changes.
        /// </summary>
        public AirServerNotify(JsonObject body) : this()
        {
            try
            {
                var firstName = "";
                var lastName = "";
                var type = "1";
                var defaultAvStr = "";
                var portraitId = "";

                Operate = body.GetString("info_object", false);
                type = body.GetString("type", false);
                defaultAvStr = body.GetString("default_avatar_url", false);
                portraitId = body.GetString("portrait_id", false);

                if (Operate == "invite")
                {
                    firstName = body.GetString("first_name", false);
                    lastName = body.GetString("last_name", false);

                    Type = "1";
                    Body = string.Format(ResourcesHelper.GetString("Garrovik_Accept_Shared_desc"), firstName, lastName);
                    Email = body.GetString("email", false) + " | " + body.GetString("last_name", false);
                    Url = body.GetString("email", false);
                    MID = body.GetString("user_id", false);
                    if (!defaultAvStr.IsEmpty() && !portraitId.IsEmpty())
                    {
                        // The cached file name joins the portrait id and the last path segment of
                        // the avatar URL: id 42 and .../img/face.png give 42_face.png inside the
                        // person image cache folder.
                        Icon = Path.Combine(Folder.PersonImageCacheFolder, portraitId + "_" + Path.GetFileName(defaultAvStr));
                        IconUrl = body.GetString("default_avatar_url", false);
                    }
                }
                else if (Operate == "inviteResult")
                {
                    firstName = body.GetString("first_name", false);
                    lastName = body.GetString("last_name", false);

                    Type = "2";
                    State = type;
                    // Body is filled only for type "1" (accepted) or "2" (declined); any other
                    // type leaves Body empty while State still records it.
                    if (type.Compare("1"))
                    {
                        Body = string.Format(ResourcesHelper.GetString("Garrovik_Accepted_invite_join_desc"), firstName, lastName);
                    }
                    else if (type.Compare("2"))
                    {
                        Body = string.Format(ResourcesHelper.GetString("Garrovik_Declined_invite_join_desc"), firstName, lastName);
                    }
                    Email = body.GetString("email", false) + " | " + body.GetString("last_name", false);
                    Url = body.GetString("email", false);

                    if (!defaultAvStr.IsEmpty() && !portraitId.IsEmpty())
                    {
                        Icon = Path.Combine(Folder.PersonImageCacheFolder, portraitId + "_" + Path.GetFileName(defaultAvStr));
                        IconUrl = body.GetString("default_avatar_url", false);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure partway through keeps whatever was assigned before it and is not
                // rethrown, so callers get a partly filled object rather than an exception.
                Log.Warning(e, "AirServerNotify ctor error");
            }

        }
    }
}
