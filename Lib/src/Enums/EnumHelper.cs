/*
 * Turns enum values into ComboValue pairs of integer value and display text, taking the text from
 * a Description attribute when one is present.
 */
using System;
using Lib;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Enums
{
	public static class EnumHelper
	{
		/// <summary>
		/// Looks up the field named by value.ToString() and falls back to that name without a
		/// DescriptionAttribute. A value with no single named member, such as an undefined number,
		/// makes GetField return null and the call throws.
		/// </summary>
		public static string GetDescription([NotNull] this Enum value)
		{
			var arr = (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
			if (arr.Length == 0 || arr[0] == null)
				return value.ToString();
			else
				return arr[0].Description;
		}

		/// <summary>
		/// Fixed list in exactly this order, independent of the enum's declaration order.
		/// </summary>
		public static List<ComboValue> GetAbrechnungsarten()
		{
		return new List<ComboValue>
					{
						GetComboValue(Abrechnungsart.HkVerordnungAlt), 
						GetComboValue(Abrechnungsart.HkVerordnung), 
						GetComboValue(Abrechnungsart.Fernwärme), 
						GetComboValue(Abrechnungsart.Brennwertheizkessel), 
						GetComboValue(Abrechnungsart.WmWasserzähler), 
						GetComboValue(Abrechnungsart.FernwärmeAlt), 
						GetComboValue(Abrechnungsart.QuadratmeterHkvo), 
						GetComboValue(Abrechnungsart.QuadratmeterFernwärme), 
						GetComboValue(Abrechnungsart.QuadratmeterBrennwertheizkessel),
					};
		}

		/// <summary>
		/// Values come in Enum.GetValues order, sorted by value; the (int) unboxing requires an
		/// enum whose underlying type is int, otherwise it throws InvalidCastException.
		/// </summary>
		[NotNull]
		public static List<ComboValue> GetListFromEnum([NotNull] Type enumType)
		{
			var enumValues = Enum.GetValues(enumType);
			var result = new List<ComboValue>();
			foreach (var e in enumValues)
			{
				var t = new ComboValue((int) e, GetDescription((Enum) e));
				result.Add(t);
			}

			return result;
		}

		private static ComboValue GetComboValue(Abrechnungsart art)
		{
			return new ComboValue((int) art, GetDescription(art));
		}
	}
}
