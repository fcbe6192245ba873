/*
 * Returns a member's manual rewards along with the recognition types, item classes and item groups
 * that accompany them.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyRewards
{
	using System.Collections.Generic;
	using Calrevel.Connect.Loyalty;
	using Calrevel.Loyalty.Interpreter.DataTypes;

public class GetManualRewardsForMemberResponse
	{
		/// <summary>
		/// Each collection starts as an empty list, so a new response can be enumerated without a
		/// null check until a setter replaces a list.
		/// </summary>
		public GetManualRewardsForMemberResponse()
		{
			Rewards = new List<ManualReward>();
			RecognitionTypes  = new List<RecognitionType>();
			ItemClasses = new List<ItemClass>();
			ItemGroups = new List<ItemGroup>();
		}

		public IEnumerable<ManualReward> Rewards { get; set; }

		public IEnumerable<RecognitionType> RecognitionTypes { get; set; }

		public IEnumerable<ItemClass> ItemClasses { get; set; }

		public IEnumerable<ItemGroup> ItemGroups { get; set; }	}
}
