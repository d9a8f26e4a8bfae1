/*
 * A process-wide singleton that parses one argument string into key/value pairs and can open a URL
 * in two ways. ReadArguments uses only the first command-line argument after the program path.
 * Each call to SetArguments replaces all earlier pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace CS
{
	public class Environment
	{
		public static char[] FieldSeparator = null;
		public static char[] PairSeparator = null;
		private static readonly CS.Environment instance;
		protected Dictionary<string, string> mArguments = new Dictionary<string, string>();

		static Environment()
		{
			CS.Environment.instance = new CS.Environment();
			CS.Environment.FieldSeparator = new char[] { ',', '&' };
			CS.Environment.PairSeparator = new char[] { ':', '=' };
		}

		private Environment()
		{
			return;
		}

		public static CS.Environment Instance
		{
			get
			{
				return CS.Environment.instance;
			}
		}

		public void ReadArguments()
		{
			string[] args = System.Environment.GetCommandLineArgs();
			if (args != null && args.Length > 1)
			{
				this.SetArguments(args[1]);
			}
		}

		public void SetArguments(string args)
		{
			this.ClearArguments();
			args = args.Trim();
			if (!String.IsNullOrEmpty(args))
			{
				// Example: "a=1,b:2&c" splits into "a=1", "b:2" and "c", giving a→1 and b→2. "c"
				// has no separator and is dropped. "d=1=2" splits into three parts and is dropped
				// as well. Pairs with a blank key or value are skipped, and a repeated key keeps
				// its last value.
				string[] fields = args.Split(CS.Environment.FieldSeparator);
				foreach (string field in fields)
				{
					string[] pair = field.Split(CS.Environment.PairSeparator);
					if (pair.Length == 2)
					{
						string key = pair[0].Trim();
						string value = pair[1].Trim();
						if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
						{
							this.mArguments[key] = value;
						}
					}
				}
			}
		}

		public void ClearArguments()
		{
			this.mArguments.Clear();
			return;
		}

		public int GetNumArguments()
		{
			return this.mArguments.Count;
		}

		public string GetArgument(string key)
		{
			string value = null;
			if (this.mArguments.TryGetValue(key, out value))
			{
				return value;
			}
			// A missing key yields an empty string, never null.
			return String.Empty;
		}

		public void OpenWindow(string url)
		{
			UnityEngine.Application.OpenURL(url);
			return;
		}

		public void OpenWindowInWebBox(string url)
		{
			// A failure to start the web box is logged as a warning and not thrown to the caller.
			try
			{
				Process.Start(CS.Defines.WEB_BOX_PATH, url);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning(e);
			}
		}
	}
}
