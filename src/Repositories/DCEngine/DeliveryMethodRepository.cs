/*
 * Loads the delivery methods of one cinema from tblDeliveryMethod through DCEngine and returns
 * them as an in-memory queryable. The cinema ID passes through SQLServerStr before it is joined
 * into the WHERE clause. A false result from GetList throws.
 */
using System;
using System.Linq;

using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class DeliveryMethodRepository : IDeliveryMethodRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public DeliveryMethodRepository(Calrevel.Data.DCEngine data)
        {
            this._data = data;
        }

        /// <summary>
        /// Gets a list of delivery methods by cinema ID
        /// </summary>
        /// <param name="cinemaId"></param>
        /// <returns></returns>
        public IQueryable<DeliveryMethod> GetByCinemaId(string cinemaId)
        {
            // SELECT * brings back every column; only the six read below are used.
            string sql = @"SELECT *
                        FROM tblDeliveryMethod
                        WHERE Cinema_strID = " + Calrevel.Data.DCEngine.SQLServerStr(cinemaId);

            DCList data = null;
            if (!_data.GetList(sql, ref data))
            {
                throw new Exception(string.Format("Could not load delivery method from tblDeliveryMethod using CinemaId: {0}. Consult the DCEngine error log for details.", cinemaId));
            }
            // A cinema with no rows gives an empty queryable, not null.
            var deliveryMethods = new System.Collections.Generic.List<DeliveryMethod>();
            while (data.MoveNext())
            {
                // IsPickup and IsElectronic are true only when the column is "Y" in either case;
                // null or any other value gives false. A null minimum charge becomes 0 through the
                // ?? operator.
                deliveryMethods.Add(new DeliveryMethod
                                {
                                        Code = (string) data.FieldValue("DM_strCode"), 
                                        Name = (string) data.FieldValueNoNull("DM_strName"), 
                                        NameAlt = (string) data.FieldValueNoNull("DM_strAltName"), 
                                        IsPickup = string.Equals((string)data.FieldValueNoNull("DM_strPickup"), "Y", StringComparison.OrdinalIgnoreCase), 
                                        IsElectronic = string.Equals((string)data.FieldValueNoNull("DM_strElectronic"), "Y", StringComparison.OrdinalIgnoreCase), 
                                        MinimumChargeCents = (int?)data.FieldValueNoNull("DM_intMinimumChargeCents")??0 
                                    });
            }

            return deliveryMethods.AsQueryable();
        }
    }
}
