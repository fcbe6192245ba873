/*
 * Reads every row of tblMemberModuleCardVerifier through DCEngine and maps each one into a
 * MemberModuleCardVerifier with a membership name, verifier URL, width and height. GetAll exposes
 * the lazily read rows as a queryable.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.ThirdPartyMemberTickets;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class MemberModuleCardVerifierRepository : IGetAllRepository<MemberModuleCardVerifier>
    {
        private readonly Data.DCEngine _dcEngine;

        public MemberModuleCardVerifierRepository(Data.DCEngine dcEngine)
        {
            _dcEngine = dcEngine;
        }

        public IQueryable<MemberModuleCardVerifier> GetAll()
        {
            // This wraps an iterator, so no SQL runs until the result is enumerated, and every new
            // enumeration runs the query again.
            return GetMemberModuleCardVerifiers("SELECT * FROM tblMemberModuleCardVerifier")
                .AsQueryable();
        }

        private IEnumerable<MemberModuleCardVerifier> GetMemberModuleCardVerifiers(string sql)
        {
            DCList data = null;

            // Because this method is an iterator, a failed GetList throws only when enumeration
            // starts, not when GetAll returns.
            if (!_dcEngine.GetList(sql, ref data))
                throw new System.Exception("Could not load Member Module Card Verifier. Consult DCEngine error logs for details");

            using (data)
            {
                while (data.MoveNext())
                    yield return GetMemberModuleCardVerifier(data);
            }
        }

        private MemberModuleCardVerifier GetMemberModuleCardVerifier(DCList data)
        {
            // Width and height are unboxed straight to int, so those columns must hold non-null
            // integers or the cast throws.
            MemberModuleCardVerifier cardVerifier = new MemberModuleCardVerifier
                {
                    ThirdPartyMembershipName = (string)data.FieldValue("MMC_strName"),
                    CardVerifierUrl = (string)data.FieldValue("MMCardVerifier_strUrl"),
                    Width = (int)data.FieldValue("MMCardVerifier_intWidth"),
                    Height = (int)data.FieldValue("MMCardVerifier_intHeight")
                };

            return cardVerifier;
        }
    }
}
