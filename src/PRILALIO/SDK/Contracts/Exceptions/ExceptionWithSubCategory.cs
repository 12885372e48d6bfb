/*
 * Exception tagged with an enum subcategory; ToResult turns it into a failed Result whose Error
 * carries that subcategory, the exception message and an empty string.
 */
using System;
namespace PRILALIO.SDK.Contracts.Exceptions
{
	public class ExceptionWithSubCategory : Exception
	{
		public ExceptionWithSubCategory(Enum subcategory, string details) : base(details)
		{
			Subcategory = subcategory;
		}

		public Result ToResult()
		{
			return new Result { Success = false, Error = new Error(Subcategory, Message, "") };
		}

		public Enum Subcategory { get; private set; }
	}
}
