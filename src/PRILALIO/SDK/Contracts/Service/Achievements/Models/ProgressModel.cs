/*
 * Progress state for one achievement: an achieved flag, optional dates and an optional value.
 */
using System;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
	public class ProgressModel
	{
		public bool IsAchieved { get; set;}
		public DateTime? AchievedDate { get; set;}
		public DateTime? UpdatedDate { get; set;}
		public int? Value { get; set;}
	}
}
