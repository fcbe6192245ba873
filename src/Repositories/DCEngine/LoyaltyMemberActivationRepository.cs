/*
 * Creates, updates and loads loyalty member activation rows in tblLoyaltyMemberActivation, looking
 * them up by membership number. Create and Save both validate the entity first with
 * ValidateActivationForPersist and throw a general exception when DCEngine reports that the
 * statement failed. GetByMemberId returns null when no row exists.
 */
using System;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class LoyaltyMemberActivationRepository : ILoyaltyMemberActivationRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public LoyaltyMemberActivationRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Inserts one row holding the member ID, the activated flag stored as 1 or 0, and the
        /// activation code. A failed statement throws, and the details are left in the DCEngine
        /// error log.
        /// </summary>
        public void Create(LoyaltyMemberActivation loyaltyMemberActivation)
        {
            ValidateActivationForPersist(loyaltyMemberActivation);

            var sql = string.Format(
                "INSERT INTO dbo.tblLoyaltyMemberActivation (LoyaltyMemberActivation_strLoyaltyMembershipNo, LoyaltyMemberActivation_intActivated, LoyaltyMemberActivation_strActivationCode) VALUES ({0}, {1}, {2})",
                Calrevel.Data.DCEngine.SQLServerStr(loyaltyMemberActivation.MemberId),
                loyaltyMemberActivation.IsActivated ? "1": "0",
                Calrevel.Data.DCEngine.SQLServerStr(loyaltyMemberActivation.ActivationCode));

            if (!_data.Exec(sql))
            {
                throw new Exception(
                    "Could not create LoyaltyMemberActivation. Consult the DCEngine error log for details.");
            }
        }

        /// <summary>
        /// Only the activated flag is updated, and it goes to every row with this membership
        /// number, so a changed ActivationCode is not stored. The code must still be non-empty
        /// because validation is shared with Create.
        /// </summary>
        public void Save(LoyaltyMemberActivation loyaltyMemberActivation)
        {
            ValidateActivationForPersist(loyaltyMemberActivation);

            var sql = string.Format(
                "UPDATE dbo.tblLoyaltyMemberActivation SET LoyaltyMemberActivation_intActivated = {0} WHERE LoyaltyMemberActivation_strLoyaltyMembershipNo = {1}",
                loyaltyMemberActivation.IsActivated ? "1" : "0",
                Calrevel.Data.DCEngine.SQLServerStr(loyaltyMemberActivation.MemberId));

            if (!_data.Exec(sql))
            {
                throw new Exception(
                    "Could not save LoyaltyMemberActivation. Consult the DCEngine error log for details.");
            }
        }

        /// <summary>
        /// Throws for a null or empty ID and throws when the query fails. Otherwise it returns null
        /// when no row exists, and the first row read when several rows share the membership
        /// number.
        /// </summary>
        public LoyaltyMemberActivation GetByMemberId(string memberId)
        {
            if (string.IsNullOrEmpty(memberId))
            {
                throw new ArgumentException("MemberId cannot be null or empty", "memberId");
            }

            var sql = string.Format(
                "SELECT * FROM dbo.tblLoyaltyMemberActivation WHERE LoyaltyMemberActivation_strLoyaltyMembershipNo = {0}",
                Calrevel.Data.DCEngine.SQLServerStr(memberId));

            DCList dataList = null;
            // GetList fills dataList through the ref argument and returns false on failure, so the
            // list is only used after a successful call.
            if (!_data.GetList(sql, ref dataList))
            {
                throw new Exception(
                    "Could not load LoyaltyMemberActivation. Consult DCEngine error logs for details");
            }
            using (dataList)
            {
                // MoveNext positions the list on its first row before any field is read.
                if (dataList.RowCount == 0 || dataList.MoveNext() == false)
                {
                    // no activation
                    return null;
                }

                var activation = new LoyaltyMemberActivation();

                GetEntryFromDataList(dataList, activation);
                return activation;
            }
        }

        /// <summary>
        /// The string columns are cast directly. The activated column must come back as a boxed
        /// int, so a DBNull or another numeric type throws on the cast. A value of 1 means
        /// activated, and any other int means not activated.
        /// </summary>
        private static void GetEntryFromDataList(DCList dataList, LoyaltyMemberActivation entry)
        {
            entry.MemberId = (string) dataList.FieldValue("LoyaltyMemberActivation_strLoyaltyMembershipNo");
            entry.ActivationCode = (string)dataList.FieldValue("LoyaltyMemberActivation_strActivationCode");
            entry.IsActivated = (int)dataList.FieldValue("LoyaltyMemberActivation_intActivated") == 1;
        }

        /// <summary>
        /// Rejects a null entity, an empty MemberId and an empty ActivationCode, in that order,
        /// before any SQL is built.
        /// </summary>
        private void ValidateActivationForPersist(LoyaltyMemberActivation loyaltyMemberActivation)
        {
            if (loyaltyMemberActivation == null)
            {
                throw new ArgumentNullException(
                    "loyaltyMemberActivation",
                    "The supplied LoyaltyMemberActivation parameter cannot be null");
            }
            if (string.IsNullOrEmpty(loyaltyMemberActivation.MemberId))
            {
                throw new ArgumentException("LoyaltyMemberActivation.MemberId cannot be null or empty", "loyaltyMemberActivation");
            }
            if (string.IsNullOrEmpty(loyaltyMemberActivation.ActivationCode))
            {
                throw new ArgumentException("LoyaltyMemberActivation.ActivationCode cannot be null or empty", "loyaltyMemberActivation");
            }
        }
    }
}
