/*
 * Maps a "$"-separated string of normal exchange ids to the list of segment codes used for
 * lookups, and turns blank strings into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FT.TradingBL;

namespace RestBL.Common
{
    public static class RestCommonMethods
    {
        //For User Specific Lookup
        //using tis method , the exchanges formatted at FinUserValidation of IBT, will be extracted and formatted
        //into mapped segments, which will be used at Look Up function to fetch data.

        public static List<int> MappedExchgAllowedForLookUp(string _AllowedExchange)
        {
            // Null or "" gives an empty list; the checks below test membership only, so output
            // order follows the checks, not the input: "7$2" gives [2, 1, 64, 128].
            List<int> iRetList = new List<int>();
            if (_AllowedExchange != null && _AllowedExchange!="")
            {
                string[] split_list = _AllowedExchange.Split(new Char[] { '$' });

                Dictionary<int, string> tmpdic = new Dictionary<int, string>();
                for(int i=0;i<split_list.Length;i++)
                {
                    // There is no try here: an empty piece such as one left by a trailing "$", or
                    // a non-numeric or out-of-range id, makes Convert.ToInt16 throw, and a
                    // repeated id makes Dictionary.Add throw, straight to the caller.
                    tmpdic.Add(Convert.ToInt16(split_list[i]), split_list[i]);
                }

                // Example "2$4": id 2 adds 2 and 1, id 4 adds 4 and 8, and nothing else matches,
                // giving [2, 1, 4, 8]; id 1 alone adds only 1.
                if (tmpdic.ContainsKey(2))
                {
                    //NSECM and NSEWDM Normal are same exchanges
                    iRetList.Add(2);
                    iRetList.Add(1);
                }
                else if (tmpdic.ContainsKey(1))
                    iRetList.Add(1);

                // Id 3 adds only 8 when 4 is absent; with 4 present, both 4 and 8 are added and 3
                // is ignored.
                if (tmpdic.ContainsKey(4))
                {
                    //NSEFO and NSEWDM Derivative are same exchanges
                    iRetList.Add(4);
                    iRetList.Add(8);
                }
                else if (tmpdic.ContainsKey(3))
                    iRetList.Add(8);

                // Ids 16, 15 and 12 are exclusive in that order; 11 counts only beside 16 or 15,
                // so "15$11" gives [512, 1024] while "12$11" gives [1025].
                if (tmpdic.ContainsKey(16))
                {
                    //NSECD
                    iRetList.Add(4096);
                    iRetList.Add(512);

                    if (tmpdic.ContainsKey(11))
                        iRetList.Add(1024);

                }
                else if (tmpdic.ContainsKey(15))
                {
                    iRetList.Add(512);

                    if (tmpdic.ContainsKey(11))
                        iRetList.Add(1024);

                } else if (tmpdic.ContainsKey(12))
                {
                    iRetList.Add(1025);

                }

                // From here on, each id is checked on its own and adds fixed codes, so several of
                // them can contribute together.
                if (tmpdic.ContainsKey(5))
                {
                    //BSEFO and BSEWEDM Derivative are same exchanges
                    iRetList.Add(16);
                    iRetList.Add(32);
                }

                if (tmpdic.ContainsKey(7))
                {
                    //BSE Cash and BAWEDM Normal are same exchanges
                    iRetList.Add(64);
                    iRetList.Add(128);
                }

                if (tmpdic.ContainsKey(13))
                {
                    iRetList.Add(2048);
                    iRetList.Add(2049);
                }
                if (tmpdic.ContainsKey(38))
                {
                    iRetList.Add(268435456);
                    iRetList.Add(268435457);
                }
                if (tmpdic.ContainsKey(33))
                {
                    iRetList.Add(536870912);
                }

                if (tmpdic.ContainsKey(18))
                {
                    iRetList.Add(16384);
                }

                if (tmpdic.ContainsKey(19))
                {
                    iRetList.Add(32768);
                }
                if (tmpdic.ContainsKey(20))
                {
                    iRetList.Add(32769);
                }
                if (tmpdic.ContainsKey(26))
                {
                    iRetList.Add(262145);
                }
                if (tmpdic.ContainsKey(25))
                {
                    iRetList.Add(262144);
                }
                if (tmpdic.ContainsKey(40))
                {
                    iRetList.Add(16385);
                }
                if (tmpdic.ContainsKey(34))
                {
                    iRetList.Add(8388608);
                }



            }

            return iRetList;
        }

        public static string CheckNull(string sValue)
        {
            // Null or "" becomes null and anything else is trimmed; the blank test runs before
            // Trim, so "  " comes back as "", not null.
            sValue = (sValue == null || sValue == "") ? null : sValue.Trim();
            return sValue;
        }
    }
}
