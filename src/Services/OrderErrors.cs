/*
 * Collects problems found with an order. Each internal Add method raises one public flag, records
 * the limit where one applies, and sets HasErrors. Private setters mean the flags change only
 * through these methods, and nothing here clears them.
 */
namespace Calrevel.Connect.Services
{
    public class OrderErrors
    {
        /// <summary>
        /// HasErrors is internal and becomes true once any Add method has run.
        /// </summary>
        internal bool HasErrors { get; private set; }
        public bool NoCinemaSet { get; private set; }
        public bool MaxItemQuantityExceeded { get; private set; }
        public int MaxItemQuantity { get; private set; }
        public bool MaxItemValueExceeded { get; private set; }
        public long MaxItemValueInCents { get; private set; }
        public bool PaymentStarted { get; private set; }
        public bool CanOnlyOrderItemsForSingleCinema { get; private set; }
        public bool OrderModifiedElsewhere { get; private set; }

        internal void AddPaymentStarted()
        {
            PaymentStarted = true;
            HasErrors = true;
        }
        internal void AddNoCinemaSet()
        {
            NoCinemaSet = true;
            HasErrors = true;
        }
        /// <summary>
        /// A second call overwrites MaxItemQuantity with the newer limit, and the flag stays true.
        /// </summary>
        internal void AddItemQuantityExceeded(int maxQuantity)
        {
            MaxItemQuantityExceeded = true;
            MaxItemQuantity = maxQuantity;
            HasErrors = true;
        }
        /// <summary>
        /// The limit is kept in cents as a long, matching the other money values.
        /// </summary>
        internal void AddItemValueExceeded(long maxValueInCents)
        {
            MaxItemValueExceeded = true;
            MaxItemValueInCents = maxValueInCents;
            HasErrors = true;
        }
        internal void AddCanOnlyOrderItemsForSingleCinema()
        {
            CanOnlyOrderItemsForSingleCinema = true;
            HasErrors = true;
        }
        internal void AddOrderModifiedElsewhere()
        {
            OrderModifiedElsewhere = true;
            HasErrors = true;
        }
    }
}
