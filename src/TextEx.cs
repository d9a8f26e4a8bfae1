/*
 * A UI Text that holds clickable link ranges. For each linked chunk, Append records its start and
 * length in the growing text with a data object. Clear resets both text and links. On a
 * left-button press, the point is changed to local space and matched to a line and then a
 * character through the cached text generator. The first link range holding that character raises
 * onLinkClick with the event and its data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CS
{

	public class TextEx : Text, IPointerDownHandler
	{
		protected class BlockLink
		{
			public int mStart = 0;
			public int mLength = 0;
			public object mData = null;
		}
		protected List<BlockLink> mLinks = new List<BlockLink>();

		public class LinkClickedEvent : UnityEvent<PointerEventData, object> { }
		private LinkClickedEvent mOnLinkClick = new LinkClickedEvent();

		public LinkClickedEvent onLinkClick
		{
			get { return mOnLinkClick; }
			set { mOnLinkClick = value; }
		}

		public void Clear()
		{
			this.text = string.Empty;
			mLinks.Clear();
		}

		public void Append(string value, object link = null)
		{
			if (link != null)
			{
				// The start is read before the chunk is appended, so it is the index of the
				// chunk's first character.
				mLinks.Add(new BlockLink() { mStart = this.text.Length, mLength = value.Length, mData = link });
			}

			this.text += value;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			Vector2 localPoint;
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out localPoint) )
			{
				int charIdx = this.GetCharacterIndexFromPosition(localPoint);
				if (charIdx >= 0)
				{
					object data = null;
					// Ranges from Append do not overlap, so the first match is the only match.
					foreach (BlockLink link in mLinks)
					{
						if (charIdx >= link.mStart && charIdx < link.mStart + link.mLength)
						{
							data = link.mData;
							break;
						}
					}

					if (data != null)
					{
						mOnLinkClick.Invoke(eventData, data);
					}
				}
			}
		}

		protected int GetCharacterIndexFromPosition(Vector2 pos)
		{
			TextGenerator gen = cachedTextGenerator;

			if (gen.lineCount == 0)
				return -1;

			int line = GetCharacterLineFromPosition(pos, gen);
			if (line < 0)
				return -1;

			int startPos = gen.lines[line].startCharIdx;
			int endPos = GetLineEndPosition(gen, line);

			// endPos is inclusive, so the last character of the line is tested too.
			for (int i = startPos; i <= endPos; i++)
			{
				// Characters past the visible count have no layout to test, so the search stops
				// there.
				if (i >= gen.characterCountVisible)
					break;

				UICharInfo ci = gen.characters[i];

				// Generator positions are in pixels; dividing by pixelsPerUnit brings them into
				// the same local units as pos.
				Vector2 charPos = ci.cursorPos / pixelsPerUnit;
				if (pos.x > charPos.x && pos.x < charPos.x + ci.charWidth / pixelsPerUnit)
					return i;
			}
			return -1;
		}

		private int GetCharacterLineFromPosition(Vector2 pos, TextGenerator generator)
		{
			// The reverse of the scaling above: the local y is scaled up to compare with generator
			// line positions in pixels. A point exactly on a line edge matches no line.
			float y = pos.y * pixelsPerUnit;
			for (int i = 0; i < generator.lineCount; i++)
			{
				float lineTop = generator.lines[i].topY;
				float lineBottom = lineTop - generator.lines[i].height;
				if (y < lineTop && y > lineBottom)
					return i;
			}
			return -1;
		}

		private static int GetLineStartPosition(TextGenerator gen, int line)
		{
			line = Mathf.Clamp(line, 0, gen.lines.Count - 1);
			return gen.lines[line].startCharIdx;
		}

		private static int GetLineEndPosition(TextGenerator gen, int line)
		{
			line = Mathf.Max(line, 0);
			if (line + 1 < gen.lines.Count)
				return gen.lines[line + 1].startCharIdx - 1;
			return gen.characterCountVisible;
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			base.OnPopulateMesh(toFill);
		}

	}

}
