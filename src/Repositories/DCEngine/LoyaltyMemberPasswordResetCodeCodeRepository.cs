/*
 * Keeps password reset codes for loyalty members in a table keyed by membership id and a generated
 * GUID. Create inserts a row whose code and creation time come from the database itself, then
 * reads the row back through GetByMembershipId. Lookups by membership id or by reset code return
 * null when nothing matches and share ParseDcListData to build the result. Delete removes every
 * code for a member, and PurgeExpiredCodes removes all codes created before a cutoff.
 */
using System;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine {
    /// <summary>
    /// DCEngine tblLoyaltyMemberPasswordResetCode repo impl
    /// </summary>
    public class LoyaltyMemberPasswordResetCodeCodeRepository : ILoyaltyMemberPasswordResetCodeRepository {
        readonly Data.DCEngine _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoyaltyMemberPasswordResetCodeCodeRepository" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public LoyaltyMemberPasswordResetCodeCodeRepository(Data.DCEngine data) {
            _data = data;
        }

        /// <summary>
        /// Creates reset code for the specified membership id.
        /// </summary>
        /// <param name="membershipId">The membership id.</param>
        /// <returns>LoyaltyMemberPasswordResetCode</returns>
        public LoyaltyMemberPasswordResetCode Create(string membershipId) {
            // Create and GetByMembershipId accept a whitespace-only id, while Delete rejects it
            // with IsNullOrWhiteSpace.
            if (String.IsNullOrEmpty(membershipId)) {
                throw new ArgumentException(@"membershipId cannot be null or empty", "membershipId");
            }

            // NEWID() and GETDATE() make the database choose the code and timestamp, so the caller
            // only learns them from the read-back that follows.
            var sql = string.Format(@"
                                    INSERT INTO 
                                        dbo.tblLoyaltyMemberPasswordResetCode
                                    (
                                        LoyaltyMemberPasswordResetCode_strLoyaltyMembershipId, 
                                        LoyaltyMemberPasswordResetCode_uidResetCode, 
                                        LoyaltyMemberPasswordResetCode_dtmCreated) VALUES ({0}, NEWID(), GETDATE())", Data.DCEngine.SQLServerStr(membershipId));

            if (!_data.Exec(sql)) {
                throw new Exception("Could not create tblLoyaltyMemberPasswordResetCode record. Consult the DCEngine error log for details.");
            }

            // The insert does not remove earlier codes for the member, and this read returns
            // whichever matching row the query yields first.
            return GetByMembershipId(membershipId);
        }

        /// <summary>
        /// Deletes reset code with specified membership id.
        /// </summary>
        /// <param name="membershipId">The membership id.</param>
        public void Delete(string membershipId) {
            if (string.IsNullOrWhiteSpace(membershipId)) {
                throw new ArgumentException(@"membershipId cannot be null or empty", "membershipId");
            }

            // This removes every reset code stored for the membership id. The timestamp is not
            // checked.
            var sql = string.Format(@"
                                    DELETE FROM
                                        dbo.tblLoyaltyMemberPasswordResetCode
                                    WHERE
                                        LoyaltyMemberPasswordResetCode_strLoyaltyMembershipId = {0}
                                    ", Data.DCEngine.SQLServerStr(membershipId));

            if (!_data.Exec(sql)) {
                throw new Exception("Could not delete tblLoyaltyMemberPasswordResetCode record. Consult the DCEngine error log for details.");
            }
        }

        /// <summary>
        /// Gets the specified LoyaltyMemberPasswordResetCode record by membership id.
        /// </summary>
        /// <param name="membershipId">The membership id.</param>
        /// <returns>LoyaltyMemberPasswordResetCode</returns>
        public LoyaltyMemberPasswordResetCode GetByMembershipId(string membershipId) {
            if (String.IsNullOrEmpty(membershipId)) {
                throw new ArgumentException(@"MembershipId cannot be null or empty", "membershipId");
            }

            var sql = String.Format(@"SELECT * FROM dbo.tblLoyaltyMemberPasswordResetCode WHERE LoyaltyMemberPasswordResetCode_strLoyaltyMembershipId = {0}", Data.DCEngine.SQLServerStr(membershipId));

            DCList list = null;

            if (!_data.GetList(sql, ref list)) {
                throw new Exception("Could not load tblLoyaltyMemberPasswordResetCode record. Consult DCEngine error logs for details");
            }

            using (list) {
                // Both an empty result and a failed MoveNext give null, so a missing record is
                // reported as null and does not raise an exception.
                if (list.RowCount == 0 || !list.MoveNext()) return null;

                return ParseDcListData(list);
            }
        }

        /// <summary>
        /// Gets the specified reset code.
        /// </summary>
        /// <param name="resetCode">The reset code.</param>
        public LoyaltyMemberPasswordResetCode GetByResetCode(Guid resetCode) {
            // Guid.Empty is rejected because it can never be a code created by NEWID().
            if (resetCode == Guid.Empty) {
                throw new ArgumentException(@"resetCode cannot be null or empty", "resetCode");
            }

            // The GUID is written in its default hyphenated 36-character form and quoted as a
            // string literal for the comparison.
            var sql = String.Format(@"SELECT * FROM dbo.tblLoyaltyMemberPasswordResetCode WHERE LoyaltyMemberPasswordResetCode_uidResetCode = {0}", Data.DCEngine.SQLServerStr(resetCode.ToString()));

            DCList list = null;

            if (!_data.GetList(sql, ref list)) {
                throw new Exception("Could not load tblLoyaltyMemberPasswordResetCode record. Consult DCEngine error logs for details");
            }

            using (list) {
                if (list.RowCount == 0 || !list.MoveNext()) return null;

                return ParseDcListData(list);
            }
        }


        /// <summary>
        /// Deletes reset codes older than specified cutoff date.
        /// </summary>
        /// <param name="cutoffDate">Cutoff date.</param>
        public void PurgeExpiredCodes(DateTime cutoffDate) {
            // Only rows created strictly before the cutoff are deleted, so a code stamped exactly
            // at the cutoff survives. Stored stamps come from the server's GETDATE().
            var sql = string.Format(@"
                                    DELETE FROM 
                                        dbo.tblLoyaltyMemberPasswordResetCode
                                    WHERE
                                        LoyaltyMemberPasswordResetCode_dtmCreated < {0}", Data.DCEngine.SQLServerStr(cutoffDate));

            if (!_data.Exec(sql)) {
                throw new Exception("Could not purge expired tblLoyaltyMemberPasswordResetCode records. Consult the DCEngine error log for details.");
            }
        }

        /// <summary>
        /// Reads the row the DCList is currently positioned on, so the caller must have called
        /// MoveNext. Each direct cast needs its column to hold exactly that type.
        /// </summary>
        private static LoyaltyMemberPasswordResetCode ParseDcListData(DCList dataList) {
            return new LoyaltyMemberPasswordResetCode {
                MembershipId = (string) dataList.FieldValue("LoyaltyMemberPasswordResetCode_strLoyaltyMembershipId"),
                ResetCode = (Guid) dataList.FieldValue("LoyaltyMemberPasswordResetCode_uidResetCode"),
                DateCreated = (DateTime) dataList.FieldValue("LoyaltyMemberPasswordResetCode_dtmCreated"),
            };
        }
    }
}
