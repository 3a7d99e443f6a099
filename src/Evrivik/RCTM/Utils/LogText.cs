/*
 * UI component that adds timestamped entries to a string buffer and copies the buffer into the
 * Text on the same object. When the rendered text gets too tall, it drops the oldest quarter of
 * the characters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Utils
{
	public class LogText : MonoBehaviour
	{
		protected int lines;

		protected Text text;

		protected float MaxPreferredHeight = 10000f;

		protected string buffer = string.Empty;

		public void Awake()
		{
			this.text = this.gameObject.GetComponent<Text>();
		}

		public void Log( object obj, string msg, string name = "", float timeInSeconds = float.MinValue )
		{
			// Any negative time, such as the float.MinValue default, means "use Time.time"; for
			// example, 3725 seconds shows as "1h 2m 5s".
			TimeSpan elapsed = TimeSpan.FromSeconds( timeInSeconds < 0 ? Time.time : timeInSeconds );

			// A non-empty name is shown in place of obj.
			object source = name != string.Empty ? (object)name : obj;
			this.buffer += string.Format( ">>> [{0}h {1}m {2}s] {3}: {4}\n\n", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, source, msg );

			// Drop the oldest part of the log once the text grows too tall.
			if (this.text.preferredHeight >= this.MaxPreferredHeight)
			{
				// Cuts by character count and may split an entry; for example, a 4000-character
				// buffer keeps its last 3000 characters.
				this.buffer = this.buffer.Substring( this.buffer.Length / 4 );
			}

			this.text.text = this.buffer;
		}

		public void ClearBuffer()
		{
			this.buffer = string.Empty;
		}
	}
}
