/*
 * Wraps a skin instance and scores it by summing a linear value for each of its attributes.
 */
using UnityEngine;

namespace CS
{
	public class Skin
	{
		protected CS.SkinInstance mInstance;

		public Skin(CS.SkinInstance instance)
		{
			this.mInstance = instance;
			return;
		}

		public CS.SkinInstance GetInstance()
		{
			return this.mInstance;
		}

		public void SetInstance(CS.SkinInstance instance)
		{
			this.mInstance = instance;
			return;
		}

		public float GetValue()
		{
			float value = 0F;
			for (int i = 0; i < CS.Defines.MAX_SKIN_ATTRIBUTES; i++)
			{
				if (this.mInstance.mStats.mAttribute[i].mType != 0)
				{
					ushort type = this.mInstance.mStats.mAttribute[i].mType;
					float data = this.mInstance.mStats.mAttribute[i].mData;
					// Each attribute with a non-zero type adds coefficient A plus coefficient B
					// times its data, both looked up by type. For example, A 2, B 0.5 and data 10
					// add 7. Slots of type 0 add nothing.
					float attributeValue = CS.Defines.CALCULATE_VALUE_COEF_A[type] + (CS.Defines.CALCULATE_VALUE_COEF_B[type] * data);
					value = value + attributeValue;
				}
			}
			return value;
		}
	}
}
