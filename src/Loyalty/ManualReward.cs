using Calrevel.Loyalty.Interpreter.DataTypes;

namespace Calrevel.Connect.Loyalty
{
    /// <summary>
    /// A ManualReward is a LoyaltyReward sourced from visLoyalty that doesn't have a corresponding, or can't have a corresponding,
    /// LoyaltyDeal.  For instance, Matinee Upgrades, RFID scans, etc.
    /// </summary>
    public class ManualReward
    {
        public Recognition Recognition { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
    }
}
