/*
 * Holds a paged list of SMS conversation groups plus paging state. Add merges a newly loaded page
 * into this result: groups with matching ids are replaced, and contact names from the address book
 * override stored names. It also updates the total, the end flag and the smallest timestamp seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace GarroVik
{
    public class AirSMSGroupResult
    {
        
        private int mToital;
        private List<AirSMSGroup> mListSMSGroup;
        /// <summary>
        /// Starts at long.MaxValue, so the first merged page's timestamp always becomes the
        /// minimum.
        /// </summary>
        private long mMinTimestamp = long.MaxValue;
        
        public AirSMSGroupResult()
        {
            
        }

        
        public int Count
        { 
            get
            {
                return this.ListSMSGroup.Count;
            } 
        }

        public int Total
        {
            get { return mToital; }
            set { mToital = value; }
        }

        public long MinTimestamp
        {
            get { return mMinTimestamp; }
            set { mMinTimestamp = value; }
        }

        /// <summary>
        /// The getter creates an empty list on demand, so Count never sees null. Setting null
        /// empties the list the field held before dropping it.
        /// </summary>
        public List<AirSMSGroup> ListSMSGroup
        {
            get 
            {
                if (mListSMSGroup == null)
                {
                    mListSMSGroup = new List<AirSMSGroup>();
                }
                return mListSMSGroup; 
            }
            set
            {
                if (value == null)
                {
                    if (mListSMSGroup != null)
                    {
                        mListSMSGroup.Clear();
                    }
                }
                mListSMSGroup = value;
            }
        }

        public bool IsLoading { get; set; }

        public bool IsEnd { get; set; }

        /// <summary>
        /// Old entries whose GroupId matches any incoming group are removed before the page is
        /// appended, so a repeated page replaces its groups instead of duplicating them.
        /// </summary>
        public void Add(AirSMSGroupResult smsGroupResult, GarrovikContact airContact)
        {
            if (smsGroupResult != null)
            {
                // Avoiding just in case there are duplicated request that have done before by ourselves.
                this.ListSMSGroup.RemoveAll(a => smsGroupResult.ListSMSGroup.Any(b => b.GroupId.Compare(a.GroupId)));

                // Update the contact name which may not updated in database.
                try
                {
                    // A group takes the name of the first contact with a phone number matching its
                    // PhoneNumber, with spaces stripped; empty names are ignored. Errors here are
                    // logged, and the merge still goes on.
                    if (airContact != null && airContact.Contacts.Count > 0)
                    {
                        foreach (var aitem in smsGroupResult.ListSMSGroup)
                        {
                            var contact = airContact.Contacts.Find(a => a.PhoneNumbers.Count > 0 && 
                                a.PhoneNumbers.Any(b => b.Value != null && b.Value.Compare(aitem.PhoneNumber)));
                            if (contact != null)
                            {
                                var contactName = tbCommon.GetContactName(contact);
                                if (!contactName.IsEmpty())
                                {
                                    aitem.Name = contactName.Replace(" ", string.Empty);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirSMSGroupResult.Add");
                }

                this.ListSMSGroup.AddRange(smsGroupResult.ListSMSGroup);
                // Keeps the smaller timestamp, e.g. 500 and 300 give 300; Total and IsEnd are
                // taken from the incoming page.
                this.MinTimestamp = this.MinTimestamp > smsGroupResult.MinTimestamp ? smsGroupResult.MinTimestamp : this.MinTimestamp;
                this.Total = smsGroupResult.Total;
                this.IsEnd = smsGroupResult.IsEnd;
            }
        }
    }
}
