/*
 * Reads, for one session, the item-type price package entries of that session's price group at the
 * given cinema, along with each item's descriptions and codes. GetChildConcessionItems builds and
 * runs the SQL. GetItemsFromDataList then turns every row into a ChildConcessionItem while the
 * reader is still open.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Calrevel.Data;
namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ChildConcessionItemRepository : IChildConcessionItemRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public ChildConcessionItemRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IEnumerable<ChildConcessionItem> GetChildConcessionItems(string cinemaId,string sessionId)
        {
            // Packages reach the session only through its price group code, so every session with
            // that group gets the same rows. Both ids pass through SQLServerStr before being
            // placed in the query text.
            string sql =
                String.Format(@"SELECT  PP.Price_strCode,
		               PP.Item_strItemId,
                       CI.Item_strDescription,
                       CI.Item_strItemDescriptionAlt,
                       CI.Item_strMasterItemCode,
                       CI.Item_strExtendedDescription,
                       CI.Item_strAltExtendedDescription,
                       CI.HOPK,
                       PP.PPack_intQuantity	   
		        FROM tblPricePackages PP
		        JOIN tblConcessonItems CI
		        ON CI.Cinema_strID = PP.Cinema_strID 
                    AND CI.Item_strID = PP.Item_strItemId
		        JOIN tblSessions S 
		        ON PP.Cinema_strID = S.Cinema_strID 
			        AND PP.PGroup_strCode = S.Price_strGroup_Code
		        WHERE  PP.PPack_strType = 'I'
			        AND PP.Cinema_strID = {0}
			        AND S.Session_strID = {1}", Calrevel.Data.DCEngine.SQLServerStr(cinemaId), Calrevel.Data.DCEngine.SQLServerStr(sessionId));

            using (var reader = _data.OpenReader(sql))
            {
                // The helper builds the full list before returning, so the reader can be disposed
                // at the end of the using block.
                return GetItemsFromDataList(reader);
            }
        }

        private static IEnumerable<ChildConcessionItem> GetItemsFromDataList(IDCDataReader reader)
        {
            var childItems = new List<ChildConcessionItem>();
            while (reader.Read())
            {
                // The package's price code becomes ParentTicketTypeCode, tying each child item to
                // that code. A package that lists an item with quantity 2 gives one entry with
                // Quantity 2.
                var childConcessionItem = new ChildConcessionItem
                {
                    ParentTicketTypeCode    = reader.GetString("Price_strCode"),
                    Id                      = reader.GetString("Item_strItemId"),
                    Description             = reader.GetString("Item_strDescription"),
                    DescriptionAlt          = reader.GetString("Item_strItemDescriptionAlt"),
                    ExtendedDescription     = reader.GetString("Item_strExtendedDescription"),
                    ExtendedDescriptionAlt  = reader.GetString("Item_strAltExtendedDescription"),
                    HeadOfficeItemCode      = reader.GetString("Item_strMasterItemCode"),
                    Quantity                = reader.GetInt32("PPack_intQuantity"),
                    HOPK = reader.GetString("HOPK")
                };
                childItems.Add(childConcessionItem);
            }
            return childItems;
        }
    }
}
