/*
 * Loads the child items of concession packages for one cinema. It joins the package table to the
 * concession items table on cinema and sub item id, and maps each row into a
 * ConcessionPackageChildItem. The parent id, sequence, quantity, key and price come from the
 * package row. Descriptions, master item code and HOPK come from the child's concession item row.
 * All rows are read into a list before the reader is closed.
 */
using System.Collections.Generic;
using Calrevel.Connect.Repositories;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ConcessionItemPackageRepository : IConcessionItemPackageRepository
    {
        private readonly Data.DCEngine _dcEngine;

        public ConcessionItemPackageRepository(Data.DCEngine dcEngine)
        {
            _dcEngine = dcEngine;
        }

        public IEnumerable<ConcessionPackageChildItem> GetConcessionPackageChildItems(string cinemaId)
        {
            // The aliases rename package columns to Item_ names, and GetItemsFromDataList reads
            // rows by these alias names, so any change to an alias must be made in both places.
            // Because this is an inner join, a package row whose sub item has no concession item
            // in the same cinema is left out.
            const string sqlFormat = @"SELECT 
	                CIP.Item_strItemId AS Item_strParentID, 
	                CIP.Item_strSubItemId AS Item_strID,
	                CIP.ItemPack_intSeq AS Item_intSequence,
		            CIP.ItemPack_intQuantity AS Item_intQuantity,
		            CIP.ItemPack_strKey AS Item_strKey,
                    CIP.ItemPack_intPrice AS Item_intPrice,
	                CI.Item_strDescription,
	                CI.Item_strItemDescriptionAlt,
	                CI.Item_strMasterItemCode,
	                CI.Item_strExtendedDescription,
	                CI.Item_strAltExtendedDescription,
	                CI.HOPK
	            FROM tblConcessonItems CI 
	            JOIN tblConcessionItemPackage CIP 
	            ON
	                CIP.Cinema_strID = CI.Cinema_strID AND
	                CI.Item_strID = CIP.Item_strSubItemId
	            WHERE
	                CI.Cinema_strID = {0}";

            var sql = string.Format(sqlFormat, Data.DCEngine.SQLServerStr(cinemaId));

            // Returning from inside the using works because GetItemsFromDataList reads every row
            // into a list before the reader is disposed.
            using(var reader = _dcEngine.OpenReader(sql))
            {
                return GetItemsFromDataList(reader);
            }
        }

        private static IEnumerable<ConcessionPackageChildItem> GetItemsFromDataList(IDCDataReader reader)
        {
            List<ConcessionPackageChildItem> items = new List<ConcessionPackageChildItem>();
            while (reader.Read())
            {
                ConcessionPackageChildItem item = new ConcessionPackageChildItem
                {
                    ParentItemId = reader.GetString("Item_strParentID"),
                    Sequence = reader.GetInt16("Item_intSequence"),
                    Quantity = reader.GetInt32("Item_intQuantity"),
                    PriceInCents = reader.GetInt32("Item_intPrice"),
                    Id = reader.GetString("Item_strID"),
                    PackageKey = reader.GetString("Item_strKey"),
                    HOPK = reader.GetString("HOPK"),
                    HeadOfficeItemCode = reader.GetString("Item_strMasterItemCode"),
                    Description = reader.GetString("Item_strDescription"),
                    DescriptionAlt = reader.GetString("Item_strItemDescriptionAlt"),
                    ExtendedDescription = reader.GetString("Item_strExtendedDescription"),
                    ExtendedDescriptionAlt = reader.GetString("Item_strAltExtendedDescription")
                };
                items.Add(item);
            }
            return items;
        }
    }
}
