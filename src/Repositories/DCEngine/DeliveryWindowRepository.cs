/*
 * Loads a cinema's delivery windows from tblDeliveryWindow. Each row's name becomes the
 * description and its value becomes the value, and the result is returned as an in-memory
 * queryable.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class DeliveryWindowRepository : IDeliveryWindowRepository
    {
        private readonly Data.DCEngine _data;

        public DeliveryWindowRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<DeliveryWindow> GetByCinemaId(string cinemaId)
        {
            string sql = @"SELECT *
                        FROM tblDeliveryWindow
                        WHERE Cinema_strID = " + Data.DCEngine.SQLServerStr(cinemaId);

            DCList dataList = null;

            // A failed GetList throws with the cinema id in the message. The cause is recorded in
            // DCEngine's own error log.
            if (!_data.GetList(sql, ref dataList))
            {
                throw new System.Exception(string.Format("Could not load delivery window " +
                                                          "from tblDeliveryWindow using CinemaId: {0}. Consult the DCEngine error " +
                                                          "log for details.", cinemaId));
            }

            List<DeliveryWindow> deliveryWindows = new List<DeliveryWindow>();

            while (dataList.MoveNext())
            {
                DeliveryWindow deliveryWindow=new DeliveryWindow();
                deliveryWindow.Description = (string)dataList.FieldValueNoNull("DW_strName");
                deliveryWindow.Value = (string)dataList.FieldValueNoNull("DW_strValue");

                deliveryWindows.Add(deliveryWindow);
            }

            dataList.Dispose();

            // AsQueryable wraps the list that has already been filled, so any further query
            // operators run in memory, not in the database.
            return deliveryWindows.AsQueryable();
        }
    }
}
