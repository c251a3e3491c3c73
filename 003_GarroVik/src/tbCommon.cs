/*
 * Gathers small shared helpers: building a display name for a contact with several fallbacks,
 * playing a sound file while keeping its player alive, checking an email format, and making a
 * random boundary string. Thin wrappers over image, string and logging helpers sit beside these.
 * All playback calls share one static player list. The generic comparer types let collections
 * compare items by a selected key, using either the key type's default equality or a supplied
 * comparer.
 */
using System;
using AVFoundation;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class tbCommon
    {
        /// <summary>
        /// Picks the format from the configured display order. Order 0 gives last, middle, first;
        /// order 1 gives first, middle, last; order 2 uses the stored display name; any other value
        /// leaves the name empty. For example, order 0 with last name Smith, no middle name and
        /// first name Ann yields "Smith Ann".
        /// </summary>
        public static string GetContactName(Contact contact)
        {
            string name = "";
            try
            {
                var order = AirConfig.Shares.ContactDisplayOrder;
                if (order == 0)
                    name = $"{contact.LastName}{(contact.MiddleName.IsEmpty() ? "" : $" {contact.MiddleName}")}{(contact.FirstName.IsEmpty() ? "" : $" {contact.FirstName}")}";
                else if (order == 1)
                    name = $"{contact.FirstName}{(contact.MiddleName.IsEmpty() ? "" : $" {contact.MiddleName}")}{(contact.LastName.IsEmpty() ? "" : $" {contact.LastName}")}";
                else if (order == 2)
                    name = contact.NameItem.DisplayName;

                // When the formatted name is empty, falls back in turn to the first phone number,
                // then the first non-empty email, and finally the contact's Name field.
                if (name.IsEmpty())
                {
                    if (contact.HavePhoneNumber)
                        name = contact.PhoneNumbers[0].Value;
                    if (name.IsEmpty() && contact.Emails.Count > 0)
                    {
                        foreach (var item in contact.Emails)
                        {
                            name = item.Value;
                            if (name.IsNotEmpty())
                                break;
                        }
                    }
                    if(name.IsEmpty())
                        name = contact.Name;
                }
            }
            catch (Exception e)
            {
                // On an exception, the name built up to that point is still returned.
                Log.Warning( e, $"CLASS_NAME -  Exception");
            }
            // A null name becomes empty, and leading and trailing spaces are trimmed.
            return (name ?? "").Trim();
        }
        /// <summary>
        /// Holds a strong reference to each player while it plays, so the player is not collected
        /// before playback ends. Every access takes the lock because the list is static and shared
        /// across calls.
        /// </summary>
        private static readonly System.Collections.Generic.List<AVAudioPlayer> _players = new System.Collections.Generic.List<AVAudioPlayer>();

        public static void PlaySound(string soundFile, EventHandler<AVStatusEventArgs> finishedPlaying = null)
        {
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    AVAudioPlayer player = AVAudioPlayer.FromUrl(NSUrl.FromFilename(soundFile));
                    player.Volume = 1f;
                    lock (_players) _players.Add(player);
                    // The player removes itself from the list when playback finishes. The caller's
                    // handler, if one is given, is attached after this one.
                    player.FinishedPlaying += (s, e) => { lock (_players) _players.Remove(player); };
                    if (finishedPlaying != null)
                        player.FinishedPlaying += finishedPlaying;
                    // If Play reports failure, the player is dropped at once instead of waiting
                    // for a finish event.
                    if (!player.Play())
                        lock (_players) _players.Remove(player);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, $"CLASS_NAME -  Exception");
            }
        }

        public static bool MailIsValid(string acct)
        {
            bool bret = false;
            if (acct.IsNotEmpty() && new System.Text.RegularExpressions.Regex(@"^([\w-\.]+)@([\w-]+)((\.(\w){1,4}){1,4})$").IsMatch(acct))
            {
                bret = true;
            }

            return bret;
        }

        public static string RandomBoundary()
        {
            // Each call gives a fixed run of hyphens followed by a new GUID, so the value differs
            // from call to call.
            return $"---------------------------{Guid.NewGuid()}";
        }

        public static AppKit.NSImage GetResourceImage(string filename)
        {
            return ResourcesHelper.GetImage(filename);
        }

        public static string GetLocalStrings(string key)
        {
            return key.LocalString();
        }

        public static AppKit.NSColor NSColorFromRgb(int red, int green, int blue, float alpha = 1.0f)
        {
            return ImageHelper.NSColorFromRgb(red, green, blue, alpha);
        }

        public static AppKit.NSImage GetTipCountImage(int count)
        {
            return ImageHelper.GetTipCountImage(count);
        }

        /// <summary>
        /// Both overloads forward to the core module's logger.
        /// </summary>
        public static void LogException(string strText)
        {
            quameVik.CoreModule.Common.LogException(strText);
        }

        public static void LogException(string strText, string funcTitle)
        {
            quameVik.CoreModule.Common.LogException(strText, funcTitle);
        }
    }
    


    /// <summary>
    /// Treats two items as equal when their selected keys are equal under the given comparer. The
    /// hash comes from the same key and comparer, which keeps GetHashCode consistent with Equals.
    /// </summary>
    public class CommonEqualityComparer<T, V> : System.Collections.Generic.IEqualityComparer<T>
    {
        Func<T, V> _keySelector;
        System.Collections.Generic.IEqualityComparer<V> _comparer;

        public CommonEqualityComparer(Func<T, V> keySelector, System.Collections.Generic.IEqualityComparer<V> comparer)
        {
            _keySelector = keySelector;
            _comparer = comparer;
        }

        public bool Equals(T x, T y)
        {
            return _comparer.Equals(_keySelector(x), _keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            return _comparer.GetHashCode(_keySelector(obj));
        }
    }
    /// <summary>
    /// A factory that lets the key type be inferred from the selector, for example CreateComparer(x
    /// =&gt; x.Id) to compare items by an Id property.
    /// </summary>
    public static class Equality<T>
    {
        public static System.Collections.Generic.IEqualityComparer<T> CreateComparer<V>(Func<T, V> keySelector)
        {
            // Uses the key type's default equality, which for string keys is ordinal comparison.
            return new CommonEqualityComparer<T, V>(keySelector, System.Collections.Generic.EqualityComparer<V>.Default);
        }
        public static System.Collections.Generic.IEqualityComparer<T> CreateComparer<V>(Func<T, V> keySelector, System.Collections.Generic.IEqualityComparer<V> comparer)
        {
            return new CommonEqualityComparer<T, V>(keySelector, comparer);
        }
    }
}
