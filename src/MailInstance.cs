/*
 * Reads a mail's 8-byte ID, a 1-byte read flag, an 8-byte time, a fixed-width subject and content,
 * then MAIL_MAX_ATTACHMENTS Reward records, and every attachment slot is filled.
 */
using System;
using System.IO;
using System.Text;

namespace CS
{
    public class MailInstance
    {
        public ulong mID;
        public bool mRead;
        public long mTime;
        public string mSubject;
        public string mContent;
        public Reward[] mAttachments = new Reward[(int)Defines.MAIL_MAX_ATTACHMENTS];

        public void Read(BinaryReader br)
        {
            mID = br.ReadUInt64();
            mRead = br.ReadBoolean();
            mTime = br.ReadInt64();
            mSubject = Encoding.Unicode.GetString(br.ReadBytes((Defines.MAIL_MAX_SUBJECT_WSTR + 1) * sizeof(char)));
            mSubject = Utility.TrimString(mSubject);
            mContent = Encoding.Unicode.GetString(br.ReadBytes((Defines.MAIL_MAX_CONTENT_WSTR + 1) * sizeof(char)));
            // The two-character sequence of a backslash and n becomes a real newline before
            // trimming.
            mContent = mContent.Replace("\\n", "\n");
            mContent = Utility.TrimString(mContent);
            // Every slot is read and gets a new Reward, which keeps the stream position in step
            // with the fixed count.
            for (int i = 0; i < mAttachments.Length; ++i)
            {
                Reward reward = new Reward();
                reward.Read(br);
                mAttachments[i] = reward;
            }
        }
    }
}
