/*
 * Keeps an in-memory list of mails and looks them up by id with linear scans.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS
{
	/*
	 * Manager class
	 */
	public class MailManager
	{
		public MailManager()
		{
		}

		public MailInstance GetMail(ulong id)
		{
			MailInstance mail = null;

			foreach (var m in mMails)
			{
				if (m.mID == id)
				{
					mail = m;
					break;
				}
			}

			return mail;
		}

		/// <summary>
		/// Duplicates are not checked. GetMail and RemoveMail act on the first match.
		/// </summary>
		public void AddMail(MailInstance mail)
		{
			mMails.Add(mail);
		}

		public void RemoveMail(ulong id)
		{
			foreach (var m in mMails)
			{
				if (m.mID == id)
				{
					// Breaking right after Remove stops the loop before the changed list is
					// enumerated again.
					mMails.Remove(m);
					break;
				}
			}
		}

		public List<MailInstance> GetMails()
		{
            // Returns the live list, not a copy.
            return mMails;
		}
		
		public uint GetNumMails()
		{
			return (uint)mMails.Count;
		}
		
		public void ClearMails()
		{
			mMails.Clear();
		}

		protected List<MailInstance> mMails = new List<MailInstance>();
	}
}
