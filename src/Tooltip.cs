/*
 * Base for named tooltips. TooltipManager keeps one instance per name, and OnShow and OnHide store
 * and clear the current trigger, both returning true unless a subclass overrides them.
 */
using UnityEngine;

namespace CS
{
	/// <summary>
	/// Tooltip类，既是工厂类，也是Tooltip实例，子类实现自己的工厂类(指GetTooltip)
	/// </summary>
	public abstract class Tooltip
	{
		protected TooltipTrigger mTrigger;

		// 获取名称
		public abstract string GetName();
		// 获取实例
		public abstract GameObject GetTooltip();

		protected Tooltip()
		{
		}

		// Tooltip显示时
		public virtual bool OnShow(TooltipTrigger trigger)
		{
			mTrigger = trigger;

			return true;
		}

		// Tooltip隐藏时
		public virtual bool OnHide(TooltipTrigger trigger)
		{
			mTrigger = null;

			return true;
		}

		public virtual void Update(float deltaTime)
		{
		}

		public TooltipTrigger GetTrigger()
		{
			return mTrigger;
		}
	}
}
