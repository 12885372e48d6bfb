/*
 * Describes a failure as a BaseCategory, a sub-category value from an enum whose type name matches
 * that category, free-text details and the raw source text. The constructors derive Category from
 * the sub-category enum's type name or from strings, and fall back to Undefined when no match is
 * found. The operators compare an Error with a category by Category alone, and with an enum value
 * by its runtime type and its name.
 */
using System;
using JetBrains.Annotations;
using PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Contracts
{
	public class Error
	{
		public BaseCategory Category { get; }
		public Enum SubCategory { get; }
		public string Details { get; }
		public string Raw { get; }

		public Error(string raw)
		{
			Category = BaseCategory.Undefined;
			SubCategory = BaseCategory.Undefined;
			Details = "";
			Raw = raw;
		}

		public Error(Enum subCategory, string details) : this(subCategory, details, "") { }

		public Error(Enum subCategory, string details, string raw)
		{
			// The enum's type name selects the category, compared to BaseCategory member names
			// ignoring case; a type name with no matching member makes Enum.Parse throw
			// ArgumentException.
			var name = subCategory.GetType().Name;
			// Passing a BaseCategory value itself yields an Undefined error, and the details are
			// dropped.
			if(name == nameof(BaseCategory))
			{
				Category = BaseCategory.Undefined;
				SubCategory = BaseCategory.Undefined;
				Details = "";
				Raw = raw;
				return;
			}

			Category = (BaseCategory)Enum.Parse(typeof(BaseCategory), name, true);
			SubCategory = subCategory;
			Details = details;
			Raw = raw;
		}

		public Error(string categoryString, string subCategoryString, string details, [CanBeNull] string raw)
		{
			try
			{
				Category = (BaseCategory)Enum.Parse(typeof(BaseCategory), categoryString, true);
				try
				{
					// Type.GetType with a bare namespace-qualified name returns null when the enum
					// is not in the calling assembly or the core library; Enum.Parse then throws,
					// so SubCategory becomes Undefined while Category keeps its parsed value.
					string subCategoryTypeString = $"PRILALIO.SDK.Contracts.Enums.Errors." + Category.ToString();
					SubCategory = (Enum)Enum.Parse(Type.GetType(subCategoryTypeString), subCategoryString, true);
				}
				catch (Exception)
				{
					SubCategory = BaseCategory.Undefined;
				}
			}
			catch(Exception)
			{
				Category = BaseCategory.Undefined;
				SubCategory = BaseCategory.Undefined;
			}

			Details = details;
			Raw = raw;
		}

		/// <summary>
		/// The Error operand must not be null, because its Category is read directly.
		/// </summary>
		public static bool operator ==(Error a, BaseCategory b) => a.Category == b;
		public static bool operator !=(Error a, BaseCategory b) => !(a.Category == b);

		public static bool operator ==(BaseCategory a, Error b) => b.Category == a;
		public static bool operator !=(BaseCategory a, Error b) => !(b.Category == a);

		public static bool operator ==(Error a, Enum b)
		{
			if(b != null)
			{
				// A null Error on the left returns false.
				if((object)a == null || a.SubCategory.GetType() != b.GetType())
				{
					return false;
				}

				return a.SubCategory.ToString() == b.ToString();
			}
			else return (object)a == null;
		}

		public static bool operator !=(Error a, Enum b)
		{
			if(b != null)
			{
				if((object)a == null || a.SubCategory.GetType() != b.GetType())
				{
					return true;
				}

				return a.SubCategory.ToString() != b.ToString();
			}
			else return (object)a != null;
		}

		public static bool operator ==(Enum a, Error b)
		{
			if(a != null)
			{
				if((object)b == null || b.SubCategory.GetType() != a.GetType())
				{
					return false;
				}

				return b.SubCategory.ToString() == a.ToString();
			}
			else return (object)b == null;
		}

		public static bool operator !=(Enum a, Error b)
		{
			if(a != null)
			{
				if((object)b == null || b.SubCategory.GetType() != a.GetType())
				{
					return true;
				}

				return b.SubCategory.ToString() != a.ToString();
			}
			else return (object)b != null;
		}

		public override bool Equals(object obj) => this == (Error)obj;
		public override int GetHashCode() => (Category.ToString() + SubCategory.ToString()).GetHashCode();
		public override string ToString() => $"{Category.ToString()}.{SubCategory.ToString()} - {Details} - {Raw}";
	}
}
