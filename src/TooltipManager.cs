/*
 * Singleton registry that maps each tooltip's GetName value to one shared instance created at
 * registration.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CS
{
	/// <summary>
	/// Tooltip管理类，进行Tooltip工厂类的统一管理/注册
	/// </summary>
	public class TooltipManager
	{
		private static readonly TooltipManager instance = new TooltipManager();

		private TooltipManager()
		{
		}

		public static TooltipManager Instance { get { return instance; } }

		protected Dictionary<string, Tooltip> mTooltips = new Dictionary<string, Tooltip>();

		public void RegisterTooltip<T>() where T : Tooltip, new()
		{
			T tooltip = new T();

			// Dictionary.Add throws an ArgumentException when a second tooltip returns a name that
			// is already registered.
			mTooltips.Add(tooltip.GetName(), tooltip);
		}

		// 依赖注入，Tooltip的具体工厂类可以在外部进行注册
		public Tooltip GetTooltip(string name)
		{
			Tooltip tooltip = null;

			// An unregistered name returns null.
			mTooltips.TryGetValue(name, out tooltip);
			return tooltip;
		}
	}
}
