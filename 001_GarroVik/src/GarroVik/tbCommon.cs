/*
 * Static helpers for playing sounds, checking email format, making multipart boundaries and
 * building a contact's display name. Sound playback shares one locked set of active players, which
 * holds each player until it finishes playing or fails to start. The contact name follows the
 * configured display order, then falls back to other contact fields.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Foundation;
using AppKit;
using AVFoundation;
using System.Net.NetworkInformation;

using System.Net.Sockets;
using Newtonsoft.Json;

namespace GarroVik
{
    public static class tbCommon
    {
        /// <summary>
        /// Holding a reference here keeps each player reachable while it plays; every access locks
        /// the set.
        /// </summary>
        private static readonly HashSet<AVAudioPlayer> playingSounds = new HashSet<AVAudioPlayer>();

        /// <summary>
        /// 播放音樂
        /// </summary>
        /// <param name="soundFile">Sound file.</param>
        /// <param name="finishedPlaying">Finished playing.</param>
        public static void PlaySound(string soundFile, EventHandler<AVStatusEventArgs> finishedPlaying = null)
        {
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    AVAudioPlayer player;
                    // The player is held until it finishes, and finishedPlaying is attached when given.
                    player = AVAudioPlayer.FromUrl(NSUrl.FromFilename(soundFile));
                    player.Volume = 1f;
                    // The removal handler is attached before Play, so a player that plays to the
                    // end drops its own entry.
                    player.FinishedPlaying += (sender, e) => { lock (playingSounds) playingSounds.Remove(player); };
                    if (finishedPlaying != null)
                        player.FinishedPlaying += finishedPlaying;
                    lock (playingSounds) playingSounds.Add(player);
                    // If playback does not start, the entry is removed at once rather than waiting
                    // for a finish event.
                    if (!player.Play())
                        lock (playingSounds) playingSounds.Remove(player);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers never see an exception from
                // playing a sound.
                Log.Warning(ex, $"{nameof(tbCommon)}.{nameof(PlaySound)}");
            }
        }

        /// <summary>
        /// 測試字串是否為 Email 格式
        /// </summary>
        /// <returns><c>true</c> if mail is valid the specified acct; otherwise, <c>false</c>.</returns>
        /// <param name="acct">Acct.</param>
        public static bool MailIsValid(string acct)
        {
            var ret_bool = false;

            if (acct.IsNotEmpty())
            {
                // 以下的 regular expression 來自 microsoft
                Regex regex = new Regex("^[\\w!#$%&'*+/=?^_`{|}~-]+(?:\\.[\\w!#$%&'*+/=?^_`{|}~-]+)*@(?:[\\w](?:[\\w-]*[\\w])?\\.)+[\\w](?:[\\w-]*[\\w])?$");

                if (regex.IsMatch(acct))
                {
                    ret_bool = true;
                }
            }

            return ret_bool;
        }

        /// <summary>
        /// 隨機產生檔案邊界(用於 multipart request)
        /// </summary>
        /// <returns>The boundary.</returns>
        public static string RandomBoundary()
        {
            // The "N" format writes the Guid as 32 hex digits with no hyphens, giving a
            // 42-character boundary.
            return String.Format("----------{0:N}", Guid.NewGuid());
        }

        /// <summary>
        /// 取得聯絡人名稱
        /// </summary>
        /// <returns>The name.</returns>
        /// <param name="contact">Contact.</param>
        public static string GetContactName(Contact contact)
        {
            string contactName = "";

            try
            {
                var displayOrder = (int) AirConfig.Share.ContactDisplayOrder;

                // Order 0 gives last, middle, first; 1 gives first, middle, last; 2 uses
                // NameItem.DisplayName. Other values leave the name empty and go to the fallbacks.
                // For example, order 0 with LastName "L", an empty MiddleName and FirstName "F"
                // gives "L F".
                if (displayOrder == 0)
                {
                    contactName = String.Format("{0}{1}{2}",
                                    contact.LastName,
                                    contact.MiddleName.IsEmpty() ? "" : String.Format(" {0}", contact.MiddleName),
                                    contact.FirstName.IsEmpty() ? "" : String.Format(" {0}", contact.FirstName));
                }
                else if (displayOrder == 1)
                {
                    contactName = String.Format("{0}{1}{2}",
                                    contact.FirstName,
                                    contact.MiddleName.IsEmpty() ? "" : String.Format(" {0}", contact.MiddleName),
                                    contact.LastName.IsEmpty() ? "" : String.Format(" {0}", contact.LastName));
                }
                else if (displayOrder == 2)
                {
                    contactName = contact.NameItem.DisplayName;
                }

                // The fallbacks are tried in turn: the first phone number only, then the first
                // non-empty email, then contact.Name.
                if (contactName.IsEmpty())
				{
					if (contact.HavePhoneNumber)
					{
						contactName = contact.PhoneNumbers[0].Value;
					}

					if (contactName.IsEmpty() && contact.Emails.Count > 0)
					{
						foreach (var item in contact.Emails)
						{
							contactName = item.Value;

							if (contactName.IsNotEmpty())
								break;
						}
					}

					if (contactName.IsEmpty())
						contactName = contact.Name;
				}
            }
            catch (Exception ex)
            {
                // The name built before the failure is still returned.
                Log.Warning(ex, "ContactRecordController.getContactName");
            }

            // A null result becomes empty so that Trim can be called.
            if (contactName == null)
            {
                contactName = "";
            }

            return contactName.Trim();
        }
    }
}
