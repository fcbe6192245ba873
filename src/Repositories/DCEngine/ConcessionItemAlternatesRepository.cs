/*
 * Loads the alternate concession items set up for a cinema, one record per parent/alternate pair.
 * The query joins the alternates table to the item table on the alternate's id. Descriptions,
 * codes and price therefore belong to the alternate item, while the parent is carried only as an
 * id. GetItemsFromDataList copies each row into a ConcessionItemAlternate.
 */
using System.Data;
using System.Collections.Generic;
using Calrevel.Data;
namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ConcessionItemAlternatesRepository : IConcessionItemAlternatesRepository
    {
        private readonly  Calrevel.Data.DCEngine _dcEngine;

        public ConcessionItemAlternatesRepository(Calrevel.Data.DCEngine dcEngine)
        {
            _dcEngine = dcEngine;
        }

        public IEnumerable<ConcessionItemAlternate> GetConcessionItemAlternates(string cinemaId)
        {
            // Aliases rename the link table's item id to Item_strParentID and the alternate id to
            // Item_strID, and the reader code depends on those names. Example: if item X lists
            // alternates Y at sequence 1 and Z at sequence 2, two rows come back, both with parent
            // X and carrying Y's and Z's own details.
            string sql = string.Format(@"SELECT 
                                    CIA.Item_strID AS Item_strParentID, 
                                    CIA.ItemAlt_strID AS Item_strID,
                                    CIA.ItemAlt_intSequence AS Item_intSequence,
                                    CI.Item_strDescription,
                                    CI.Item_strItemDescriptionAlt,
                                    CI.Item_strMasterItemCode,
                                    CI.Item_intPrice,
                                    CI.Item_strExtendedDescription,
                                    CI.Item_strAltExtendedDescription,
                                    CI.HOPK
                                FROM tblConcessonItems CI 
                                JOIN tblConcessionItemAlternates CIA 
                                ON
                                    CIA.Cinema_strID = CI.Cinema_strID AND
                                    CI.Item_strID = CIA.ItemAlt_strID
                                WHERE
                                    CI.Cinema_strID = {0}", Calrevel.Data.DCEngine.SQLServerStr(cinemaId));

            // The list is filled completely inside the using block, so closing the reader
            // afterwards loses nothing.
            using (var reader = _dcEngine.OpenReader(sql))
            {
                return GetItemsFromDataList(reader);
            }
        }

        private static IEnumerable<ConcessionItemAlternate> GetItemsFromDataList(IDCDataReader reader)
        {
            var concessionItemAlternates = new List<ConcessionItemAlternate>();
            while (reader.Read())
            {
                // Price is the only column read through the two-argument GetInt32, with 0 as the
                // extra argument.
                var concessionItemAlternate = new ConcessionItemAlternate
                {
                    ParentItemId                = reader.GetString("Item_strParentID"),
                    Sequence                    = reader.GetInt32("Item_intSequence"),
                    Id                          = reader.GetString("Item_strID"),
                    HOPK                        = reader.GetString("HOPK"),
                    HeadOfficeItemCode          = reader.GetString("Item_strMasterItemCode"),
                    Description                 = reader.GetString("Item_strDescription"),
                    DescriptionAlt              = reader.GetString("Item_strItemDescriptionAlt"),
                    ExtendedDescription         = reader.GetString("Item_strExtendedDescription"),
                    ExtendedDescriptionAlt      = reader.GetString("Item_strAltExtendedDescription"),
                    PriceInCents                = reader.GetInt32("Item_intPrice", 0)
                };
                concessionItemAlternates.Add(concessionItemAlternate);
            }
            return concessionItemAlternates;
        }
    }
}
