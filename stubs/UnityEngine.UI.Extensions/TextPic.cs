// Replacement for Unity UI Extensions (UnityEngine.UI.Extensions): TextPic, a Text whose <a href=...>links</a> are shown as their text and report the link a tap lands on.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
	public class TextPic : Text, IPointerClickHandler
	{
		[Serializable]
		public class HrefClickEvent : UnityEvent<string>
		{
		}

		private struct HrefInfo
		{
			public int Start;
			public int End;
			public string Name;
		}

		private static readonly Regex HrefRegex = new Regex(@"<a href=([^>\n\s]+)>(.*?)(</a>)", RegexOptions.Singleline);

		private readonly List<HrefInfo> _hrefInfos = new List<HrefInfo>();

		public HrefClickEvent onHrefClick = new HrefClickEvent();

		/// The text as shown: each link replaced by its inner text.
		public string OutputText { get; private set; } = string.Empty;

		public override string text
		{
			get => base.text;
			set
			{
				base.text = value;
				Reset_m_HrefInfos();
			}
		}

		public void Reset_m_HrefInfos()
		{
			_hrefInfos.Clear();
			int removed = 0;
			OutputText = HrefRegex.Replace(m_Text, match =>
			{
				int start = match.Index - removed;
				string inner = match.Groups[2].Value;
				removed += match.Length - inner.Length;
				_hrefInfos.Add(new HrefInfo { Start = start, End = start + inner.Length, Name = match.Groups[1].Value });
				return inner;
			});
		}

		/// Finds the character under the tap with the rough metrics of Text (glyph half the font
		/// size wide, line 1.15 font sizes high, from the top left) and fires the link holding it.
		public void OnPointerClick(PointerEventData eventData)
		{
			Rect rect = rectTransform.rect;
			Vector3 local = rectTransform.InverseTransformPoint(eventData.position);
			int row = Mathf.FloorToInt((rect.yMax - local.y) / (fontSize * 1.15f * lineSpacing));
			int column = Mathf.FloorToInt((local.x - rect.xMin) / (fontSize * 0.5f));
			string[] lines = OutputText.Split('\n');
			if (row < 0 || row >= lines.Length || column < 0 || column >= lines[row].Length)
			{
				return;
			}
			int index = column;
			for (int i = 0; i < row; i++)
			{
				index += lines[i].Length + 1;
			}
			foreach (var info in _hrefInfos)
			{
				if (index >= info.Start && index < info.End)
				{
					onHrefClick.Invoke(info.Name);
					return;
				}
			}
		}
	}
}
