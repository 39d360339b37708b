/*
 * Merges a source contact record into a target record one capability at a time, editing the
 * target's lists in place and reporting whether the target changed and whether data went back into
 * the source. ContactRecord2AndroidContact walks the source's capability map. For each list
 * capability it finds the matching source and target lists by label, hands each pair to
 * ConvertMultiItems, and calls ClearMultiItems for any slot whose offset stayed zero. The two
 * helpers share, through ref parameters, the slot offset, the per-slot limit and the dirty and
 * oriChanged flags. Name, photo and position are handled inline without the helpers.
 */
namespace BraraRo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Drawing;
    using Microsoft.Communications.Contacts;
    using TelriRen;
    using System.Reflection;

    /// <summary>
    /// Has only static members and no fields, so the public entry points keep no state between
    /// calls. All shared state is the locals and ref parameters passed through the two private
    /// helpers.
    /// </summary>
    public class ConvertAndroidContact
    {
        /// <summary>
        /// For callers that only need the success result: the dirty and source-changed flags are
        /// collected into locals and dropped. It returns false only when the source has no
        /// capability map. A source from an unsupported application can still throw from the full
        /// overload.
        /// </summary>
        public static bool ContactRecord2AndroidContact(ContactRecord acContact, ref ContactRecord adContact)
        {
            bool isDirty = false;
            bool isOriChanged = false;

            return ContactRecord2AndroidContact(acContact, ref adContact, out isDirty, out isOriChanged);

        }


        /// <summary>
        /// here 'acContact' mean ContactRecord
        /// here 'adCOntact' mean AndroidContact
        /// </summary>
        public static bool ContactRecord2AndroidContact(ContactRecord acContact, ref ContactRecord adContact, out bool dirty, out bool oriChanged)
        {
            // Both flags start false and are only ever set to true. dirty is raised when anything
            // in the target is overwritten, appended, removed or rebuilt. oriChanged is raised
            // when data goes into the source side, such as target entries appended to a source
            // list or a rewritten source name or position. The target is changed as each
            // capability is processed, so an exception part way through can leave it partly
            // converted.
            dirty = false;
            oriChanged = false;
            // A source without a capability map gives the loop nothing to drive. The target is
            // left untouched, and false is returned with both flags still false.
            if (acContact.Capabilities == null)
            {
                return false;
            }
            // Only capabilities present on the source are visited, so a target capability the
            // source lacks, such as e-mail on the target but not on the source, is left as it is.
            // Each value is the list of labels the source uses for that capability.
            foreach (KeyValuePair<ContactRecord.Capability, ArrayList> tmpCap in acContact.Capabilities)
            {
                // Date and Mailer are accepted but do nothing; Gender, Certificate, Revision and
                // any other key are logged and skipped. The per-application limits are looked up
                // only inside the list cases, so a source from another application throws only
                // when one of those cases is reached; name, photo and position convert for any
                // application.
                switch (tmpCap.Key)
                {
                    // Three target slots are filled from the source: home (Personal), work
                    // (Business) and other (Postal). Each slot has its own offset and its own
                    // limit. The limit controls how far ConvertMultiItems and ClearMultiItems may
                    // trim the target list and copy target entries back to the source.
                    case ContactRecord.Capability.PhysicalAddress:
                        {
                            #region 02. Address
                            int nAcTmpMax = -1;
                            int nAdTmpMax = -1;
                            int nChangedIndex = -1;
                            // The three limits depend on the source application. In the calls
                            // below, nAcTmpMax serves as the home limit, nAdTmpMax as the work
                            // limit and nChangedIndex as the other-address limit.
                            switch(acContact.FromApp)
                            {
                                #region Case: AlririoPIM
                                case ContactRecord.FromApplication.AlririoPIM:
                                    {
                                        // With a limit of 1, the home and work lists trim the
                                        // target from index 0 only and hand back at most one
                                        // entry. ConvertMultiItems shows how the limit bounds both
                                        // steps.
                                        nAcTmpMax = 1;
                                        nAdTmpMax = 1;
                                        nChangedIndex = 0;
                                        break;
                                    }
                                #endregion
                                #region Case: Outlook2007
                                case ContactRecord.FromApplication.Outlook2007:
                                    {
                                        nAcTmpMax = 1;
                                        nAdTmpMax = 1;
                                        // For the "other" address slot this value is the limit
                                        // passed in. With AlririoPIM it is 0, so other addresses
                                        // on the target are never trimmed or copied back. With
                                        // Outlook2007 it is 1, so only the first one is.
                                        nChangedIndex = 1;
                                        break;
                                    }
                                #endregion
                                #region Default
                                // Any other source application stops the whole conversion here,
                                // after earlier capabilities in the loop may already have changed
                                // the target.
                                default:
                                    {
                                        throw new System.NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Android");
                                    }
                                #endregion
                            }
                            // Each offset is written by ConvertMultiItems through its ref
                            // parameter. It ends one past the last index handled: the source
                            // count, or further when target entries were copied back. An offset
                            // still at 0 after the source loop means the slot received nothing,
                            // and that triggers ClearMultiItems below.
                            int nAcertHomeOffset = 0;
                            int nAcertWorkOffset = 0;
                            int nAcertOtherOffset = 0;
                            // Labels from the capability lists are tested against these with
                            // LabelProperty.Contains, not equality. The same objects are also the
                            // keys passed to the Get...List lookups when a slot list has to be
                            // fetched directly.
                            LabelProperty lpSearchHome = new LabelProperty("Personal");
                            LabelProperty lpSearchWork = new LabelProperty("Business");
                            LabelProperty lpSearchOther = new LabelProperty("Postal");
                            ArrayList AdTmpHomeList = null;
                            ArrayList AdTmpWorkList = null;
                            ArrayList AdTmpOtherList = null;
                            ArrayList AdCapList = null;
                            // The target's labelled map is searched only when the target already
                            // has addresses and its capability map lists PhysicalAddress;
                            // otherwise every slot falls through to the fetch below. Because of
                            // the ContainsKey test, TryGetValue is only reached on a real hit.
                            if (adContact.Addresses != null && adContact.Addresses.Count > 0 &&
                                adContact.Capabilities.ContainsKey(ContactRecord.Capability.PhysicalAddress) &&
                                adContact.Capabilities.TryGetValue(ContactRecord.Capability.PhysicalAddress, out AdCapList))
                            {
                                //here we must just pick the contents that we have
                                foreach (LabelProperty tmpLabelProperty in AdCapList)
                                {
                                    // Each target label is tested against home, then work, then
                                    // other, and the first matching test takes it. No test checks
                                    // whether the slot is already filled, so a later label
                                    // matching the same slot replaces the list found earlier. The
                                    // list obtained is the ArrayList object stored in the map, so
                                    // the helpers' edits land in the target itself.
                                    if (tmpLabelProperty.Contains(lpSearchHome) &&
                                        adContact.Addresses.ContainsKey(tmpLabelProperty) &&
                                        adContact.Addresses.TryGetValue(tmpLabelProperty, out AdTmpHomeList))
                                    {
                                    }
                                    else if (tmpLabelProperty.Contains(lpSearchWork) &&
                                                adContact.Addresses.ContainsKey(tmpLabelProperty) &&
                                                adContact.Addresses.TryGetValue(tmpLabelProperty, out AdTmpWorkList))
                                    {
                                    }
                                    else if (tmpLabelProperty.Contains(lpSearchOther) &&
                                                adContact.Addresses.ContainsKey(tmpLabelProperty))
                                    {
                                        adContact.Addresses.TryGetValue(tmpLabelProperty, out AdTmpOtherList);
                                    }
                                }
                            }

                            // A slot with no list yet is fetched by its plain search label through
                            // the record's own lookup, so ConvertMultiItems has a target list to
                            // compare against.
                            if (AdTmpHomeList == null)
                            {
                                adContact.GetPhysicalAddressList(lpSearchHome, out AdTmpHomeList);
                            }
                            if (AdTmpWorkList == null)
                            {
                                adContact.GetPhysicalAddressList(lpSearchWork, out AdTmpWorkList);
                            }
                            if (AdTmpOtherList == null)
                            {
                                adContact.GetPhysicalAddressList(lpSearchOther, out AdTmpOtherList);
                            }

                            // These stay null for any slot the source has no matching label for.
                            // ClearMultiItems relies on that null to fetch the source list itself
                            // before copying entries back.
                            ArrayList AcTmpHomeList = null;
                            ArrayList AcTmpWorkList = null;
                            ArrayList AcTmpOtherList = null;
                            // As with the target lookup, the source is looked up by the label
                            // found in the capability list.
                            foreach (LabelProperty tmpLabelProperty in tmpCap.Value)
                            {
                                if (tmpLabelProperty.Contains(lpSearchHome))
                                {
                                    if (acContact.Addresses.ContainsKey(tmpLabelProperty) &&
                                        acContact.Addresses.TryGetValue(tmpLabelProperty, out AcTmpHomeList))
                                    {
                                        // Home entries are bounded by the home limit. If two
                                        // source labels both match home, the helper runs twice
                                        // against the same target list, and the second run resets
                                        // the offset because both branches restart it at 0.
                                        ConvertMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax, ContactRecord.Capability.PhysicalAddress, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (tmpLabelProperty.Contains(lpSearchWork))
                                {
                                    if (acContact.Addresses.ContainsKey(tmpLabelProperty) &&
                                         acContact.Addresses.TryGetValue(tmpLabelProperty, out AcTmpWorkList))
                                    {
                                        // Work entries are bounded by nAdTmpMax, which serves as
                                        // the work limit set above.
                                        ConvertMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAdTmpMax, ContactRecord.Capability.PhysicalAddress, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (tmpLabelProperty.Contains(lpSearchOther))
                                {
                                    if (acContact.Addresses.ContainsKey(tmpLabelProperty) &&
                                          acContact.Addresses.TryGetValue(tmpLabelProperty, out AcTmpOtherList))
                                    {
                                        // With a limit of 0, the test acTmpList.Count < nMaxTmp
                                        // inside ConvertMultiItems can never pass. That is how
                                        // trimming and copy-back are switched off while
                                        // overwriting and appending still run.
                                        ConvertMultiItems(ref AcTmpOtherList, ref AdTmpOtherList, ref nAcertOtherOffset, ref nChangedIndex, ContactRecord.Capability.PhysicalAddress, ref dirty, ref oriChanged);
                                    }
                                }
                                else
                                {
                                    // A source label that matches none of the three search labels
                                    // is logged and ignored, so its entries never reach the
                                    // target.
                                    TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> invalid label property: " + tmpLabelProperty.ToString());
                                    continue;
                                }
                            }
                            // A zero offset means the slot got no source entries, either because
                            // the source lacked the label or because its list was empty.
                            // ClearMultiItems then drops target entries up to the limit and hands
                            // the rest back. Example with limit 1 and target [x, y]: x is removed,
                            // and y, which stays in the target, is also appended to the source
                            // list.
                            if (nAcertHomeOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax, ContactRecord.Capability.PhysicalAddress, ref dirty, ref oriChanged, ref acContact, lpSearchHome);
                            }
                            if (nAcertWorkOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAdTmpMax, ContactRecord.Capability.PhysicalAddress, ref dirty, ref oriChanged, ref acContact, lpSearchWork);
                            }
                            // For the other slot of an AlririoPIM source (limit 0), this call
                            // removes nothing and copies nothing back; it only fetches the source
                            // list when it was still null.
                            if (nAcertOtherOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpOtherList, ref AdTmpOtherList, ref nAcertOtherOffset, ref nChangedIndex, ContactRecord.Capability.PhysicalAddress, ref dirty, ref oriChanged, ref acContact, lpSearchOther);
                            }
                            #endregion
                            break;
                        }
                    // Uses the same three-slot scheme as addresses, with Preferred in place of
                    // Postal for the third slot and e-mail lists on both records. The limits per
                    // application are the same as for addresses.
                    case ContactRecord.Capability.EmailAddress:
                        {
                            #region 03. Email
                            int nAcTmpMax = -1;
                            int nAdTmpMax = -1;
                            // As for addresses, nAcTmpMax bounds home, nAdTmpMax bounds work and
                            // nChangedIndex bounds the Preferred slot in the calls below.
                            int nChangedIndex = -1;
                            switch (acContact.FromApp)
                            {
                                #region Case: AlririoPIM
                                case ContactRecord.FromApplication.AlririoPIM:
                                    {
                                        nAcTmpMax = 1;
                                        nAdTmpMax = 1;
                                        nChangedIndex = 0;
                                        break;
                                    }
                                #endregion
                                #region Case: Outlook2007
                                case ContactRecord.FromApplication.Outlook2007:
                                    {
                                        nAcTmpMax = 1;
                                        nAdTmpMax = 1;
                                        nChangedIndex = 1;
                                        break;
                                    }
                                #endregion
                                #region Default
                                default:
                                    {
                                        throw new System.NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Android");
                                    }
                                #endregion
                            }
                            // Per-slot offsets, set by ConvertMultiItems and tested against 0 once
                            // the source labels have all been processed.
                            int nAcertHomeOffset = 0;
                            int nAcertWorkOffset = 0;
                            int nAcertOtherOffset = 0;
                            LabelProperty lpSearchHome = new LabelProperty("Personal");
                            LabelProperty lpSearchWork = new LabelProperty("Business");
                            LabelProperty lpSearchOther = new LabelProperty("Preferred");
                            ArrayList AdTmpHomeList = null;
                            ArrayList AdTmpWorkList = null;
                            ArrayList AdTmpOtherList = null;
                            ArrayList AdCapList = null;
                            // The target map is searched only if it already has e-mail entries and
                            // its capability map lists EmailAddress. As with addresses, a later
                            // label matching the same slot replaces an earlier find.
                            if (adContact.EmailAddresses != null && adContact.EmailAddresses.Count > 0 &&
                                adContact.Capabilities.ContainsKey(ContactRecord.Capability.EmailAddress) &&
                                adContact.Capabilities.TryGetValue(ContactRecord.Capability.EmailAddress, out AdCapList))
                            {
                                //here we must just pick the contents that we have
                                foreach (LabelProperty tmpLabelProperty in AdCapList)
                                {
                                    if (tmpLabelProperty.Contains(lpSearchHome) &&
                                        adContact.EmailAddresses.ContainsKey(tmpLabelProperty) &&
                                        adContact.EmailAddresses.TryGetValue(tmpLabelProperty, out AdTmpHomeList))
                                    {
                                    }
                                    else if (tmpLabelProperty.Contains(lpSearchWork) &&
                                                adContact.EmailAddresses.ContainsKey(tmpLabelProperty) &&
                                                adContact.EmailAddresses.TryGetValue(tmpLabelProperty, out AdTmpWorkList))
                                    {
                                    }
                                    else if (tmpLabelProperty.Contains(lpSearchOther) &&
                                                adContact.EmailAddresses.ContainsKey(tmpLabelProperty) &&
                                                adContact.EmailAddresses.TryGetValue(tmpLabelProperty, out AdTmpOtherList))
                                    {
                                    }
                                }
                            }

                            // Missing target slots are fetched with GetEmailAddressList by their
                            // plain label, so each ConvertMultiItems call has a target list.
                            if (AdTmpHomeList == null)
                            {
                                adContact.GetEmailAddressList(lpSearchHome, out AdTmpHomeList);
                            }
                            if (AdTmpWorkList == null)
                            {
                                adContact.GetEmailAddressList(lpSearchWork, out AdTmpWorkList);
                            }
                            if (AdTmpOtherList == null)
                            {
                                adContact.GetEmailAddressList(lpSearchOther, out AdTmpOtherList);
                            }

                            // Null here means the source never offered the slot's label, which
                            // ClearMultiItems resolves later by fetching the list from acContact.
                            ArrayList AcTmpHomeList = null;
                            ArrayList AcTmpWorkList = null;
                            ArrayList AcTmpOtherList = null;
                            // Each source label picks at most one slot, tested home, work, then
                            // Preferred in that order. Labels matching none are logged below and
                            // skipped.
                            foreach (LabelProperty tmpLabelProperty in tmpCap.Value)
                            {
                                if (tmpLabelProperty.Contains(lpSearchHome))
                                {
                                    // Here, as for addresses, the source is looked up by the label
                                    // found in the capability list, so qualified labels must exist
                                    // as keys on the source.
                                    if (acContact.EmailAddresses.ContainsKey(tmpLabelProperty) &&
                                        acContact.EmailAddresses.TryGetValue(tmpLabelProperty, out AcTmpHomeList))
                                    {
                                        // E-mail entries are compared only by their Address
                                        // property, position by position. An entry that differs
                                        // only in other fields keeps the target's version.
                                        ConvertMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax, ContactRecord.Capability.EmailAddress, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (tmpLabelProperty.Contains(lpSearchWork))
                                {
                                    if (acContact.EmailAddresses.ContainsKey(tmpLabelProperty) &&
                                         acContact.EmailAddresses.TryGetValue(tmpLabelProperty, out AcTmpWorkList))
                                    {
                                        ConvertMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAdTmpMax, ContactRecord.Capability.EmailAddress, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (tmpLabelProperty.Contains(lpSearchOther))
                                {
                                    if (acContact.EmailAddresses.ContainsKey(tmpLabelProperty) &&
                                          acContact.EmailAddresses.TryGetValue(tmpLabelProperty, out AcTmpOtherList))
                                    {
                                        ConvertMultiItems(ref AcTmpOtherList, ref AdTmpOtherList, ref nAcertOtherOffset, ref nChangedIndex, ContactRecord.Capability.EmailAddress, ref dirty, ref oriChanged);
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", <EmailAddress> invalid label property: " + tmpLabelProperty.ToString());
                                    continue;
                                }
                            }
                            // Any slot the source left empty is cleared in the target up to its
                            // limit. With limit 1, only the first target e-mail is removed, and
                            // the next one is handed back to the source.
                            if (nAcertHomeOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax, ContactRecord.Capability.EmailAddress, ref dirty, ref oriChanged, ref acContact, lpSearchHome);
                            }
                            if (nAcertWorkOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAdTmpMax, ContactRecord.Capability.EmailAddress, ref dirty, ref oriChanged, ref acContact, lpSearchWork);
                            }
                            if (nAcertOtherOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpOtherList, ref AdTmpOtherList, ref nAcertOtherOffset, ref nChangedIndex, ContactRecord.Capability.EmailAddress, ref dirty, ref oriChanged, ref acContact, lpSearchOther);
                            }
                            #endregion
                            break;
                        }
                    // IM handles are kept in one list under DefaultIMAddressLabel on both sides.
                    // There is no per-label slot matching here, and the labels in the capability
                    // list are not examined.
                    case ContactRecord.Capability.IMAddress:
                        {
                            #region 04. IM Address
                            // IM addresses have a single slot, so this one limit serves for both
                            // trimming and copy-back. It is 0 for AlririoPIM, which disables both.
                            int nChangedIndex = -1;
                            switch(acContact.FromApp)
                            {
                                #region Case: AlririoPIM
                                case ContactRecord.FromApplication.AlririoPIM:
                                    {
                                        nChangedIndex = 0;
                                        break;
                                    }
                                #endregion
                                #region Case: Outlook2007
                                case ContactRecord.FromApplication.Outlook2007:
                                    {
                                        nChangedIndex = 1;
                                        break;
                                    }
                                #endregion
                                #region Default
                                default:
                                    {
                                        throw new System.NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Android");
                                    }
                                #endregion
                            }
                            // Offset for the single IM slot, set by ConvertMultiItems and checked
                            // afterwards to decide on ClearMultiItems.
                            int nAcertOffset = 0;
                            LabelProperty lpSearchDefault = new LabelProperty("DefaultIMAddressLabel");
                            ArrayList AcTmpList = null;
                            ArrayList AdTmpList = null;

                            // The source list is read from the IMAddresses map when that key is
                            // present, otherwise through GetIMAddressList with the same label. The
                            // target is resolved the same way below.
                            if (acContact.IMAddresses.ContainsKey(lpSearchDefault) &&
                                acContact.IMAddresses.TryGetValue(lpSearchDefault, out AcTmpList))
                            {
                            }
                            else
                            {
                                acContact.GetIMAddressList(lpSearchDefault, out AcTmpList);
                            }
                            if (adContact.IMAddresses.ContainsKey(lpSearchDefault) &&
                                adContact.IMAddresses.TryGetValue(lpSearchDefault, out AdTmpList))
                            {
                            }
                            else
                            {
                                adContact.GetIMAddressList(lpSearchDefault, out AdTmpList);
                            }

                            // Entries are matched by position and count as equal only when both
                            // Handle and Protocol agree. Example: source [h1], target [h1, h2],
                            // limit 1: index 0 matches, and nothing is trimmed because the source
                            // count 1 is not below the limit, so the target keeps h2.
                            ConvertMultiItems(ref AcTmpList, ref AdTmpList, ref nAcertOffset, ref nChangedIndex, ContactRecord.Capability.IMAddress, ref dirty, ref oriChanged);
                            // Reached only when the source list is empty and ConvertMultiItems
                            // copied no target entries back. A non-empty source always leaves the
                            // offset at least at the source count.
                            if (nAcertOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpList, ref AdTmpList, ref nAcertOffset, ref nChangedIndex, ContactRecord.Capability.IMAddress, ref dirty, ref oriChanged, ref acContact, lpSearchDefault);
                            }
                            #endregion
                            break;
                        }
                    // Dates are accepted but not converted, so the target's dates stay as they
                    // are.
                    case ContactRecord.Capability.Date:
                        {
                            break;
                        }
                    // Seventeen phone slots, each with its own limit, offset, search label, target
                    // list and source list. Every slot goes through the same lookup,
                    // ConvertMultiItems and ClearMultiItems steps as the address slots.
                    case ContactRecord.Capability.PhoneNumber:
                        {
                            #region 06. Phone Number
                            // One limit per phone slot. For AlririoPIM only home, work, work fax
                            // and cell are 15. Every other slot is 0, so target numbers in those
                            // slots are overwritten or extended but never trimmed or copied back.
                            int nAcTmpMax_Home = -1, nAcTmpMax_Work = -1, nAcTmpMax_FaxHome = -1;
                            int nAcTmpMax_FaxWork = -1, nAcTmpMax_Cell = -1, nAcTmpMax_Pager = -1;
                            int nAcTmpMax_Voice = -1, nAcTmpMax_FaxOnly = -1, nAcTmpMax_Preferred = -1;
                            int nAcTmpMax_Car = -1, nAcTmpMax_TTY = -1, nAcTmpMax_WorkCompany = -1;
                            int nAcTmpMax_Assistant = -1, nAcTmpMax_CallBack = -1, nAcTmpMax_Radio = -1;
                            int nAcTmpMax_Telex = -1, nAcTmpMax_ISDN = -1;
                            switch(acContact.FromApp)
                            {
                                #region Case: AlririoPIM
                                case ContactRecord.FromApplication.AlririoPIM:
                                    {
                                        // A limit of 15 lets ConvertMultiItems trim target entries
                                        // beyond the source count up to index 14, and hand back
                                        // only what lies past that. Example: source [a], target
                                        // [a, b, c]: b and c are removed, and nothing returns to
                                        // the source.
                                        nAcTmpMax_Home = 15;
                                        nAcTmpMax_Work = 15;
                                        nAcTmpMax_FaxHome = 0;

                                        nAcTmpMax_FaxWork = 15;
                                        nAcTmpMax_Cell = 15;
                                        nAcTmpMax_Pager = 0;//contactRecord doesn't support

                                        nAcTmpMax_Voice = 0; //contactRecord doesn't support
                                        nAcTmpMax_FaxOnly = 0;//contactRecord doesn't support
                                        nAcTmpMax_Preferred = 0;//contactRecord doesn't support

                                        nAcTmpMax_Car = 0;//contactRecord doesn't support
                                        nAcTmpMax_TTY = 0;//contactRecord doesn't support
                                        nAcTmpMax_WorkCompany = 0;//contactRecord doesn't support
                                        nAcTmpMax_Assistant = 0;//contactRecord doesn't support
                                        nAcTmpMax_CallBack = 0;//contactRecord doesn't support
                                        nAcTmpMax_Radio = 0;//contactRecord doesn't support
                                        nAcTmpMax_Telex = 0;//contactRecord doesn't support
                                        nAcTmpMax_ISDN = 0;//contactRecord doesn't support
                                        break;
                                    }
                                #endregion
                                #region Case: Outlook2007
                                case ContactRecord.FromApplication.Outlook2007:
                                    {
                                        // Outlook2007 allows two home and three work numbers and
                                        // one of every other kind. Example for work with limit 3:
                                        // source [a], target [a, b, c, d]: index 2 and then index
                                        // 1 are removed, leaving [a, d]. Then d, now at index 1,
                                        // is appended to the source, so both lists end as [a, d].
                                        nAcTmpMax_Home = 2;
                                        nAcTmpMax_Work = 3;
                                        nAcTmpMax_FaxHome = 1;

                                        nAcTmpMax_FaxWork = 1;
                                        nAcTmpMax_Cell = 1;
                                        nAcTmpMax_Pager = 1;

                                        nAcTmpMax_Voice = 1;
                                        nAcTmpMax_FaxOnly = 1;
                                        nAcTmpMax_Preferred = 1;

                                        nAcTmpMax_Car = 1;
                                        nAcTmpMax_TTY = 1;
                                        nAcTmpMax_WorkCompany = 1;
                                        nAcTmpMax_Assistant = 1;
                                        nAcTmpMax_CallBack = 1;
                                        nAcTmpMax_Radio = 1;
                                        nAcTmpMax_Telex = 1;
                                        nAcTmpMax_ISDN = 1;
                                        break;
                                    }
                                #endregion
                                #region Default
                                default:
                                    {
                                        throw new System.NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Android");
                                    }
                                #endregion
                            }
                            // One offset per slot, each tested against 0 after the source loop to
                            // decide whether that slot is cleared.
                            int nAcertHomeOffset = 0, nAcertWorkOffset = 0, nAcertFaxHomeOffset = 0;
                            int nAcertFaxWorkOffset = 0, nAcertCellOffset = 0, nAcertPagerOffset = 0;
                            int nAcertVoiceOffset = 0, nAcertFaxOnlyOffset = 0, nAcertPreferredOffset = 0;
                            int nAcertCarOffset = 0, nAcertTTYOffset = 0, nAcertWorkCompanyOffset = 0;
                            int nAcertAssistantOffset = 0, nAcertCallBackOffset = 0, nAcertRadioOffset = 0;
                            int nAcertTelexOffset = 0, nAcertISDNOffset = 0;
                            // Home, work and the two fax slots use two-part labels. Most phone
                            // slots are matched by comparing ToString results exactly, so a label
                            // with an extra or missing part does not match. Cellular is the only
                            // phone label matched with Contains.
                            LabelProperty lpSearchHome = new LabelProperty("Personal", "Voice");
                            LabelProperty lpSearchWork = new LabelProperty("Business", "Voice");
                            LabelProperty lpSearchFaxHome = new LabelProperty("Personal", "Fax");
                            LabelProperty lpSearchFaxWork = new LabelProperty("Business", "Fax");
                            LabelProperty lpSearchCell = new LabelProperty("Cellular");
                            LabelProperty lpSearchPager = new LabelProperty("Pager");
                            LabelProperty lpSearchVoice = new LabelProperty("Voice");
                            LabelProperty lpSearchFaxOnly = new LabelProperty("Fax");
                            LabelProperty lpSearchPreferred = new LabelProperty("Preferred");
                            LabelProperty lpSearchCar = new LabelProperty("Car");
                            LabelProperty lpSearchTTY = new LabelProperty("TTY");
                            LabelProperty lpSearchWorkCompany = new LabelProperty("COMPANY");
                            LabelProperty lpSearchAssistant = new LabelProperty("ASSISTANT");
                            LabelProperty lpSearchCallBack = new LabelProperty("CALLBACK");
                            LabelProperty lpSearchRadio = new LabelProperty("RADIO");
                            LabelProperty lpSearchTelex = new LabelProperty("TELEX");
                            LabelProperty lpSearchISDN = new LabelProperty("ISDN");


                            // Target lists per slot. Null means the slot has not yet been found in
                            // the target's labelled map.
                            ArrayList AdTmpHomeList = null, AdTmpWorkList = null, AdTmpVoiceList = null;
                            ArrayList AdTmpFaxHomeList = null, AdTmpFaxWorkList = null;
                            ArrayList AdTmpCellList = null, AdTmpPagerList = null;
                            ArrayList AdTmpFaxOnlyList = null, AdTmpPreferredList = null;
                            ArrayList AdTmpCarList = null, AdTmpTTYList = null, AdTmpWorkCompanyList = null;
                            ArrayList AdTmpAssistantList = null, AdTmpCallBackList = null, AdTmpRadioList = null;
                            ArrayList AdTmpTelexList = null, AdTmpISDNList = null;
                            ArrayList AdCapList = null;
                            // Same gate as for the other capabilities: the target's labelled map
                            // is searched only when it already holds phone numbers and lists the
                            // PhoneNumber capability.
                            if (adContact.PhoneNumbers != null && adContact.PhoneNumbers.Count > 0 &&
                                adContact.Capabilities.ContainsKey(ContactRecord.Capability.PhoneNumber) &&
                                adContact.Capabilities.TryGetValue(ContactRecord.Capability.PhoneNumber, out AdCapList))
                            {
                                //here we must just pick the contents that we have
                                foreach (LabelProperty tmpLabelProperty in AdCapList)
                                {
                                    // Each branch first checks that its slot is still null, so the
                                    // first target label for a slot wins and a repeat moves on to
                                    // the later tests. The test order matters, because a label
                                    // failing one test may still pass a later one, notably the
                                    // Contains test for Cellular.
                                    if (AdTmpHomeList == null && tmpLabelProperty.ToString() == lpSearchHome.ToString() &&
                                        adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                        adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpHomeList))
                                    {
                                    }
                                    else if (AdTmpWorkList == null && tmpLabelProperty.ToString() == lpSearchWork.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpWorkList))
                                    {
                                    }
                                    else if (AdTmpVoiceList == null && tmpLabelProperty.ToString() == lpSearchVoice.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpVoiceList))
                                    {
                                    }
                                    else if (AdTmpCellList == null && tmpLabelProperty.Contains(lpSearchCell) &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpCellList))
                                    {
                                    }
                                    else if (AdTmpFaxHomeList == null && tmpLabelProperty.ToString() == lpSearchFaxHome.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpFaxHomeList))
                                    {
                                    }
                                    else if (AdTmpFaxWorkList == null && tmpLabelProperty.ToString() == lpSearchFaxWork.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpFaxWorkList))
                                    {
                                    }
                                    else if (AdTmpPagerList == null && tmpLabelProperty.ToString() == lpSearchPager.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpPagerList))
                                    {
                                    }
                                    else if (AdTmpPreferredList == null && tmpLabelProperty.ToString() == lpSearchPreferred.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpPreferredList))
                                    {
                                    }
                                    else if (AdTmpCarList == null && tmpLabelProperty.ToString() == lpSearchCar.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpCarList))
                                    {
                                    }
                                    else if (AdTmpFaxOnlyList == null && tmpLabelProperty.ToString() == lpSearchFaxOnly.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpFaxOnlyList))
                                    {
                                    }
                                    else if (AdTmpTTYList == null && tmpLabelProperty.ToString() == lpSearchTTY.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpTTYList))
                                    {
                                    }
                                    else if (AdTmpWorkCompanyList == null && tmpLabelProperty.ToString() == lpSearchWorkCompany.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpWorkCompanyList))
                                    {
                                    }
                                    else if (AdTmpAssistantList == null && tmpLabelProperty.ToString() == lpSearchAssistant.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpAssistantList))
                                    {
                                    }
                                    else if (AdTmpCallBackList == null && tmpLabelProperty.ToString() == lpSearchCallBack.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpCallBackList))
                                    {
                                    }
                                    else if (AdTmpRadioList == null && tmpLabelProperty.ToString() == lpSearchRadio.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpRadioList))
                                    {
                                    }
                                    else if (AdTmpTelexList == null && tmpLabelProperty.ToString() == lpSearchTelex.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                                adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpTelexList))
                                    {
                                    }
                                    else if (AdTmpISDNList == null && tmpLabelProperty.ToString() == lpSearchISDN.ToString() &&
                                                adContact.PhoneNumbers.ContainsKey(tmpLabelProperty))
                                    {
                                        // ISDN is the last slot tested. A target label matching no
                                        // slot is passed over here without logging.
                                        adContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AdTmpISDNList);
                                    }
                                }
                            }

                            // Every slot still null is requested by its search label, so each of
                            // the seventeen slots has had a target lookup before the source is
                            // processed.
                            if (AdTmpHomeList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchHome, out AdTmpHomeList);
                            }
                            if (AdTmpWorkList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchWork, out AdTmpWorkList);
                            }
                            if (AdTmpVoiceList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchVoice, out AdTmpVoiceList);
                            }
                            if (AdTmpFaxHomeList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchFaxHome, out AdTmpFaxHomeList);
                            }
                            if (AdTmpFaxWorkList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchFaxWork, out AdTmpFaxWorkList);
                            }
                            if (AdTmpCellList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchCell, out AdTmpCellList);
                            }
                            if (AdTmpPagerList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchPager, out AdTmpPagerList);
                            }
                            if (AdTmpPreferredList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchPreferred, out AdTmpPreferredList);
                            }
                            if (AdTmpCarList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchCar, out AdTmpCarList);
                            }
                            if (AdTmpFaxOnlyList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchFaxOnly, out AdTmpFaxOnlyList);
                            }
                            if (AdTmpTTYList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchTTY, out AdTmpTTYList);
                            }
                            if (AdTmpWorkCompanyList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchWorkCompany, out AdTmpWorkCompanyList);
                            }
                            if (AdTmpAssistantList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchAssistant, out AdTmpAssistantList);
                            }
                            if (AdTmpCallBackList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchCallBack, out AdTmpCallBackList);
                            }
                            if (AdTmpRadioList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchRadio, out AdTmpRadioList);
                            }
                            if (AdTmpTelexList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchTelex, out AdTmpTelexList);
                            }
                            if (AdTmpISDNList == null)
                            {
                                adContact.GetPhoneNumberList(lpSearchISDN, out AdTmpISDNList);
                            }

                            // Source lists per slot. A slot whose label the source never carries
                            // keeps null and is resolved inside ClearMultiItems.
                            ArrayList AcTmpHomeList = null, AcTmpWorkList = null, AcTmpFaxHomeList = null;
                            ArrayList AcTmpFaxWorkList = null, AcTmpCellList = null, AcTmpPagerList = null;
                            ArrayList AcTmpVoiceList = null, AcTmpFaxOnlyList = null, AcTmpPreferredList = null;
                            ArrayList AcTmpCarList = null, AcTmpTTYList = null, AcTmpWorkCompanyList = null;
                            ArrayList AcTmpAssistantList = null, AcTmpCallBackList = null, AcTmpRadioList = null;
                            ArrayList AcTmpTelexList = null, AcTmpISDNList = null;

                            // Source labels are sorted into slots with the same exact-text rules
                            // and first-wins null guards as the target side. A slot is only
                            // assigned when its list is present in PhoneNumbers; if the lookup
                            // misses, the slot stays null and a later label can still claim it.
                            foreach (LabelProperty tmpLabelProperty in tmpCap.Value)
                            {
                                if (AcTmpHomeList == null && tmpLabelProperty.ToString() == lpSearchHome.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                        acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpHomeList))
                                    {
                                        // Numbers are compared by the Number property alone,
                                        // position by position, and a mismatching entry is
                                        // replaced whole.
                                        ConvertMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax_Home, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpWorkList == null && tmpLabelProperty.ToString() == lpSearchWork.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                         acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpWorkList))
                                    {
                                        ConvertMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAcTmpMax_Work, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpVoiceList == null && tmpLabelProperty.ToString() == lpSearchVoice.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpVoiceList))
                                    {
                                        ConvertMultiItems(ref AcTmpVoiceList, ref AdTmpVoiceList, ref nAcertVoiceOffset, ref nAcTmpMax_Voice, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpCellList == null && tmpLabelProperty.Contains(lpSearchCell))
                                {
                                    // The cell slot uses Contains rather than the exact text test,
                                    // matching how the target side finds its cell list.
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpCellList))
                                    {
                                        ConvertMultiItems(ref AcTmpCellList, ref AdTmpCellList, ref nAcertCellOffset, ref nAcTmpMax_Cell, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpFaxHomeList == null && tmpLabelProperty.ToString() == lpSearchFaxHome.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpFaxHomeList))
                                    {
                                        ConvertMultiItems(ref AcTmpFaxHomeList, ref AdTmpFaxHomeList, ref nAcertFaxHomeOffset, ref nAcTmpMax_FaxHome, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpFaxWorkList == null && tmpLabelProperty.ToString() == lpSearchFaxWork.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpFaxWorkList))
                                    {
                                        ConvertMultiItems(ref AcTmpFaxWorkList, ref AdTmpFaxWorkList, ref nAcertFaxWorkOffset, ref nAcTmpMax_FaxWork, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpPagerList == null && tmpLabelProperty.ToString() == lpSearchPager.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpPagerList))
                                    {
                                        ConvertMultiItems(ref AcTmpPagerList, ref AdTmpPagerList, ref nAcertPagerOffset, ref nAcTmpMax_Pager, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpPreferredList == null && tmpLabelProperty.ToString() == lpSearchPreferred.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpPreferredList))
                                    {
                                        ConvertMultiItems(ref AcTmpPreferredList, ref AdTmpPreferredList, ref nAcertPreferredOffset, ref nAcTmpMax_Preferred, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpCarList == null && tmpLabelProperty.ToString() == lpSearchCar.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpCarList))
                                    {
                                        ConvertMultiItems(ref AcTmpCarList, ref AdTmpCarList, ref nAcertCarOffset, ref nAcTmpMax_Car, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpFaxOnlyList == null && tmpLabelProperty.ToString() == lpSearchFaxOnly.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpFaxOnlyList))
                                    {
                                        ConvertMultiItems(ref AcTmpFaxOnlyList, ref AdTmpFaxOnlyList, ref nAcertFaxOnlyOffset, ref nAcTmpMax_FaxOnly, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpTTYList == null && tmpLabelProperty.ToString() == lpSearchTTY.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpTTYList))
                                    {
                                        ConvertMultiItems(ref AcTmpTTYList, ref AdTmpTTYList, ref nAcertTTYOffset, ref nAcTmpMax_TTY, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpWorkCompanyList == null && tmpLabelProperty.ToString() == lpSearchWorkCompany.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpWorkCompanyList))
                                    {
                                        ConvertMultiItems(ref AcTmpWorkCompanyList, ref AdTmpWorkCompanyList, ref nAcertWorkCompanyOffset, ref nAcTmpMax_WorkCompany, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpAssistantList == null && tmpLabelProperty.ToString() == lpSearchAssistant.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpAssistantList))
                                    {
                                        ConvertMultiItems(ref AcTmpAssistantList, ref AdTmpAssistantList, ref nAcertAssistantOffset, ref nAcTmpMax_Assistant, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpCallBackList == null && tmpLabelProperty.ToString() == lpSearchCallBack.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpCallBackList))
                                    {
                                        ConvertMultiItems(ref AcTmpCallBackList, ref AdTmpCallBackList, ref nAcertCallBackOffset, ref nAcTmpMax_CallBack, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpRadioList == null && tmpLabelProperty.ToString() == lpSearchRadio.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpRadioList))
                                    {
                                        ConvertMultiItems(ref AcTmpRadioList, ref AdTmpRadioList, ref nAcertRadioOffset, ref nAcTmpMax_Radio, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpTelexList == null && tmpLabelProperty.ToString() == lpSearchTelex.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpTelexList))
                                    {
                                        ConvertMultiItems(ref AcTmpTelexList, ref AdTmpTelexList, ref nAcertTelexOffset, ref nAcTmpMax_Telex, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (AcTmpISDNList == null && tmpLabelProperty.ToString() == lpSearchISDN.ToString())
                                {
                                    if (acContact.PhoneNumbers.ContainsKey(tmpLabelProperty) &&
                                          acContact.PhoneNumbers.TryGetValue(tmpLabelProperty, out AcTmpISDNList))
                                    {
                                        ConvertMultiItems(ref AcTmpISDNList, ref AdTmpISDNList, ref nAcertISDNOffset, ref nAcTmpMax_ISDN, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged);
                                    }
                                }
                                else
                                {
                                    // Logged and skipped: a label that matches no slot, or a
                                    // repeat for a slot already filled that passes none of the
                                    // later tests.
                                    TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> invalid label property: " + tmpLabelProperty.ToString());
                                    continue;
                                }
                            }
                            // Slots the source did not fill are cleared. For an AlririoPIM source,
                            // the slots with limit 0 lose nothing and hand nothing back, while
                            // home, work, work fax and cell lose up to 15 entries.
                            if (nAcertHomeOffset == 0)
                            {
                                // Example with limit 15 and 20 target entries: indexes 14 down to
                                // 0 are removed, and the 5 that remain are both kept in the target
                                // and appended to the source.
                                ClearMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax_Home, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchHome);
                            }
                            if (nAcertWorkOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAcTmpMax_Work, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchWork);
                            }
                            if (nAcertVoiceOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpVoiceList, ref AdTmpVoiceList, ref nAcertVoiceOffset, ref nAcTmpMax_Voice, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchVoice);
                            }
                            if (nAcertCellOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpCellList, ref AdTmpCellList, ref nAcertCellOffset, ref nAcTmpMax_Cell, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchCell);
                            }
                            if (nAcertFaxHomeOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpFaxHomeList, ref AdTmpFaxHomeList, ref nAcertFaxHomeOffset, ref nAcTmpMax_FaxHome, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchFaxHome);
                            }
                            if (nAcertFaxWorkOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpFaxWorkList, ref AdTmpFaxWorkList, ref nAcertFaxWorkOffset, ref nAcTmpMax_FaxWork, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchFaxWork);
                            }
                            if (nAcertPagerOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpPagerList, ref AdTmpPagerList, ref nAcertPagerOffset, ref nAcTmpMax_Pager, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchPager);
                            }
                            if (nAcertPreferredOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpPreferredList, ref AdTmpPreferredList, ref nAcertPreferredOffset, ref nAcTmpMax_Preferred, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchPreferred);
                            }
                            if (nAcertCarOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpCarList, ref AdTmpCarList, ref nAcertCarOffset, ref nAcTmpMax_Car, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchCar);
                            }
                            if (nAcertFaxOnlyOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpFaxOnlyList, ref AdTmpFaxOnlyList, ref nAcertFaxOnlyOffset, ref nAcTmpMax_FaxOnly, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchFaxOnly);
                            }
                            if (nAcertTTYOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpTTYList, ref AdTmpTTYList, ref nAcertTTYOffset, ref nAcTmpMax_TTY, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchTTY);
                            }
                            if (nAcertWorkCompanyOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpWorkCompanyList, ref AdTmpWorkCompanyList, ref nAcertWorkCompanyOffset, ref nAcTmpMax_WorkCompany, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchWorkCompany);
                            }
                            if (nAcertAssistantOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpAssistantList, ref AdTmpAssistantList, ref nAcertAssistantOffset, ref nAcTmpMax_Assistant, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchAssistant);
                            }
                            if (nAcertCallBackOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpCallBackList, ref AdTmpCallBackList, ref nAcertCallBackOffset, ref nAcTmpMax_CallBack, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchCallBack);
                            }
                            if (nAcertRadioOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpRadioList, ref AdTmpRadioList, ref nAcertRadioOffset, ref nAcTmpMax_Radio, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchRadio);
                            }
                            if (nAcertTelexOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpTelexList, ref AdTmpTelexList, ref nAcertTelexOffset, ref nAcTmpMax_Telex, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchTelex);
                            }
                            if (nAcertISDNOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpISDNList, ref AdTmpISDNList, ref nAcertISDNOffset, ref nAcTmpMax_ISDN, ContactRecord.Capability.PhoneNumber, ref dirty, ref oriChanged, ref acContact, lpSearchISDN);
                            }

                            #endregion
                            break;
                        }
                    // Photos are rebuilt rather than compared. Unless both sides are empty, the
                    // target set is cleared and refilled from the source's UserTile entries, and
                    // dirty is raised even when the result matches what the target had.
                    case ContactRecord.Capability.Photo:
                        {
                            #region 07. Photo
                            // continue moves on to the next capability of the outer loop, leaving
                            // dirty as it was.
                            if (acContact.Photos.Count == 0 && adContact.Photos.Count == 0)
                            {
                                TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", no Photos" );
                                continue;
                            }
                            if (!dirty)
                            {
                                dirty = true;
                            }

                            // Cleared before the source is read, so if no usable UserTile photo is
                            // found the target ends with no photos.
                            adContact.Photos.Clear();

                            foreach (LabelProperty tmpLabelProperty in tmpCap.Value)
                            {
                                // Only labels containing UserTile are used. Any other photo label
                                // is logged below and skipped.
                                if (tmpLabelProperty.Contains(new LabelProperty("UserTile")))
                                {
                                    // A UserTile label with no photo stored under it on the source
                                    // is logged as empty and contributes nothing.
                                    if (acContact.Photos.ContainsKey(tmpLabelProperty) &&
                                        acContact.Photos.TryGetValue(tmpLabelProperty, out Photo tmpPhoto))
                                    {
                                        // A photo with binary data is added under the source label
                                        // as it is. Only photos without data fall back to their
                                        // URL.
                                        if (tmpPhoto.Value != null && tmpPhoto.Value.Length > 0)
                                        {
                                            //we only can hanlde binary data now
                                            adContact.Photos.Add(tmpLabelProperty, tmpPhoto);
                                        }
                                        else
                                        {
                                            // The fallback needs a non-null Url with a non-empty
                                            // LocalPath; otherwise the photo is logged as invalid
                                            // and left out.
                                            if (null != tmpPhoto.Url &&
                                                false == string.IsNullOrEmpty(tmpPhoto.Url.LocalPath))
                                            {
                                                //here tmpPhoto.Url.LocalPath is im::protocol::tmpPhoto.Url.LocalPath
                                                //here local path is: file:///xxxx
                                                string strFilePath = null;
                                                string strFileCompare = "file:///";
                                                if (tmpPhoto.Url.LocalPath.StartsWith(strFileCompare, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    string strTmp = tmpPhoto.Url.LocalPath.Substring(strFileCompare.Length);
                                                    strFilePath = strTmp;
                                                }
                                                else if ((strFileCompare = "file://") != null && (tmpPhoto.Url.LocalPath.StartsWith(strFileCompare, StringComparison.OrdinalIgnoreCase)))
                                                {
                                                    // The condition reassigns strFileCompare to the
                                                    // two-slash prefix and is true for that reason
                                                    // alone. The StartsWith test after it decides the
                                                    // branch, and Substring then uses the new, shorter
                                                    // length.
                                                    string strTmp = tmpPhoto.Url.LocalPath.Substring(strFileCompare.Length);
                                                    strFilePath = strTmp;
                                                }
                                                else
                                                {
                                                    // A path with neither prefix is passed to
                                                    // Image.FromFile unchanged.
                                                    strFilePath = tmpPhoto.Url.LocalPath;
                                                }
                                                // Stripping a bare prefix leaves nothing, and that
                                                // photo is skipped.
                                                if (string.IsNullOrEmpty(strFilePath))
                                                {
                                                    continue;
                                                }
                                                //here we just save the buffer
                                                PhotoBuilder pdTmp = new PhotoBuilder();
                                                try
                                                {
                                                    // Loading the file and re-encoding it turns a
                                                    // URL-only photo into binary data, so the target
                                                    // holds image bytes rather than a path.
                                                    System.Drawing.Image img = Image.FromFile(strFilePath);
                                                    MemoryStream ms = new MemoryStream();
                                                    // Saving in img.RawFormat keeps the encoding the
                                                    // file was read in rather than converting it.
                                                    img.Save(ms, img.RawFormat);
                                                    pdTmp.Value = ms;
                                                    // The builder is cast to Photo and stored under the
                                                    // source label, as in the binary case.
                                                    adContact.Photos.Add(tmpLabelProperty, (Photo)pdTmp);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any failure to read or encode the file is written
                                                    // to the console, not the log, and the photo is left
                                                    // out. The remaining labels are still processed.
                                                    Console.WriteLine("{0}, failed to save {1} to a photo binary:" + ex.Message, MethodBase.GetCurrentMethod().Name, strFilePath);
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                // A photo with neither binary data nor a usable
                                                // local path is logged and skipped.
                                                TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, "TODO, " + MethodBase.GetCurrentMethod().Name + ", <Photo> invalid photo");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", <Photo> Empty photo");
                                    }
                                }
                                else
                                {
                                    // Labels without UserTile are logged, and none of their photos
                                    // reach the target.
                                    TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", <Photo> invalid label property: " + tmpLabelProperty.ToString());
                                    continue;
                                }
                            }
                            #endregion

                            break;
                        }
                    // Builds a new name for the target from the source's parts, raising dirty for
                    // each part that differs. When the target is an Android record that already
                    // has a formatted name, only the formatted name comes from the source, and the
                    // other parts keep the target's values.
                    case ContactRecord.Capability.Name:
                        {
                            #region 09. Name


                            // The target's current parts are captured first, so any part the rules
                            // below skip keeps its old value in the rebuilt name.
                            string strFormattedName = adContact.DefaultName.Generation;
                            string strGivenName = adContact.DefaultName.GivenName;
                            string strMiddleName = adContact.DefaultName.MiddleName;
                            string strFamilyName = adContact.DefaultName.FamilyName;
                            string strPrefix = adContact.DefaultName.Prefix;
                            string strSuffix = adContact.DefaultName.Suffix;
                            string strNickname = adContact.DefaultName.Nickname;
                            string strFn = adContact.DefaultName.FormattedName;
                            // The formatted name is always taken from the source. It is compared
                            // as plain strings, so null and empty count as different.
                            if (strFn != acContact.DefaultName.FormattedName && !dirty)
                            {
                                dirty = true;
                            }
                            strFormattedName = acContact.DefaultName.FormattedName;
                            // Example: a target with FromApp Android and a non-empty formatted
                            // name skips the detail block. A target with an empty formatted name,
                            // or from another application, takes every part from the source.
                            bool bSkipDetail = ContactRecord.FromApplication.Android == adContact.FromApp &&
                                false == string.IsNullOrEmpty(adContact.DefaultName.FormattedName);
                            if (!bSkipDetail)
                            {
                                // Each part follows the same pattern: raise dirty on a difference,
                                // then take the source's value regardless.
                                if (strGivenName != acContact.DefaultName.GivenName && !dirty)
                                {
                                    dirty = true;
                                }
                                strGivenName = acContact.DefaultName.GivenName;
                                if (strFamilyName != acContact.DefaultName.FamilyName && !dirty)
                                {
                                    dirty = true;
                                }
                                strFamilyName = acContact.DefaultName.FamilyName;
                                if (strMiddleName != acContact.DefaultName.MiddleName && !dirty)
                                {
                                    dirty = true;
                                }
                                strMiddleName = acContact.DefaultName.MiddleName;
                                if (strPrefix != acContact.DefaultName.Prefix && !dirty)
                                {
                                    dirty = true;
                                }
                                strPrefix = acContact.DefaultName.Prefix;
                                // The suffix is still copied for AlririoPIM sources, but a
                                // difference alone does not mark the target dirty.
                                if (ContactRecord.FromApplication.AlririoPIM != acContact.FromApp)
                                {
                                    if (strSuffix != acContact.DefaultName.Suffix && !dirty)
                                    {
                                        dirty = true;
                                    }
                                }
                                strSuffix = acContact.DefaultName.Suffix;
                                //1. android version, nickname just have one "contactRecord.DefaultName.Nickname" that means nickname + contactRecord.NickNameList[0]
                                //2. twitter need a search.
                                //3. sina need a search.
                                //4. facebook no nickname.
                                if (ContactRecord.FromApplication.Android2_1 == adContact.FromApp)
                                {
                                    //As the state shown, contactRecord.DefaultName.Nickname is belong to nickname's owner,
                                    //and android's Nickname is belong to contactRecord has. 
                                    //So we just temp modified the nickname. Actually this is a little issue.
                                    if (string.IsNullOrEmpty(acContact.DefaultName.Nickname))
                                    {
                                        // Android2_1 target with no nickname on the source. If the
                                        // target has a nickname, it is either cleared or replaced
                                        // by the first entry of the target's NicknameList. If the
                                        // target has none either, strNickname keeps the target's
                                        // value.
                                        if (false == string.IsNullOrEmpty(adContact.DefaultName.Nickname))
                                        {
                                            // There is no list entry to promote, so the target's
                                            // nickname is dropped.
                                            if (adContact.NicknameList.Count == 0)
                                            {
                                                strNickname = string.Empty;
                                                if (!dirty)
                                                    dirty = true;
                                            }
                                            else if (adContact.NicknameList.Count > 0)
                                            {
                                                // The first list entry becomes the nickname and is
                                                // removed from the target's list. Example:
                                                // NicknameList [n1, n2] gives nickname n1 and leaves
                                                // [n2].
                                                strNickname = adContact.NicknameList[0];
                                                adContact.NicknameList.RemoveAt(0);
                                                if (!dirty)
                                                    dirty = true;
                                                // The same nickname is put into a new name built
                                                // from the source's parts. That name is assigned
                                                // through NewContactRecord, which is set from
                                                // acContact, and oriChanged records that the source
                                                // side was rewritten.
                                                ContactRecord NewContactRecord = acContact;
                                                NewContactRecord.DefaultName = (Name)new NameBuilder
                                                {
                                                    FormattedName = acContact.DefaultName.FormattedName,
                                                    FamilyName = acContact.DefaultName.FamilyName,
                                                    GivenName = acContact.DefaultName.GivenName,
                                                    MiddleName = acContact.DefaultName.MiddleName,
                                                    Prefix = acContact.DefaultName.Prefix,
                                                    Suffix = acContact.DefaultName.Suffix,
                                                    Nickname = strNickname
                                                };
                                                if (!oriChanged)
                                                    oriChanged = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The source has a nickname, so it replaces the target's,
                                        // and any difference marks the target dirty.
                                        if (adContact.DefaultName.Nickname != acContact.DefaultName.Nickname && !dirty)
                                            dirty = true;
                                        strNickname = acContact.DefaultName.Nickname;
                                    }

                                }
                                else
                                {
                                    // Targets from any other application simply take the source
                                    // nickname.
                                    if (adContact.DefaultName.Nickname != acContact.DefaultName.Nickname && !dirty)
                                        dirty = true;
                                    strNickname = acContact.DefaultName.Nickname;
                                }
                            }

                            // All seven parts are written as a fresh Name even when nothing
                            // differed; only dirty tells whether anything changed.
                            NameBuilder newNameCard = new NameBuilder();
                            newNameCard.FormattedName = strFormattedName;
                            newNameCard.FamilyName = strFamilyName;
                            newNameCard.GivenName = strGivenName;
                            newNameCard.MiddleName = strMiddleName;
                            newNameCard.Prefix = strPrefix;
                            newNameCard.Suffix = strSuffix;
                            newNameCard.Nickname = strNickname;
                            // The new name is assigned through NewContactRecord2, which is set
                            // from adContact.
                            ContactRecord NewContactRecord2 = adContact;
                            NewContactRecord2.DefaultName = (Name)newNameCard;

                            #endregion
                            break;
                        }
                    // Notes use one list per side under DefaultNotes and a single limit of 1 for
                    // both supported applications, so at most the first note is trimmed or handed
                    // back.
                    case ContactRecord.Capability.Notes:
                        {
                            #region 10. Notes
                            int nAcTmpMax = -1;
                            // The AlririoPIM label has no body of its own and shares the
                            // Outlook2007 block, so both get the same limit.
                            switch(acContact.FromApp)
                            {
                                #region Case: AlririoPIM
                                case ContactRecord.FromApplication.AlririoPIM:
                                #endregion
                                #region Case: Outlook2007
                                case ContactRecord.FromApplication.Outlook2007:
                                    {
                                        nAcTmpMax = 1;
                                        break;
                                    }
                                #endregion
                                #region Default
                                default:
                                    {
                                        throw new System.NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Android");
                                    }
                                #endregion
                            }
                            int nAcertOffset = 0;
                            ArrayList AcTmpList = null;
                            ArrayList AdTmpList = null;
                            LabelProperty lpSearchDefault = new LabelProperty("DefaultNotes");
                            // As with IM, the capability's label list is not consulted; both lists
                            // come straight from GetNotesList.
                            acContact.GetNotesList(lpSearchDefault, out AcTmpList);
                            adContact.GetNotesList(lpSearchDefault, out AdTmpList);
                            // Empty notes are stripped from the source before comparing, checked
                            // only from index nAcTmpMax - 1 down to 0, so an empty first note
                            // counts as no note. Example: source [""] and target ["hi"]: the
                            // source becomes empty, ConvertMultiItems removes "hi", the offset
                            // stays 0, and ClearMultiItems finds nothing left.
                            if (AcTmpList.Count > 0)
                            {
                                for (int tmpIndex = nAcTmpMax - 1; tmpIndex >= 0; tmpIndex--)
                                {
                                    if (string.IsNullOrEmpty((string)AcTmpList[tmpIndex]))
                                    {
                                        AcTmpList.RemoveAt(tmpIndex);
                                    }
                                }
                            }
                            // Notes are compared as plain strings with the limit of 1 for both
                            // trimming and copy-back.
                            ConvertMultiItems(ref AcTmpList, ref AdTmpList, ref nAcertOffset, ref nAcTmpMax, ContactRecord.Capability.Notes, ref dirty, ref oriChanged);
                            // Reached when the source has no notes left after stripping and
                            // nothing was handed back.
                            if (nAcertOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpList, ref AdTmpList, ref nAcertOffset, ref nAcTmpMax, ContactRecord.Capability.Notes, ref dirty, ref oriChanged, ref acContact, lpSearchDefault);
                            }

                            #endregion
                            break;
                        }
                    // Mailer entries are accepted but not converted.
                    case ContactRecord.Capability.Mailer:
                        {
                            break;
                        }
                    // Only the first position on each side is considered, and only its Company and
                    // JobTitle decide equality.
                    case ContactRecord.Capability.Position:
                        {
                            #region 13. Position
                            //Orgnazation , Title
                            acContact.GetPositionList(null, out ArrayList acList);
                            adContact.GetPositionList(null, out ArrayList adList);
                            // The lists come from GetPositionList with a null label. If either
                            // side yields null, the whole capability is skipped.
                            if (acList == null || adList == null)
                            {
                                continue;
                            }
                            // isNull marks a source with no usable position: an empty list, or a
                            // first entry with neither company nor job title.
                            bool isNull = false;
                            if (acList.Count == 0) //just delete all information
                            {
                                isNull = true;
                            }
                            else if (acList.Count >= 1)
                            {
                                if (string.IsNullOrEmpty(((Position)acList[0]).Company) &&
                                    string.IsNullOrEmpty(((Position)acList[0]).JobTitle))
                                {
                                    isNull = true;
                                }
                            }
                            if (isNull)
                            {
                                // The target's first position is removed to mirror the empty
                                // source. If the target had a second one, it moves to index 0 and
                                // is handed back below.
                                if (adList.Count > 0)
                                {
                                    adList.RemoveAt(0);
                                    if (!dirty)
                                    {
                                        dirty = true;
                                    }
                                }
                                // Nothing is left to hand back, so the capability is done.
                                if (adList.Count <= 0)
                                {
                                    continue;
                                }
                                // A blank source entry keeps its other fields and takes company
                                // and job title from the remaining target position; an empty
                                // source list gets that position added. Example: source [], target
                                // [P1, P2]: P1 is removed, P2 is added to the source, and
                                // oriChanged is raised.
                                if (acList.Count > 0)
                                {
                                    PositionBuilder newPb = new PositionBuilder((Position)acList[0]);
                                    newPb.Company = ((Position)adList[0]).Company;
                                    newPb.JobTitle = ((Position)adList[0]).JobTitle;
                                    acList[0] = newPb.ToPosition();
                                }
                                else
                                {
                                    acList.Add(adList[0]);
                                }
                                if (!oriChanged)
                                {
                                    oriChanged = true;
                                }
                            }
                            else
                            {
                                // The source has data, so its first position, rebuilt through
                                // PositionBuilder, replaces or becomes the target's first.
                                PositionBuilder oriPb = new PositionBuilder((Position)acList[0]);
                                if (adList.Count > 0)
                                {
                                    // dirty reflects only company and job title, but the
                                    // assignment below replaces the whole target entry, so its
                                    // other fields follow the source even when dirty stays false.
                                    if (((Position)adList[0]).Company != ((Position)acList[0]).Company ||
                                        ((Position)adList[0]).JobTitle != ((Position)acList[0]).JobTitle)
                                    {
                                        if (!dirty)
                                        {
                                            dirty = true;
                                        }
                                    }
                                    adList[0] = oriPb.ToPosition();
                                }
                                else
                                {
                                    if (!dirty)
                                    {
                                        dirty = true;
                                    }
                                    adList.Add(oriPb.ToPosition());
                                }

                            }
                            #endregion
                            break;
                        }
                    // Home and work web addresses are matched against Personal and Business with
                    // Contains and follow the address scheme with two slots. The limits are 15 for
                    // AlririoPIM and 1 for Outlook2007.
                    case ContactRecord.Capability.Url:
                        {
                            #region 16. Url
                            //here we support home and work two different url, but actually alririo PIM sync page(need login status)
                            //    just support one. so we donot compare the result. Note: here should be one issue.
                            int nAcTmpMax_Home = -1;
                            int nAcTmpMax_Work = -1;
                            switch(acContact.FromApp)
                            {
                                #region Case: AlririoPIM
                                case ContactRecord.FromApplication.AlririoPIM:
                                    {
                                        nAcTmpMax_Home = 15;
                                        nAcTmpMax_Work = 15;
                                        break;
                                    }
                                #endregion
                                #region Case: Outlook2007
                                case ContactRecord.FromApplication.Outlook2007:
                                    {
                                        nAcTmpMax_Home = 1;
                                        nAcTmpMax_Work = 1;
                                        break;
                                    }
                                #endregion
                                #region Default
                                default:
                                    {
                                        throw new System.NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Android");
                                    }
                                #endregion
                            }
                            // Offsets for the two slots, tested against 0 after the source loop.
                            int nAcertHomeOffset = 0;
                            int nAcertWorkOffset = 0;
                            LabelProperty lpSearchHome = new LabelProperty("Personal");
                            LabelProperty lpSearchWork = new LabelProperty("Business");
                            ArrayList AdTmpHomeList = null;
                            ArrayList AdTmpWorkList = null;
                            ArrayList AdCapList = null;
                            // Target URLs are looked up by label only when the target already has
                            // URLs and lists the Url capability. A later match for the same slot
                            // replaces an earlier one.
                            if (adContact.Urls != null && adContact.Urls.Count > 0 &&
                                adContact.Capabilities.ContainsKey(ContactRecord.Capability.Url) &&
                                adContact.Capabilities.TryGetValue(ContactRecord.Capability.Url, out AdCapList))
                            {
                                //here we must just pick the contents that we have
                                foreach (LabelProperty tmpLabelProperty in AdCapList)
                                {
                                    if (tmpLabelProperty.Contains(lpSearchHome) &&
                                        adContact.Urls.ContainsKey(tmpLabelProperty) &&
                                        adContact.Urls.TryGetValue(tmpLabelProperty, out AdTmpHomeList))
                                    {
                                    }
                                    else if (tmpLabelProperty.Contains(lpSearchWork) &&
                                                adContact.Urls.ContainsKey(tmpLabelProperty) &&
                                                adContact.Urls.TryGetValue(tmpLabelProperty, out AdTmpWorkList))
                                    {
                                    }
                                }
                            }

                            // Slots not found in the target map are fetched with GetUrlList by
                            // their plain label.
                            if (AdTmpHomeList == null)
                            {
                                adContact.GetUrlList(lpSearchHome, out AdTmpHomeList);
                            }
                            if (AdTmpWorkList == null)
                            {
                                adContact.GetUrlList(lpSearchWork, out AdTmpWorkList);
                            }

                            ArrayList AcTmpHomeList = null;
                            ArrayList AcTmpWorkList = null;
                            // Source labels other than home or work are logged and skipped. URLs
                            // are compared as plain strings in ConvertMultiItems.
                            foreach (LabelProperty tmpLabelProperty in tmpCap.Value)
                            {
                                if (tmpLabelProperty.Contains(lpSearchHome))
                                {
                                    if (acContact.Urls.ContainsKey(tmpLabelProperty) &&
                                        acContact.Urls.TryGetValue(tmpLabelProperty, out AcTmpHomeList))
                                    {
                                        ConvertMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax_Home, ContactRecord.Capability.Url, ref dirty, ref oriChanged);
                                    }
                                }
                                else if (tmpLabelProperty.Contains(lpSearchWork))
                                {
                                    if (acContact.Urls.ContainsKey(tmpLabelProperty) &&
                                         acContact.Urls.TryGetValue(tmpLabelProperty, out AcTmpWorkList))
                                    {
                                        ConvertMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAcTmpMax_Work, ContactRecord.Capability.Url, ref dirty, ref oriChanged);
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", <Url> invalid label property: " + tmpLabelProperty.ToString());
                                    continue;
                                }
                            }
                            // A slot the source left empty is cleared. With limit 15, up to 15
                            // target URLs are removed, and any beyond that stay in the target and
                            // are also appended to the source.
                            if (nAcertHomeOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpHomeList, ref AdTmpHomeList, ref nAcertHomeOffset, ref nAcTmpMax_Home, ContactRecord.Capability.Url, ref dirty, ref oriChanged, ref acContact, lpSearchHome);
                            }
                            if (nAcertWorkOffset == 0)
                            {
                                ClearMultiItems(ref AcTmpWorkList, ref AdTmpWorkList, ref nAcertWorkOffset, ref nAcTmpMax_Work, ContactRecord.Capability.Url, ref dirty, ref oriChanged, ref acContact, lpSearchWork);
                            }
                            #endregion
                            break;
                        }
                    // These stacked labels share the default body: these keys and any other are
                    // logged as invalid and ignored.
                    case ContactRecord.Capability.Gender:
                    case ContactRecord.Capability.Certificate:
                    case ContactRecord.Capability.Revision:
                    default:
                        TelriRen.Log.WriteLog("ConvertAndroidContact", Level.Level1, MethodBase.GetCurrentMethod().Name + ", invalid key: " + tmpCap.Key.ToString());
                        break;
                }
            }

            // Reached after every capability, whether or not anything changed; callers read dirty
            // and oriChanged for that.
            return true;
        }

        /// <summary>
        /// Aligns the target list with the source by position. Entries are compared index by index
        /// using a per-type key and overwritten in the target when they differ, and extra source
        /// entries are appended. When the target is longer, its entries past the source count are
        /// trimmed up to the limit, and what lies beyond is copied back to the source. nTmp returns
        /// where processing stopped, and callers test it against 0. Throws for any capability other
        /// than the six list types handled.
        /// </summary>
        private static void ConvertMultiItems(ref ArrayList acTmpList, ref ArrayList adTmpList, ref int nTmp, ref int nMaxTmp, ContactRecord.Capability enumType, ref bool dirty, ref bool oriChanged)
        {
            // The source is at least as long as the target, so no trimming is needed and the limit
            // plays no part in this branch.
            if (acTmpList.Count >= adTmpList.Count)
            {
                // Example for phone numbers: source [a, b, c], target [a, x]: index 0 matches, x
                // is replaced by b, c is appended, and nTmp ends at 3.
                for (nTmp = 0; nTmp < adTmpList.Count; ++nTmp)
                {
                    bool IsEquals = false;
                    #region Multi-items convert
                    // The type switch runs once per index, so with an empty target this branch
                    // never reaches it and an unsupported type does not throw here.
                    switch(enumType)
                    {
                        case ContactRecord.Capability.EmailAddress:
                        {
                            IsEquals = ((EmailAddress)adTmpList[nTmp]).Address == ((EmailAddress)acTmpList[nTmp]).Address;
                            break;
                        }
                        case ContactRecord.Capability.PhysicalAddress:
                            {
                                // Uses the == operator of PhysicalAddress, so what counts as equal
                                // is decided by that type.
                                IsEquals = (PhysicalAddress)adTmpList[nTmp] == (PhysicalAddress)acTmpList[nTmp]; //just compare the address, fixed in 2010.12.17.
                                break;
                            }
                        case ContactRecord.Capability.PhoneNumber:
                            {
                                IsEquals = ((PhoneNumber)adTmpList[nTmp]).Number == ((PhoneNumber)acTmpList[nTmp]).Number;   //phone number, actually should be uri
                                break;
                            }
                        case ContactRecord.Capability.IMAddress:
                            {
                                // Both handle and protocol must match for the entry to be kept.
                                IsEquals = ((IMAddress)adTmpList[nTmp]).Handle == ((IMAddress)acTmpList[nTmp]).Handle &&
                                                     ((IMAddress)adTmpList[nTmp]).Protocol == ((IMAddress)acTmpList[nTmp]).Protocol; //handle and protocol
                                break;
                            }
                        case ContactRecord.Capability.Url:
                            {
                                // Urls and Notes compare as strings with ==, which is an ordinal,
                                // case-sensitive comparison.
                                IsEquals = (string)adTmpList[nTmp] == (string)acTmpList[nTmp];
                                break;
                            }
                        case ContactRecord.Capability.Notes:
                            {
                                IsEquals = (string)adTmpList[nTmp] == (string)acTmpList[nTmp];
                                break;
                            }
                        default:
                            {
                                throw new System.NotImplementedException("Non-Supported Type:" + enumType.ToString("G"));
                            }
                    }

                    // On a difference, the whole source entry is stored in the target slot, so
                    // fields outside the compared key are replaced too.
                    if(false == IsEquals)
                    {
                        if (!dirty)
                            dirty = true;
                        adTmpList[nTmp] = acTmpList[nTmp];
                    }

                    #endregion
                }

                // nTmp equals the target's old length here. Every remaining source entry is
                // appended, and nTmp ends equal to the source count.
                while (nTmp < acTmpList.Count)
                {
                    if (!dirty)
                        dirty = true;
                    adTmpList.Add(acTmpList[nTmp]);
                    nTmp++;

                }
            }
            else
            {
                #region Multi-items convert
                // The target is longer than the source. The first source-count entries are
                // compared and overwritten per type as above, and nTmp ends at the source count.
                // The switch runs even for an empty source, so an unsupported type throws here.
                switch(enumType)
                {
                    case ContactRecord.Capability.EmailAddress:
                        {
                            for (nTmp = 0; nTmp < acTmpList.Count; ++nTmp)
                            {
                                if (((EmailAddress)adTmpList[nTmp]).Address != ((EmailAddress)acTmpList[nTmp]).Address)
                                {
                                    if (!dirty)
                                        dirty = true;
                                    adTmpList[nTmp] = acTmpList[nTmp];
                                }
                            }
                            break;
                        }
                    case ContactRecord.Capability.PhysicalAddress:
                        {
                            for (nTmp = 0; nTmp < acTmpList.Count; ++nTmp)
                            {
                                if ((PhysicalAddress)adTmpList[nTmp] != (PhysicalAddress)acTmpList[nTmp])
                                {
                                    if (!dirty)
                                        dirty = true;
                                    adTmpList[nTmp] = acTmpList[nTmp];
                                }
                            }
                            break;
                        }
                    case ContactRecord.Capability.PhoneNumber:
                        {
                            for (nTmp = 0; nTmp < acTmpList.Count; ++nTmp)
                            {
                                if (((PhoneNumber)adTmpList[nTmp]).Number != ((PhoneNumber)acTmpList[nTmp]).Number)
                                {
                                    if (!dirty)
                                        dirty = true;
                                    adTmpList[nTmp] = acTmpList[nTmp];
                                }
                            }
                            break;
                        }
                    case ContactRecord.Capability.IMAddress:
                        {
                            for (nTmp = 0; nTmp < acTmpList.Count; ++nTmp)
                            {
                                if (((IMAddress)adTmpList[nTmp]).Handle != ((IMAddress)acTmpList[nTmp]).Handle ||
                                     ((IMAddress)adTmpList[nTmp]).Protocol != ((IMAddress)acTmpList[nTmp]).Protocol)
                                {
                                    if (!dirty)
                                        dirty = true;
                                    adTmpList[nTmp] = acTmpList[nTmp];
                                }
                            }
                            break;
                        }
                    case ContactRecord.Capability.Url:
                        {
                            for (nTmp = 0; nTmp < acTmpList.Count; ++nTmp)
                            {
                                if (((string)adTmpList[nTmp] != (string)acTmpList[nTmp]))
                                {
                                    if (!dirty)
                                        dirty = true;
                                    adTmpList[nTmp] = acTmpList[nTmp];
                                }
                            }
                            break;
                        }
                    case ContactRecord.Capability.Notes:
                        {
                            for (nTmp = 0; nTmp < acTmpList.Count; ++nTmp)
                            {
                                if (((string)adTmpList[nTmp] != (string)acTmpList[nTmp]))
                                {
                                    if (!dirty)
                                        dirty = true;
                                    adTmpList[nTmp] = acTmpList[nTmp];
                                }
                            }
                            break;
                        }
                    default:
                    {
                        throw new System.NotImplementedException("Non-Supported Type:" + enumType.ToString("G"));
                    }
                }

                #endregion

                // Trimming and copy-back only happen when the source has fewer entries than the
                // limit. With a limit of 0, or a source already at the limit, the target's extra
                // entries stay in place.
                if (acTmpList.Count < nMaxTmp)
                {
                    // Removes target indexes from the smaller of limit - 1 and the last index down
                    // to the source count, highest first so lower indexes do not shift. Example:
                    // limit 2, source [a], target [a, b, c]: only index 1 goes, giving [a, c].
                    for (int nRemove = (nMaxTmp - 1 < adTmpList.Count) ? nMaxTmp - 1 : adTmpList.Count - 1; nRemove >= acTmpList.Count; --nRemove)
                    {
                        if (!dirty)
                            dirty = true;
                        adTmpList.RemoveAt(nRemove);
                    }



                    // Entries that slid down from past the limit now sit at indexes from nTmp up
                    // to limit - 1, and are appended to the source. Continuing the example, c is
                    // now at index 1 and is appended, so the source becomes [a, c] and nTmp ends
                    // at 2.
                    if (adTmpList.Count > nTmp)
                    {
                        for (int nTmp2 = (nMaxTmp - 1 <= adTmpList.Count - 1) ? nMaxTmp - 1 : adTmpList.Count - 1; nTmp <= nTmp2; nTmp++)
                        {
                            acTmpList.Add(adTmpList[nTmp]);
                            if (!oriChanged)
                                oriChanged = true;//just only one place to desire this.
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Handles a slot the source filled with nothing. It removes the target's first entries up
        /// to the limit, and fetches the source list from acContact by label if the caller had
        /// none. It then appends to the source any target entries still at indexes from nTmp up to
        /// limit - 1. Callers pass nTmp as 0, so the copy starts at the front of what remains.
        /// </summary>
        private static void ClearMultiItems(ref ArrayList acTmpList, ref ArrayList adTmpList, ref int nTmp, ref int nMaxTmp, ContactRecord.Capability enumType, ref bool dirty, ref bool oriChanged, ref ContactRecord acContact, LabelProperty TmpLabel)
        {
            // Starts at the smaller of limit - 1 and the last index and walks down to 0, so the
            // first min(limit, count) entries go. A limit of 0 starts at -1 and removes nothing.
            // Example: limit 1 turns target [x, y] into [y].
            for (int tmpIndex = (nMaxTmp - 1 < adTmpList.Count) ? nMaxTmp - 1 : adTmpList.Count - 1; tmpIndex >= 0 && tmpIndex < adTmpList.Count; --tmpIndex)
            {
                if (!dirty)
                    dirty = true;
                adTmpList.RemoveAt(tmpIndex);
            }
            //there are no msg in ad
            if (null == acTmpList)
            {
                // Only the six list capabilities have a lookup. Any other type throws after the
                // removals above have already happened.
                switch(enumType)
                {
                    case ContactRecord.Capability.EmailAddress:
                        {
                            acContact.GetEmailAddressList(TmpLabel, out acTmpList);
                            break;
                        }
                    case ContactRecord.Capability.PhoneNumber:
                        {
                            acContact.GetPhoneNumberList(TmpLabel, out acTmpList);
                            break;
                        }
                    case ContactRecord.Capability.PhysicalAddress:
                        {
                            acContact.GetPhysicalAddressList(TmpLabel, out acTmpList);
                            break;
                        }
                    case ContactRecord.Capability.IMAddress:
                        {
                            acContact.GetIMAddressList(TmpLabel, out acTmpList);
                            break;
                        }
                    case ContactRecord.Capability.Url:
                        {
                            acContact.GetUrlList(TmpLabel, out acTmpList);
                            break;
                        }
                    case ContactRecord.Capability.Notes:
                        {
                            acContact.GetNotesList(TmpLabel, out acTmpList);
                            break;
                        }
                    default:
                    {
                        throw new System.NotImplementedException("Non-Supported Type:" + enumType.ToString("G"));
                    }
                }
            }

            // Copies the remaining target entries at indexes nTmp through the smaller of limit - 1
            // and the last index. Continuing the example, y is appended to the source and
            // oriChanged is raised, while y also stays in the target. A limit of 0 makes the end
            // index -1, so nothing is copied.
            if (adTmpList.Count > nTmp)
            {
                for (int nTmp2 = (nMaxTmp - 1 <= adTmpList.Count - 1) ? nMaxTmp - 1 : adTmpList.Count - 1; nTmp <= nTmp2; nTmp++)
                {
                    acTmpList.Add(adTmpList[nTmp]);
                    if (!oriChanged)
                        oriChanged = true;
                }
            }
        }

    }
}
