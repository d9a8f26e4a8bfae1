/*
 * Picks the variant of a text that applies to the channel of the account's last login. The text is
 * split on "||" into fields. A field of the form "a,b::value" applies to each listed channel. A
 * field without "::" is the default, and a field with more than one "::" is dropped. Filter
 * returns the value for the cached channel, otherwise the default, otherwise null.
 */
using System;
using System.Collections.Generic;

namespace CS
{
    public class ChanneledText
    {
        public static String[] FieldSeparator = { "||" };
        public static String[] PairSeparator = { "::" };
        public static String[] ChannelSeparator = { "," };

        public ChanneledText()
        {
            
        }

        public static String Filter(String text)
        {
            Dictionary<String, String> pairs = new Dictionary<String, String>();
            // Example: "Hi||ios,web::Hello" gives the pairs ""→"Hi", "ios"→"Hello" and
            // "web"→"Hello". A player on "web" gets "Hello", and any other channel gets "Hi".
            String[] fields = text.Split(FieldSeparator, StringSplitOptions.None);
            foreach (String field in fields)
            {
                String[] pair = field.Split(PairSeparator, StringSplitOptions.None);
                if (pair.Length == 1)
                {
                    // A second default field, or the same channel repeated, is ignored; the
                    // first entry for a key is kept.
                    if (!pairs.ContainsKey(String.Empty))
                        pairs.Add(String.Empty, pair[0]);
                }
                else if (pair.Length == 2)
                {
                    String[] channels = pair[0].Split(ChannelSeparator, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String channel in channels)
                    {
                        if (!pairs.ContainsKey(channel))
                            pairs.Add(channel, pair[1]);
                    }
                }
            }
            String res;
            if (pairs.TryGetValue(LocalPlayer.Instance.GetCachedInfo().mLastLoginAccountChannel, out res))
                return res;
            else if (pairs.TryGetValue(String.Empty, out res))
                return res;
            // Both lookups failed here, so TryGetValue has left res null.
            return res;
        }
    }
}
