/*
 * Singleton that creates message boxes and keeps each shown one in a list, so they can be
 * destroyed one at a time or all together.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace CS
{
	public class MessageboxManager
	{
		private static readonly MessageboxManager instance = new MessageboxManager();

		public List<Messagebox> mMessageboxes = new List<Messagebox>();

		private MessageboxManager()
		{
		}

		public static MessageboxManager Instance { get { return instance; } }

		public Messagebox Show(string message, Messagebox.Buttons buttons)
		{
			Messagebox box = new Messagebox(message, buttons);

			mMessageboxes.Add(box);

			return box;
		}

		public void Hide(Messagebox box)
		{
			// Boxes not in the list are ignored, so hiding the same box a second time does
			// nothing.
			if (mMessageboxes.Contains(box))
			{
				box.Destroy();

				mMessageboxes.Remove(box);
			}
		}

		public void HideAll()
		{
			foreach (Messagebox box in mMessageboxes)
			{
				box.Destroy();
			}

			mMessageboxes.Clear();
		}
	}
}
