/*
 * Reads payment types from tblPaymentType through DCEngine, either all of them or the one whose
 * code matches an id. Both queries share one mapper, which turns flag columns into booleans and
 * picks at most one tender category per row. Rows are copied into a list before the reader is
 * disposed, so the returned queryable works in memory.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class PaymentTypeRepository : IReadOnlyRepository<PaymentType>, IGetAllRepository<PaymentType>, IIdentifiableRepository<PaymentType>
    {
        private readonly Data.DCEngine _data;

        public PaymentTypeRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public PaymentType GetById(string id)
        {
            // GetById filters on PayType_strCode, the column the mapped ID comes from.
            string sql = @"SELECT * FROM tblPaymentType WHERE PayType_strCode = " + Data.DCEngine.SQLServerStr(id);

            using (IDCDataReader dataReader = _data.OpenReader(sql))
            {
                // FirstOrDefault returns null when no code matches, and the first row read when
                // several do.
                return GetPaymentTypesFromDataReader(dataReader).FirstOrDefault();
            }
        }

        public IQueryable<PaymentType> GetAll()
        {
            const string sql = @"SELECT * FROM tblPaymentType";

            using (IDCDataReader dataReader = _data.OpenReader(sql))
            {
                // Returning inside the using works because the mapper has already read every row
                // into a list.
                return GetPaymentTypesFromDataReader(dataReader);
            }

        }

        private static IQueryable<PaymentType> GetPaymentTypesFromDataReader(IDCDataReader reader)
        {
            List<PaymentType> paymentTypes = new List<PaymentType>();

            while (reader.Read())
            {
                PaymentType pt = new PaymentType
                {
                    ID = reader.GetString("PayType_strCode"),
                    Name = reader.GetString("PayType_strName"),
                    DisplayName = reader.GetString("PayType_strDisplayName"),
                    IsCalrevelProcessed = reader.GetString("PayType_strCalrevelProcessed") == "Y",
                    IsActive = reader.GetString("PayType_strStatus") == "A"
                };

                // The checks run in this order and the first Y wins. For example, a row with both
                // cash and credit card set to Y becomes Cash. A row with none set leaves
                // TenderCategory at its default.
                if (reader.GetString("PayType_strCash") == "Y")
                    pt.TenderCategory = TenderCategory.Cash;
                else if (reader.GetString("PayType_strCreditCard") == "Y")
                    pt.TenderCategory = TenderCategory.CreditCard;
                else if (reader.GetString("PayType_strDebitCard") == "Y")
                    pt.TenderCategory = TenderCategory.DebitCard;
                else if (reader.GetString("PayType_strStoredValueCard") == "Y")
                    pt.TenderCategory = TenderCategory.StoredValueCard;
                else if (reader.GetString("PayType_strLoyalty") == "Y")
                    pt.TenderCategory = TenderCategory.Loyalty;

                paymentTypes.Add(pt);
            }

            return paymentTypes.AsQueryable();
        }
    }
}
