/*
 * Creates, updates and reads loyalty member email-change verification records through stored
 * procedures run by DCEngine. Create and Save each build a DCProcedureParam array and call ExecSP.
 * GetByMemberId calls GetList with a procedure name and parameters, and GetEntryFromDataList
 * copies each returned row into a LoyaltyEmailChange. Each method that calls DCEngine turns a
 * false result into an exception.
 */
using System;
using System.Linq;

using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class LoyaltyEmailChangeRepository : ILoyaltyEmailChangeRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public LoyaltyEmailChangeRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public void Create(LoyaltyEmailChange change)
        {
            // Create sends the verification code but no request time; the verified flag goes as 1
            // or 0.
            var @params = new[]
            {
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_strLoyaltyMembershipNo",
                    Value = change.MemberId
                },
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_strNewEmailAddress",
                    Value = change.NewEmail
                },
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_intVerified",
                    Value = change.IsVerified ? 1 : 0
                },
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_strVerificationCode",
                    Value = change.VerificationCode
                },
            };

            // rowsAffected is passed by reference but not inspected afterward; success is judged
            // only by the bool ExecSP returns.
            int rowsAffected = 0;

            if (!this._data.ExecSP("spCreateLoyaltyEmailChangeVerification", ref @params, ref rowsAffected))
            {
                throw new Exception("Failed to create Loyalty email change verification.");
            }
        }

        public void Save(LoyaltyEmailChange change)
        {
            // Save calls a different procedure than Create and sends the request time instead of
            // the verification code, so the code is never passed through this method.
            var @params = new[]
            {
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_strLoyaltyMembershipNo",
                    Value = change.MemberId
                },
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_strNewEmailAddress",
                    Value = change.NewEmail
                },
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_dtmTimeOfRequest",
                    Value = change.TimeOfRequest
                },
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_intVerified",
                    Value = change.IsVerified ? 1 : 0
                }
            };

            int rowsAffected = 0;

            if (!this._data.ExecSP("spLoyaltyEmailChangeVerification", ref @params, ref rowsAffected))
            {
                throw new Exception("Failed to save Loyalty email change verification.");
            }
        }

        public IQueryable<LoyaltyEmailChange> GetByMemberId(string memberId)
        {
            // Only the membership number is sent; which rows come back is up to the procedure.
            var @params = new[]
            {
                new DCProcedureParam
                {
                    Name = "@LoyaltyMemberEmailChange_strLoyaltyMembershipNo",
                    Value = memberId
                }
            };

            DCList data = null;

            if (!this._data.GetList("spGetLoyaltyEmailChangeVerification", ref @params, ref data))
            {
                throw new Exception("Could not load LoyaltyMemberEmailChange. Consult DCEngine error logs for details");
            }

            // The rows are copied into a list inside the using block, so the queryable returned
            // from within it stays usable after the DCList is disposed.
            using (data)
            {
                var changes = new System.Collections.Generic.List<LoyaltyEmailChange>();

                while (data.MoveNext())
                {
                    var change = new LoyaltyEmailChange();
                    GetEntryFromDataList(data, change);
                    changes.Add(change);
                }

                return changes.AsQueryable();
            }
        }

        /// <summary>
        /// Every column is read with FieldValue and a direct cast, so each must hold a value of the
        /// cast type, with TimeOfRequest as DateTime and the flag as int. Only a stored 1 reads as
        /// verified; 0 or any other number reads as not verified.
        /// </summary>
        private static void GetEntryFromDataList(DCList dataList, LoyaltyEmailChange entry)
        {
            entry.MemberId = (string)dataList.FieldValue("LoyaltyMemberEmailChange_strLoyaltyMembershipNo");
            entry.NewEmail = (string)dataList.FieldValue("LoyaltyMemberEmailChange_strNewEmailAddress");
            entry.TimeOfRequest = (DateTime)dataList.FieldValue("LoyaltyMemberEmailChange_dtmTimeOfRequest");
            entry.VerificationCode = (string)dataList.FieldValue("LoyaltyMemberEmailChange_strVerificationCode");
            entry.IsVerified = (int)dataList.FieldValue("LoyaltyMemberEmailChange_intVerified") == 1;
        }
    }
}
